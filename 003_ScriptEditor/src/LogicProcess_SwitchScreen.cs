/*
 * Edits a switch screen step on top of the screen condition step: ParameterType picks whether the
 * target screen comes from a variable in DestVarInfo or a number in TargetValue. Setting
 * ParameterType stores it, reruns UpdateProperty and refreshes the grid, and reading it reruns
 * UpdateProperty too. ControlID and ScreenID are hidden auto-properties held on the object itself,
 * not in lpBase.
 */
namespace ScriptEditor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing.Design;

    [Serializable(), TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_SwitchScreen : LogicProcess_ScreenCondition
    {
        private readonly List<string> parProps = new List<string> { "TargetScreenVarInfo", "TargetScreenValue" };

        public LogicProcess_SwitchScreen(ref LogicProcessDataStruct data)
        {
            base.lpBase = data;
            base.UsageType = data.UsageType;
        }

        public LogicProcess_SwitchScreen()
        {
        }

        [Browsable(false), GlobalizedCategory("Usage"), PropertyOrder(3)]
        public ushort ControlID { get; set; }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(5), TypeConverter(typeof(LocalizedEnumConverter))]
        public ParameterType ParameterType
        {
            get
            {
                this.UpdateProperty();
                return base.lpBase.MParameterType;
            }
            set
            {
                base.lpBase.MParameterType = value;
                this.UpdateProperty();
                ModbusEditor.propertyGrid.Refresh();
            }
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(7), Editor(typeof(VarSelector), typeof(UITypeEditor))]
        public Extension.VarInfo TargetScreenVarInfo
        {
            get
            {
                return this.DestVarInfo;
            }
            set
            {
                this.DestVarInfo = value;
            }
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(7)]
        public uint TargetScreenValue
        {
            get
            {
                // TargetValue is a double; the cast drops any fraction, e.g. 3.0 gives 3, and
                // every uint the setter stores comes back exactly.
                return (uint)base.lpBase.TargetValue;
            }
            set
            {
                base.lpBase.TargetValue = value;
            }
        }

        [Browsable(false), GlobalizedCategory("Usage"), PropertyOrder(2)]
        public ushort ScreenID { get; set; }

        /// <summary>
        /// base.UpdateProperty handles SpecificScreen first; then parProps is passed singling out
        /// TargetScreenValue, with false when MParameterType is its zero value and true otherwise.
        /// </summary>
        public override void UpdateProperty()
        {
            base.UpdateProperty();
            PropertyHelper.SetPropertiesBrowsable_except(this, this.parProps, "TargetScreenValue", base.lpBase.MParameterType == 0 ? false : true);
        }
    }
}
