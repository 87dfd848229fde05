/*
 * Adds a screen condition and a specific screen number, both kept in lpBase, to the GIF control
 * step. SpecificScreen is shown only while the condition is not the zero value of
 * ScreenConditionType; setting the condition reruns UpdateProperty and refreshes the grid, and
 * reading it reruns UpdateProperty too.
 */
using Extension;
using System;
using System.ComponentModel;

namespace ScriptEditor
{
    [Serializable()]
    [TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_ScreenCondition : LogicProcess_ShowControl_GIF
    {
        public LogicProcess_ScreenCondition(ref LogicProcessDataStruct data)
        {
            lpBase = data;
            UsageType = data.UsageType;
        }

        public LogicProcess_ScreenCondition() { }

        [Browsable(true), GlobalizedCategory("Condition"), PropertyOrder(8), TypeConverter(typeof(LocalizedEnumConverter))]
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

        [Browsable(true), GlobalizedCategory("Condition"), PropertyOrder(9)]
        public int SpecificScreen
        {
            get { return lpBase.MSpecificScreen; }
            set { lpBase.MSpecificScreen = value; }
        }

        /// <summary>
        /// The SpecificScreen flag is set before base.UpdateProperty runs, so any change the base
        /// makes to that name takes effect over it.
        /// </summary>
        public override void UpdateProperty()
        {
            PropertyHelper.SetPropertyBrowsable(this, "SpecificScreen", lpBase.MScreenCondition == 0 ? false : true);
            base.UpdateProperty();
            
        }

    }
}
