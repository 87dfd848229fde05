/*
 * Adds an execution condition to the screen control. The condition has a type, a condition
 * variable and a comparison value. The chosen type decides which of the other two rows the grid
 * shows. UpdateProperty switches their browsability through PropertyHelper, and it runs both when
 * the condition type is read and when it is set. A read is therefore enough to align the rows with
 * the stored type, for example after loading. Setting the type also refreshes the node label and
 * the shared property grid, so rows appear or disappear at once.
 */
using Extension;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace ScriptEditor
{
    [Serializable]
    [TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_ShowControl_GIF : LogicProcess_ScreenControl
    {
        /// <summary>
        /// Names of the properties whose visibility depends on the condition type; they must match
        /// the property names below.
        /// </summary>
        protected List<string> conditionProperties = new List<string> { "ConditionVarInfo", "ConditionValue" };

        public LogicProcess_ShowControl_GIF(ref LogicProcessDataStruct data)
        {
            lpBase = data;
            UsageType = data.UsageType;
        }
        public LogicProcess_ShowControl_GIF()
        {

        }

        [Browsable(true)]
        [GlobalizedCategory("Condition")]
        [PropertyOrder(1)]   //Set property order
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public ConditionType ExecutionCondition
        {
            get
            {
                // Runs on every read because the grid reads this value when it draws, which keeps
                // the row visibility in step with the stored type.
                UpdateProperty();

                return lpBase.CondType;
            }
            set
            {
                lpBase.CondType = value;
                UpdateProperty();

                UpdateNodeLabel();
                // Without this refresh, rows hidden or shown by UpdateProperty would only change
                // on the next redraw of the grid.
                ModbusEditor.propertyGrid.Refresh();
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Condition")]
        [PropertyOrder(2)]   //Set property order
        [Editor(typeof(VarSelector), typeof(System.Drawing.Design.UITypeEditor))]
        public VarInfo ConditionVarInfo
        {
            get
            {
                return CondVarInfo;
            }
            set
            {
                // Goes through CondVarInfo, which updates lpBase and the label only when the
                // variable actually changes.
                CondVarInfo = value;
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Condition")]
        [PropertyOrder(3)]   //Set property order
        public double ConditionValue
        {
            get
            {
                return lpBase.CondVal;
            }
            set
            {
                // The value goes through CommonFunctions.SetLpVal together with the condition
                // value format and the check flag, both passed by reference, before it is stored.
                lpBase.CondVal = CommonFunctions.SetLpVal(value, ref condValFormat, ref chackValueFormat);
                UpdateNodeLabel();
            }
        }

        public override void UpdateProperty()
        {
            // Always hides both condition rows. Changed calls the _except variant, naming
            // ConditionVarInfo as the exception. Each comparison type shows both rows. Any value
            // not listed leaves the current visibility as it is.
            switch (lpBase.CondType)
            {
                case ConditionType.Always:
                    PropertyHelper.SetPropertiesBrowsable(this, conditionProperties, false);
                    break;
                case ConditionType.Changed:
                    PropertyHelper.SetPropertiesBrowsable_except(this, conditionProperties, "ConditionVarInfo", false);
                    break;
                case ConditionType.Equal:
                case ConditionType.NotEqual:
                case ConditionType.LessEqual:
                case ConditionType.BiggerEqual:
                case ConditionType.LessThan:
                case ConditionType.BiggerThan:
                    PropertyHelper.SetPropertiesBrowsable(this, conditionProperties, true);
                    break;
            }
        }


    }

}
