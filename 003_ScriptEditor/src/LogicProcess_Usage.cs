/*
 * Base grid item for a logic process step. It keeps the step's data in lpBase, and every exposed
 * property reads from or writes to that data. Changing the usage type notifies the script tree,
 * except while a node is being loaded or created. Variable changes update the tree label only when
 * the new variable differs from the stored one. Subclasses add the screen, control and condition
 * settings and rely on lpBase being assigned before UsageType is set. SetBindVarFormat records a
 * value format for whichever bound variable has the given name.
 */
using Extension;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace ScriptEditor
{
    [Serializable]
    [TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_Usage : BaseWidget
    {
        /// <summary>
        /// Holds all of the step's data; setters write into it and UpdateNodeLabel passes it to the
        /// tree.
        /// </summary>
        public LogicProcessDataStruct lpBase;

        private readonly List<string> categorySort_US = new List<string> { "Usage", "Condition" };
        private readonly List<string> categorySort_CN = new List<string> { "功能", "条件" };

        /// <summary>
        /// Both formats start as Short and Unsigned with Default display and zero values, until
        /// SetBindVarFormat replaces one of them.
        /// </summary>
        public ValueFormat targetValFormat = new ValueFormat(FormatType.Short, SignedType.Unsigned, DisplayFormateType.Default, 0, 0);
        public ValueFormat condValFormat = new ValueFormat(FormatType.Short, SignedType.Unsigned, DisplayFormateType.Default, 0, 0);
        public bool chackValueFormat = true;

        public LogicProcess_Usage(ref LogicProcessDataStruct data)
        {
            lpBase = data;
        }

        public LogicProcess_Usage()
        {

        }

        [Browsable(true)]
        [GlobalizedCategory("Usage")]
        [PropertyOrder(1)]   //Set property order
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public FunctionType UsageType
        {
            get
            {
                return lpBase.UsageType;
            }
            set
            {
                // The tree is told about a real change only outside loading and creation, and only
                // before the new value is stored, so the handler runs while lpBase still holds the
                // old usage type.
                if (!ModbusEditor.loadingNode && !ModbusEditor.creatingNode)
                {
                    if (lpBase.UsageType != value)
                    {
                        ModbusEditor.scriptTree.OnLPFcChanging(value);
                    }
                }
                lpBase.UsageType = value;
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Usage")]
        [PropertyOrder(30)]   //Set property order
        public string Lable { get; set; }


        [Browsable(false)]
        protected ushort ID
        {
            get
            {
                // Narrowed to ushort; in the default unchecked context, an ID above 65535 keeps
                // only its low 16 bits, for example 65537 becomes 1.
                return (ushort)lpBase.ID;
            }
        }

        [Browsable(false)]
        public VarInfo DestVarInfo
        {
            get
            {
                return lpBase.TargetVarInfo;
            }
            set
            {
                // IsEqualTo avoids storing and relabelling when the grid writes back the same
                // variable.
                if (lpBase.TargetVarInfo.IsEqualTo(value) == false)
                {
                    lpBase.TargetVarInfo = value;
                    UpdateNodeLabel();
                }
            }
        }

        [Browsable(false)]
        public VarInfo CondVarInfo
        {
            get
            {
                return lpBase.CondVarInfo;
            }
            set
            {
                if (lpBase.CondVarInfo.IsEqualTo(value) == false)
                {
                    lpBase.CondVarInfo = value;
                    UpdateNodeLabel();
                }
            }
        }

        public void UpdateNodeLabel()
        {
            ModbusEditor.scriptTree.UpdateNodeText(ref lpBase);


        }

        /// <summary>
        /// The target variable is checked first. If both the target and the condition use varName,
        /// only targetValFormat is replaced, and a name that matches neither changes nothing.
        /// </summary>
        public void SetBindVarFormat(string varName, ref ValueFormat vw)
        {
            if (lpBase.TargetVarName == varName)
            {
                targetValFormat = vw;
            }
            else
            {
                if (lpBase.CondVarName == varName)
                {
                    condValFormat = vw;
                }
            }
        }

    }
}
