/*
 * Edits an event record step that takes either an event ID kept in TargetValue or a parameter
 * variable kept in DestVarInfo, chosen by ParameterType. Setting ParameterType stores it, reruns
 * UpdateProperty so the grid shows the matching input, rebuilds the node label and refreshes the
 * grid; reading it reruns UpdateProperty as well. EventParameter is hidden from the grid and fills
 * the target variable from a text name.
 */
namespace ScriptEditor
{
    using Extension;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing.Design;

    [Serializable(), TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_EventRecord : LogicProcess_ShowControl_GIF
    {
        /// <summary>
        /// The two inputs UpdateProperty switches between by name.
        /// </summary>
        private List<string> parProps = new List<string> { "ParameterVarInfo", "EventID" };

        public LogicProcess_EventRecord(ref LogicProcessDataStruct data)
        {
            this.lpBase = data;
            this.UsageType = this.lpBase.UsageType;
            // Going through the ParameterType setter triggers the visibility update, label rebuild
            // and grid refresh while constructing.
            this.ParameterType = this.lpBase.MParameterType;
        }

        [Browsable(false), GlobalizedCategory("Usage"), PropertyOrder(0x37)]
        public string EventParameter
        {
            get
            {
                return this.lpBase.TargetVarName;
            }
            set
            {
                this.lpBase.TargetVarName = value;
                // The text is parsed into mTargetVarInfo only when it is non-empty and
                // TargetVarInfo reports empty, so existing target variable info is left as is. A
                // slash splits variable and sub-variable: "Tank/Level" sets VarName Tank,
                // SubVarName Level and IsSubVar true, while "Tank" sets VarName Tank with IsSubVar
                // false.
                if (!string.IsNullOrEmpty(value) && this.lpBase.TargetVarInfo.IsEmpty)
                {
                    if (value.Contains("/"))
                    {
                        string[] strArray = value.Split(new char[] { '/' });
                        this.lpBase.mTargetVarInfo.VarName = strArray[0];
                        this.lpBase.mTargetVarInfo.SubVarName = strArray[1];
                        this.lpBase.mTargetVarInfo.IsSubVar = true;
                    }
                    else
                    {
                        this.lpBase.mTargetVarInfo.VarName = value;
                        this.lpBase.mTargetVarInfo.IsSubVar = false;
                    }
                }
                this.UpdateNodeLabel();
            }
        }

        [Browsable(true), PropertyOrder(5), TypeConverter(typeof(LocalizedEnumConverter)), GlobalizedCategory("Usage")]
        public ParameterType ParameterType
        {
            get
            {
                this.UpdateProperty();
                return this.lpBase.MParameterType;
            }
            set
            {
                this.lpBase.MParameterType = value;
                this.UpdateProperty();
                this.UpdateNodeLabel();
                ModbusEditor.propertyGrid.Refresh();
            }
        }

        [Browsable(true), PropertyOrder(6), GlobalizedCategory("Usage"), Editor(typeof(VarSelector), typeof(UITypeEditor))]
        public VarInfo ParameterVarInfo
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

        [Browsable(true), PropertyOrder(7), GlobalizedCategory("Usage")]
        public uint EventID
        {
            get
            {
                // TargetValue is a double; the cast drops any fraction, and every uint the setter
                // stores comes back exactly.
                return (uint)this.lpBase.TargetValue;
            }
            set
            {
                this.lpBase.TargetValue = value;
                this.UpdateNodeLabel();
            }
        }

        public override void UpdateProperty()
        {
            base.UpdateProperty();
            PropertyHelper.SetPropertiesBrowsable_except(this, this.parProps, "ParameterVarInfo", this.lpBase.MParameterType != ParameterType.Variable);
        }
    }
}
