/*
 * Edits a buzzer step whose mode, control, cycle and time all live in the shared lpBase record,
 * with the enum values held there as integers. Setting Mode stores the integer, reruns
 * UpdateProperty to choose which of Time, Control and Cycle the grid shows, rebuilds the node
 * label and refreshes the grid so the new set appears. Reading Mode also reruns UpdateProperty, so
 * the visible set follows the stored mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ScriptEditor
{
    [Serializable()]
    [TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_Buzzer : LogicProcess_exc_cond
    {
        /// <summary>
        /// Names of the properties whose grid visibility UpdateProperty switches with the mode;
        /// they are passed by name, so renaming a property means updating this list.
        /// </summary>
        protected List<string> allProps = new List<string> { "Time", "Control", "Cycle" };

        /// <summary>
        /// Assigning Mode through its setter, rather than the field, runs UpdateProperty, the label
        /// rebuild and the grid refresh while the step is being built.
        /// </summary>
        public LogicProcess_Buzzer(ref LogicProcessDataStruct data)
        {
            lpBase = data;
            Mode = (BuzzerModeType)Enum.ToObject(typeof(BuzzerModeType), lpBase.MMode);
            Control = (BuzzerControlType)Enum.ToObject(typeof(BuzzerModeType), lpBase.MControl);
        }


        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(5), TypeConverter(typeof(LocalizedEnumConverter))]
        public BuzzerModeType Mode
        {
            get
            {
                UpdateProperty();
                return (BuzzerModeType)Enum.ToObject(typeof(BuzzerModeType), lpBase.MMode);
            }
            set 
            { 
                lpBase.MMode = (int)value;
                UpdateProperty();
                UpdateNodeLabel();
                ModbusEditor.propertyGrid.Refresh();
            }
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(6), TypeConverter(typeof(LocalizedEnumConverter))]
        public BuzzerControlType Control
        {
            get { return (BuzzerControlType)Enum.ToObject(typeof(BuzzerModeType), lpBase.MControl); }
            set { lpBase.MControl = (int)value; UpdateNodeLabel(); }
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(7)]
        public int Cycle
        {
            get { return lpBase.MCycle; }
            set { lpBase.MCycle = value; UpdateNodeLabel(); }
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(8)]
        public double Time
        {
            get { return lpBase.TargetValue; }
            // Time is held in TargetValue and, unlike the other settings here, does not rebuild
            // the node label when changed.
            set { lpBase.TargetValue = value; }
        }


        public override void UpdateProperty()
        {
            base.UpdateProperty();
            switch ((BuzzerModeType)Enum.ToObject(typeof(BuzzerModeType), lpBase.MMode))
            {
                case BuzzerModeType.Once:
                    PropertyHelper.SetPropertiesBrowsable_except(this, allProps, "Time", false);
                    break;
                case BuzzerModeType.Cycle:
                    PropertyHelper.SetPropertiesBrowsable_except(this, allProps, "Time", true);
                    break;
                default:
                    break;
            }
        }

    }
}
