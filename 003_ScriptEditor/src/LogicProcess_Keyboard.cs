/*
 * Edits a keyboard step whose only own setting is the key code variable, chosen with VarSelector
 * and stored in the inherited DestVarInfo; the remaining settings come from LogicProcess_exc_cond.
 */
using System;
using System.ComponentModel;
using Extension;

namespace ScriptEditor
{
    [Serializable()]
    [TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_Keyboard : LogicProcess_exc_cond
    {
        public LogicProcess_Keyboard(ref LogicProcessDataStruct data)
        {
            lpBase = data;
        }

        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(4), Editor(typeof(VarSelector), typeof(System.Drawing.Design.UITypeEditor))]
        public VarInfo KeyCodeVarInfo
        {
            get { return this.DestVarInfo; }
            set { this.DestVarInfo = value; }
        }

    }
}
