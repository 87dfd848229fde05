using System.Windows.Forms;

namespace ScriptEditor
{
    /// <summary>
    /// Base of every node in the script tree; TreeNodeType tells the tree commands what the node
    /// is. The data constructors label the node with the data's node text.
    /// </summary>
    public class CustomTreeNode : TreeNode
    {
        public MBTreeNodeType TreeNodeType { get; set; }

        public CustomTreeNode()
        {
        }

        public CustomTreeNode(ref VariableData data)
        {
            TreeNodeType = MBTreeNodeType.VarNode;
            Text = data.GetNodeText();
        }

        public CustomTreeNode(ref SubVariableData data)
        {
            TreeNodeType = MBTreeNodeType.SubVarNode;
            Text = data.GetNodeText();
        }

        public CustomTreeNode(ref LogicProcessDataStruct data)
        {
            TreeNodeType = MBTreeNodeType.LPNode;
            Text = data.GetNodeText();
        }
    }
}
