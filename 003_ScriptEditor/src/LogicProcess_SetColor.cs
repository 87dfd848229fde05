/*
 * Edits a set color step: the Color property reads and writes lpBase.MColor and rebuilds the node
 * label on change. The parameterless constructor does not assign lpBase.
 */
using Extension;
using System;
using System.ComponentModel;
using System.Drawing;

namespace ScriptEditor
{
    [Serializable()]
    [TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_SetColor : LogicProcess_ShowControl_GIF
    {
        public Color controlForeColor = Color.Transparent;
        public LogicProcess_SetColor(ref LogicProcessDataStruct data)
        {
            lpBase = data;
            UsageType = data.UsageType;
        }

        public LogicProcess_SetColor() { }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(5)]
        public Color Color
        {
            get { return lpBase.MColor; }
            set { lpBase.MColor = value; UpdateNodeLabel(); }
        }
    }
}
