/*
 * Adds an execution condition to the action step. UpdateProperty first applies the action-based
 * visibility from LogicProcess_Action and then shows or hides the condition fields according to
 * lpBase.CondType. The data constructor does not chain to the base data constructor. It sets
 * lpBase directly and never calls the Action setter, so no visibility is applied until the grid
 * reads Action or ExecutionCondition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Extension;

namespace ScriptEditor
{
    [Serializable]
    [TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_ActionCondition:LogicProcess_Action
    {
        /// <summary>
        /// Condition names toggled here. None of them appear in the base class's allProps, so the
        /// two passes never overwrite each other.
        /// </summary>
        readonly List<string> conProps = new List<string>() { "ConditionVarInfo", "ConditionValue" };
        public LogicProcess_ActionCondition(ref LogicProcessDataStruct data)
        {
            this.lpBase = data;
            UsageType = data.UsageType;
        }
        public LogicProcess_ActionCondition() { }

        /// <summary>
        /// 执行条件
        /// </summary>
        [Browsable(true)]
        [GlobalizedCategory("Condition")]
        [PropertyOrder(27)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public ConditionType ExecutionCondition
        {
            get
            {
                // As with Action, reading the condition recomputes the whole visible set.
                UpdateProperty();
                return lpBase.CondType;
            }
            set
            {
                lpBase.CondType = value;
                UpdateProperty();
                UpdateNodeLabel();
                // Makes the grid pick up the new browsable flags.
                ModbusEditor.propertyGrid.Refresh();
            }
        }

        /// <summary>
        /// 条件结构
        /// </summary>

        [Browsable(true)]
        [GlobalizedCategory("Condition")]
        [PropertyOrder(28)]
        [Editor(typeof(VarSelector), typeof(System.Drawing.Design.UITypeEditor))]
        public VarInfo ConditionVarInfo
        {
            get
            {
                // Shares the inherited CondVarInfo slot with other condition steps.
                return CondVarInfo;
            }
            set
            {
                CondVarInfo = value;
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Condition")]
        [PropertyOrder(29)]
        public double ConditionValue
        {
            get { return lpBase.CondVal; }
            set
            {
                // Stores SetLpVal's result, using the condition value format rather than the
                // target one.
                lpBase.CondVal = CommonFunctions.SetLpVal(value, ref condValFormat, ref chackValueFormat);
                UpdateNodeLabel();
            }
        }

        public override void UpdateProperty()
        {
            // Action-based rules run first, then the condition rules below.
            base.UpdateProperty();
            switch (lpBase.CondType)
            {
                case ConditionType.Always:
                    {
                        // An unconditional step needs neither the variable nor the value.
                        PropertyHelper.SetPropertiesBrowsable(this, conProps, false);
                    }
                    break;

                case ConditionType.Changed:
                    {

                        // Changed compares with the previous value: only the variable shows.
                        PropertyHelper.SetPropertiesBrowsable_except(this,conProps, "ConditionVarInfo", false);
                    }
                    break;
                case ConditionType.Equal:
                case ConditionType.NotEqual:
                case ConditionType.LessEqual:
                case ConditionType.BiggerEqual:
                case ConditionType.LessThan:
                case ConditionType.BiggerThan:
                    // Comparisons need both a variable and a value to compare against.
                    PropertyHelper.SetPropertiesBrowsable(this, conProps, true);
                    break;

            }
        }

    }
}
