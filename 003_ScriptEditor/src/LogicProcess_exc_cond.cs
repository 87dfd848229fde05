/*
 * Shows a condition-only logic step. It is built directly on LogicProcess_Usage and edits
 * lpBase.CondType, CondVal and the inherited CondVarInfo. As in the other steps, reading or
 * writing ExecutionCondition recomputes visibility through UpdateProperty, which shows or hides
 * the condition variable and value according to the chosen condition type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Extension;

namespace ScriptEditor
{    
    [Serializable]
    [TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_exc_cond : LogicProcess_Usage
    {
        /// <summary>
        /// Protected, so subclasses can apply their own visibility rules to the same names.
        /// </summary>
        protected List<string> conditionProperties = new List<string>() {"ConditionVarInfo", "ConditionValue" };
        /// <summary>
        /// Sets lpBase without running the condition setter, so visibility is applied on the first
        /// read of ExecutionCondition.
        /// </summary>
        public LogicProcess_exc_cond(ref LogicProcessDataStruct data)
        {
            this.lpBase = data;
            UsageType = data.UsageType;
        }
        public LogicProcess_exc_cond()
        {
            
        }

        /// <summary>
        /// 执行条件
        /// </summary>
        [Browsable(true)]
        [GlobalizedCategory("Condition")]
        [PropertyOrder(1)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public ConditionType ExecutionCondition
        {
            get
            {
                // Each read applies the visibility for the current condition type.
                UpdateProperty();
                return lpBase.CondType;
            }
            set
            {
                lpBase.CondType = value;
                UpdateProperty();
                UpdateNodeLabel();
                // Makes the grid re-read the changed browsable flags.
                ModbusEditor.propertyGrid.Refresh();
            }
        }

        /// <summary>
        /// 条件结构
        /// </summary>

        [Browsable(true)]
        [GlobalizedCategory("Condition")]
        [PropertyOrder(2)]
        [Editor(typeof(VarSelector), typeof(System.Drawing.Design.UITypeEditor))]
        public VarInfo ConditionVarInfo
        {
            get
            {
                // Uses the inherited CondVarInfo slot.
                return CondVarInfo;
            }
            set
            {
                CondVarInfo = value;
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Condition")]
        [PropertyOrder(3)]
        public double ConditionValue
        {
            get { return lpBase.CondVal; }
            set
            {
                // The value is stored as CommonFunctions.SetLpVal returns it, using the condition
                // format fields.
                lpBase.CondVal = CommonFunctions.SetLpVal(value, ref condValFormat, ref chackValueFormat);
                UpdateNodeLabel();
            }
        }

        public override void UpdateProperty()
        {
            base.UpdateProperty();
            // A condition type that is not listed leaves visibility unchanged.
            switch (lpBase.CondType)
            {
                case ConditionType.Always:
                    {      
                        // Always needs no operand, so both names are hidden.
                        PropertyHelper.SetPropertiesBrowsable(this, conditionProperties, false);
                    }
                    break;

                case ConditionType.Changed:
                    {

                        PropertyHelper.SetPropertiesBrowsable_except(this, conditionProperties, "ConditionVarInfo", true);
                    }
                    break;
                case ConditionType.Equal:
                case ConditionType.NotEqual:
                case ConditionType.LessEqual:
                case ConditionType.BiggerEqual:
                case ConditionType.LessThan:
                case ConditionType.BiggerThan:
                    // Comparison types show both the variable and the value.
                    PropertyHelper.SetPropertiesBrowsable(this, conditionProperties, true);
                    break;

            }
        }

    }
}
