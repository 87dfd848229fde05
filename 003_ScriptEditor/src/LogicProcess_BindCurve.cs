/*
 * Exposes a step's variable, channel and sample cycle in the property grid, reading and writing
 * them straight through to the shared lpBase record, with the variable going through the inherited
 * DestVarInfo. Changing the channel or the cycle rebuilds the node label so it shows the new
 * values.
 */
namespace ScriptEditor
{
    using Extension;
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;

    [Serializable(), TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_BindCurve : LogicProcess_ShowControl_GIF
    {
        /// <summary>
        /// Keeps the step's data record and copies its UsageType into the inherited UsageType
        /// property.
        /// </summary>
        public LogicProcess_BindCurve(ref LogicProcessDataStruct data)
        {
            lpBase = data;
            UsageType = data.UsageType;
        }

        public LogicProcess_BindCurve()
        {
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(5), Editor(typeof(VarSelector), typeof(UITypeEditor))]
        public VarInfo VariableInfo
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

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(6)]
        public int Channel
        {
            get
            {
                return this.lpBase.MChannel;
            }
            set
            {
                this.lpBase.MChannel = value;
                this.UpdateNodeLabel();
            }
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(7)]
        public int SampleCycle
        {
            get
            {
                return this.lpBase.MCycle;
            }
            set
            {
                this.lpBase.MCycle = value;
                this.UpdateNodeLabel();
            }
        }
    }
}
