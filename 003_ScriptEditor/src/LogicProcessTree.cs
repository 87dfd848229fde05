/*
 * Keeps the tree of logic-process nodes under one root node. LogicProcessRootNode pairs the
 * WinForms child collection with an ID service and a dictionary from ID to node. Nodes either get
 * a fresh ID from the service (CreateLPWidget, CopyLPWidget) or are added with the ID they already
 * carry (CreateNode, AaddNode). Reset clears all three structures together, while RemoveNode
 * touches only the dictionary and the service.
 */
using Extension;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ScriptEditor
{
    public class LogicProcessRootNode : CustomTreeNode
    {
        /// <summary>
        /// Shared by every creation path; the IDs it hands out become the keys of lpNodes.
        /// </summary>
        protected IDService lpIDService = new IDService(0);
        protected internal Dictionary<int, LogicProcessNode> lpNodes = new Dictionary<int, LogicProcessNode>();
        public LogicProcessRootNode() : base()
        {
            TreeNodeType = MBTreeNodeType.LPRootNode;
            Text = "逻辑处理";
        }

        public void Reset()
        {
            lpNodes.Clear();
            lpIDService.Reset();
            Nodes.Clear();
        }

        public ushort GetNewID()
        {
            return lpIDService.GetNewID();
        }

        /// <summary>
        /// An insert_index of -1 or one past the end appends: with 3 children and insert_index 5
        /// the node lands at index 3. Dictionary.Add throws if the new ID is already a key.
        /// </summary>
        public LogicProcessNode CreateLPWidget(out LogicProcessDataStruct lpds, int insert_index = -1)
        {
            // Registered in lpNodes like CreateNode, so CheckNodesText refreshes it.
            lpds = new LogicProcessDataStruct(lpIDService.GetNewID());
            LogicProcess_BindControl lpbc = new LogicProcess_BindControl(ref lpds);
            LogicProcessNode newNode = new LogicProcessNode(ref lpds);
            lpNodes.Add(newNode.LpID, newNode);
            if (insert_index == -1 || insert_index >= Nodes.Count)
                Nodes.Add(newNode);
            else
                Nodes.Insert(insert_index, newNode);
            Expand();
            return newNode;
        }

        public LogicProcessNode CreateNode(ref LogicProcessDataStruct lpds)
        {
            LogicProcessNode newNode = new LogicProcessNode(ref lpds);
            AaddNode(ref newNode);
            return newNode;
        }

        /// <summary>
        /// The ID goes to PopGivenID before registration. For a repeated ID the dictionary keeps
        /// the first node, but Nodes.Add still runs, so the second node is shown yet CheckNodesText
        /// does not reach it.
        /// </summary>
        public void AaddNode(ref LogicProcessNode lpn)
        {
            lpIDService.PopGivenID(lpn.LpID);
            if (!lpNodes.ContainsKey(lpn.LpID))
                lpNodes.Add(lpn.LpID, lpn);
            Nodes.Add(lpn);
        }

        public void RemoveNode(ref LogicProcessNode lpn)
        {
            lpIDService.PushID(lpn.LpID);
            if (lpNodes.ContainsKey(lpn.LpID))
                lpNodes.Remove(lpn.LpID);
        }

        /// <summary>
        /// IDs with no registered node are skipped.
        /// </summary>
        public void CheckNodesText(List<int> lps)
        {
            foreach (int id in lps)
            {
                if (lpNodes.ContainsKey(id))
                    lpNodes[id].UpdateNodeText();
            }
        }
    }

    public class LogicProcessNode : CustomTreeNode
    {
        public LogicProcessDataStruct lpData;
        public LogicProcessNode(ref LogicProcessDataStruct data) : base(ref data)
        {
            lpData = data;
        }

        public ushort LpID
        {
            get { return (ushort)lpData.ID; }
        }

        public void UpdateNodeText()
        {
            if (lpData != null)
            {
                Text = lpData.GetNodeText();
            }
        }

        public bool CopyLPWidget(ref LogicProcessNode selectedNode,out LogicProcessDataStruct lpds,out LogicProcessNode lpn)
        {
            LogicProcessRootNode lprNode = (selectedNode.Parent) as LogicProcessRootNode;
            if (lprNode != null)
            {
                // Tag must hold a LogicProcess_Usage; its lpBase is copied, and the copy then gets
                // a new ID from the root.
                LogicProcess_Usage lpu = (selectedNode.Tag as LogicProcess_Usage);
                lpds = new LogicProcessDataStruct();
                lpds.CopyFrom(lpu.lpBase);
                lpds.ID = lprNode.GetNewID();
                lpn = new LogicProcessNode(ref lpds);
                // The copy is placed directly after the source node and registered in lpNodes.
                lprNode.Nodes.Insert(selectedNode.Index + 1, lpn);
                lprNode.lpNodes.Add(lpn.LpID, lpn);
                lprNode.Expand();
                return true;
            }
            else
            {
                lpds = null;
                lpn = null;
                return false;
            }
        }
    }
}
