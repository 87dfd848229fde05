/*
 * Adds a screen condition and a specific screen number, both in lpBase, to the execution condition
 * step, and is the base of SetVariable and ConditionExecute. SpecificScreen is shown only while
 * ScreenCondition is not its zero value; setting ScreenCondition reruns UpdateProperty and
 * refreshes the grid, and reading it reruns UpdateProperty too.
 */
namespace ScriptEditor
{
    using System.ComponentModel;
    using System;

    [Serializable()]
    [TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_exc_scr_condition : LogicProcess_exc_cond
    {
        public LogicProcess_exc_scr_condition(ref LogicProcessDataStruct data)
        {
            lpBase = data;
            UsageType = data.UsageType;
        }
        public LogicProcess_exc_scr_condition() { }

        [Browsable(true), GlobalizedCategory("Condition"), PropertyOrder(5), TypeConverter(typeof(LocalizedEnumConverter))]
        public ScreenConditionType ScreenCondition
        {
            get
            {
                UpdateProperty();
                return lpBase.MScreenCondition;                
            }
            set
            {
                lpBase.MScreenCondition = value;
                UpdateProperty();
                ModbusEditor.propertyGrid.Refresh();
                
            }
        }

        [Browsable(true), GlobalizedCategory("Condition"), PropertyOrder(6)]
        public int SpecificScreen
        {
            get { return lpBase.MSpecificScreen; }
            set { lpBase.MSpecificScreen = value; }
        }


        /// <summary>
        /// The SpecificScreen flag is applied after base.UpdateProperty, so it overrides any
        /// earlier setting of that name, the reverse of the order in LogicProcess_ScreenCondition.
        /// </summary>
        public override void UpdateProperty()
        {
            base.UpdateProperty();
            PropertyHelper.SetPropertyBrowsable(this, "SpecificScreen", lpBase.MScreenCondition == 0 ? false : true);         
        }
    }
}
