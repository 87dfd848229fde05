/*
 * Grid item that adds the target variable choice to the screen control with its condition
 * settings. The choice is shown in the Usage category at order 5, uses the VarSelector editor, and
 * reads and writes the inherited DestVarInfo.
 */
using Extension;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ScriptEditor
{
    [Serializable]
    [TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_BindControl: LogicProcess_ShowControl_GIF
    {
        /// <summary>
        /// Assigns lpBase first, so that setting UsageType afterwards finds the value already equal
        /// and does not trigger the tree's usage-change notification.
        /// </summary>
        public LogicProcess_BindControl(ref LogicProcessDataStruct data)
        {
            lpBase = data;
            UsageType = data.UsageType;
        }

        public LogicProcess_BindControl()
        {

        }

        [Browsable(true)]
        [GlobalizedCategory("Usage")]
        [PropertyOrder(5)]   //Set property order
        [Editor(typeof(VarSelector), typeof(System.Drawing.Design.UITypeEditor))]
        public VarInfo VariableInfo
        {
            get
            {
                return DestVarInfo;
            }
            // Goes through DestVarInfo, which updates the node label only when the new variable
            // differs from the current one.
            set
            {
                DestVarInfo = value;
            }
        }
    }

}
