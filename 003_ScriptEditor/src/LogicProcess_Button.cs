/*
 * Grid item for a button action that exposes the screen and control IDs in the Usage category at
 * orders 2 and 3. Each ID is stored directly in lpBase, and the script tree's node label is
 * refreshed after every change.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;


namespace ScriptEditor
{
    [Serializable]
    [TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_Button : LogicProcess_ActionCondition
    {
        public LogicProcess_Button(ref LogicProcessDataStruct data)
        {
            lpBase = data;
            // Copies the action from the data into the inherited Action property.
            Action = data.MAction;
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
            // Stores the value first so that the refreshed label reads the new screen ID.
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
            // Updates the label after storing, as ScreenID does.
            set
            {
                lpBase.MControlID = value;
                UpdateNodeLabel();
            }
        }

    }
}
