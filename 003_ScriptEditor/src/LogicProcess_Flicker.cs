/*
 * Edits a flicker step whose one setting is the flicker cycle kept in lpBase.MCycle; changing it
 * rebuilds the node label so the shown text follows the value.
 */
using Extension;
using System;
using System.ComponentModel;

namespace ScriptEditor
{
    [Serializable()]
    [TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_Flicker : LogicProcess_ShowControl_GIF
    {
        public LogicProcess_Flicker(ref LogicProcessDataStruct data)
        {
            lpBase = data;
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(5)]
        public int FlickerCycle
        {
            get { return lpBase.MCycle; }
            set { lpBase.MCycle = value; UpdateNodeLabel(); }
        }
    }
}
