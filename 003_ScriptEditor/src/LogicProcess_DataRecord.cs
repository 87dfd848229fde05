/*
 * Shows a data-record step that reuses the GIF show-control step as its base. The sampled variable
 * maps to the inherited DestVarInfo, and the sample period maps to lpBase.MCycle. TargetColumn and
 * ColumnCount are stored in Param_val_1 and Param_val_2 and are marked non-browsable, so the grid
 * does not list them. UpdateProperty adds nothing beyond the base rules.
 */
using Extension;
using System;
using System.ComponentModel;

namespace ScriptEditor
{
    [Serializable]
    [TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_DataRecord : LogicProcess_ShowControl_GIF
    {
        public LogicProcess_DataRecord(ref LogicProcessDataStruct data)
        {
            this.lpBase = data;
            UsageType = lpBase.UsageType;
            // Passes through the setter, which writes the same cycle back and refreshes the node
            // label.
            SampleCycle = data.MCycle;
        }

        /// <summary>
        /// Kept in the data record, but marked non-browsable so the grid does not list it.
        /// </summary>
        [Browsable(false)]
        [GlobalizedCategory("Usage")]
        [PropertyOrder(6)]
        public int TargetColumn
        {
            get
            {
                return lpBase.Param_val_1;
            }
            set
            {
                lpBase.Param_val_1 = value;
            }
        }
        [Browsable(false)]
        [GlobalizedCategory("Usage")]
        [PropertyOrder(7)]
        public int ColumnCount
        {
            get
            {
                return lpBase.Param_val_2;
            }
            set
            {
                lpBase.Param_val_2 = value;
            }
        }
        [Browsable(true)]
        [GlobalizedCategory("Usage")]
        [PropertyOrder(8)]
        [Editor(typeof(VarSelector), typeof(System.Drawing.Design.UITypeEditor))]
        public VarInfo SampleVarInfo
        {
            get
            {
                return DestVarInfo;
            }
            set
            {                
                DestVarInfo = value;
            }
        }
        [Browsable(true)]
        [GlobalizedCategory("Usage")]
        [PropertyOrder(9)]
        public int SampleCycle
        {
            get { return lpBase.MCycle; }
            set
            {
                // The label is refreshed because it shows the cycle.
                lpBase.MCycle = value;
                UpdateNodeLabel();
            }
        }
        
        public override void UpdateProperty()
        {
            base.UpdateProperty();

        }
    }
}
