/*
 * Grid item that adds the screen and control IDs to the usage settings. The IDs follow UsageType
 * (order 1) as orders 2 and 3 in the Usage category. Each setter writes into lpBase and then
 * refreshes the node label in the script tree. The parameterless constructor leaves lpBase at its
 * default.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ScriptEditor
{
    [Serializable]
    [TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_ScreenControl : LogicProcess_Usage
    {
        /// <summary>
        /// lpBase must be assigned before UsageType, so that the setter compares against the same
        /// value and does not report a usage change.
        /// </summary>
        public LogicProcess_ScreenControl(ref LogicProcessDataStruct data)
        {
            lpBase = data;
            UsageType = data.UsageType;
        }

        public LogicProcess_ScreenControl()
        {

        }

        [Browsable(true)]
        [GlobalizedCategory("Usage")]
        [PropertyOrder(2)]   //Set property order
        public ushort ScreenID
        {
            get
            {
                return lpBase.MScreenID;
            }
            // Writes into lpBase and then refreshes the tree label so that it shows the new ID.
            set
            {
                lpBase.MScreenID = value;
                UpdateNodeLabel();
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Usage")]
        [PropertyOrder(3)]   //Set property order
        public ushort ControlID
        {
            get
            {
                return lpBase.MControlID;
            }
            // Writes into lpBase and then refreshes the tree label so that it shows the new ID.
            set
            {
                lpBase.MControlID = value;
                UpdateNodeLabel();
            }
        }



    }
}
