using System.Windows.Forms;
using Extension;

namespace ScriptEditor
{
    /// <summary>
    /// A port, or the local group (port 0), in VarSelectDialog's port/slave tree.
    /// </summary>
    public class PortTreeNode : TreeNode
    {
        public ushort PortID;

        public PortTreeNode(ushort portId, string text) : base(text)
        {
            PortID = portId;
        }
    }

    /// <summary>
    /// A slave under a PortTreeNode in VarSelectDialog's port/slave tree.
    /// </summary>
    public class SlaveTreeNode : TreeNode
    {
        public ushort SlaveID;

        public SlaveTreeNode(ushort slaveId) : base("从机 [ID = " + slaveId.ToString() + "]")
        {
            SlaveID = slaveId;
        }
    }

    /// <summary>
    /// A variable in VarSelectDialog's variable list, with a child node per sub-variable.
    /// </summary>
    public class VarTreeNode : TreeNode
    {
        public string varName;
        public string parentVarName = "";
        public bool isSubVar;

        public VarTreeNode(VariableData vd) : base(vd.VariableName)
        {
            varName = vd.VariableName;
            foreach (string subVarName in vd.GetSubVarNames())
            {
                Nodes.Add(new VarTreeNode(vd.VariableName, subVarName));
            }
        }

        protected VarTreeNode(string parentName, string subVarName) : base(subVarName)
        {
            varName = subVarName;
            parentVarName = parentName;
            isSubVar = true;
        }
    }
}
