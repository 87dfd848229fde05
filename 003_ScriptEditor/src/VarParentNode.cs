/*
 * Tree node that owns a set of variable nodes keyed by variable name. It keeps an IDService and a
 * NameService in step with them, so new variables get a free address and name. Creating, adding,
 * renaming and removing go through this class, so the dictionary, the two services and the child
 * node collection change together. Sort rebuilds both the dictionary and the children by type
 * index and then address. LocalNode is the root for local variables and takes its label from port
 * 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Extension;


namespace ScriptEditor
{
    public class VarParentlNode : CustomTreeNode
    {
        /// <summary>
        /// Keyed by VarName, so each name appears once; adding a node whose name is already present
        /// is refused or skipped.
        /// </summary>
        protected Dictionary < string, VariableNode> varNodes = new Dictionary<string, VariableNode>();
        public IDService varIdService = new IDService(0);
        public NameService varNameService = new NameService();

        public VarParentlNode(){}

        //清空所有节点/菜单
        public void Reset()
        {
            Nodes.Clear();
            varNodes.Clear();
            varIdService.Reset();
            varNameService.Reset();
        }

        /// <summary>
        /// Returns false and changes nothing if the name is unknown; otherwise the node's address
        /// and name go back to the services and the node leaves the tree.
        /// </summary>
        public bool TryRemoveVarNode(ref VariableNode vn)
        {
            if (varNodes.ContainsKey(vn.VarName)) {
                PushIDAndRemoveAndVarName(vn.varBase);
                if(vn.Parent != null) vn.Parent.Nodes.Remove(vn);
                vn.Remove();
                return true;
            } else return false;
        }

        public void TryAddVarNode(ref VariableNode vn, int index)
        {
            VariableData vd = vn.varBase;
            if (vd != null) {
                // The address and name are claimed in the services even when the name is already
                // in the dictionary; in that case the node is not inserted.
                varIdService.PopGivenID(vd.VariableAddress);
                varNameService.AddGivenName(vd.VariableName);
                if (!varNodes.ContainsKey(vn.VarName)) {
                    varNodes.Add(vn.VarName, vn);
                    Nodes.Insert(index, vn);
                }
            }
        }

        public string GetNewName()
        {
            return varNameService.GetVarNewName();
        }

        public UInt16 GetNewAddress()
        {
            return varIdService.GetNewID();
        }

        public bool NameInvalid(string varName)
        {
            if (varNameService.NameValid(varName))
                return false;
            else return true;
        }

        public bool ChangeName(string old_name, string new_name)
        {
            bool flag = false;
            // Renames only when old_name exists and new_name is free. The result is the name
            // service's answer for the new name, or false when nothing changed.
            if(varNodes.ContainsKey(old_name) && !varNodes.ContainsKey(new_name)) {
                VariableNode vn = varNodes[old_name];
                varNodes.Remove(old_name);
                varNameService.RemoveGivenName(old_name);
                varNodes.Add(new_name, vn);
                flag = varNameService.AddGivenName(new_name);
            }

            return flag;
        }

        public bool AddressInvalid(UInt16 addr)
        {
            if (varIdService.ValidID(addr))
                return false;
            else return true;
        }

        public void PushIDAndRemoveAndVarName(VariableData vds)
        {
            // Removes only the dictionary entry, not the tree node; the address and name are
            // released in either case.
            if (varNodes.ContainsKey(vds.VariableName))
                    varNodes.Remove(vds.VariableName);
            
            varIdService.PushID(vds.VariableAddress);
            varNameService.RemoveName(vds.VariableName);
        }

        public VariableNode CreateLocalVarWidget(out VariableData vds, int insert_index=-1)
        {
            String nName = varNameService.GetVarNewName();
            UInt16 nId = varIdService.GetNewID();
            vds = new VariableData(nName, nId);
            VariableWidget vw = new VariableWidget(ref vds);
            VariableNode vn = new VariableNode(ref vds);

            // The widget is built and updated on the new data before the node joins the dictionary
            // and the tree.
            vw.UpdateProperty();  //for new a update var
            varNodes.Add(vn.VarName, vn);

            // An insert_index of -1 or past the end appends; any other index inserts before the
            // node already there.
            if (insert_index == -1 || insert_index >= Nodes.Count)
                Nodes.Add(vn);
            else Nodes.Insert(insert_index, vn);

            Expand();

            return vn;
        }

        public VariableNode CreateVarWidget(out VariableData vds, UInt16 portId, UInt16 slaveID, int insert_index = -1)
        {
            String nName = varNameService.GetVarNewName();
            UInt16 nId = varIdService.GetNewID();
            vds = new VariableData(nName, nId, slaveID);
            VariableWidget vw = new VariableWidget(ref vds);
            VariableNode vn = new VariableNode(ref vds);
            varNodes.Add(vn.VarName, vn);

            if (insert_index == -1 || insert_index >= Nodes.Count) Nodes.Add(vn);
            else Nodes.Insert(insert_index, vn);

            Expand();

            return vn;
        }

        public bool AddNode(ref VariableNode ctn)
        {
            // Refuses a duplicate name; otherwise the node's address and name are marked as used
            // before it is appended.
            if (varNodes.ContainsKey(ctn.VarName)) return false;
            else
            {
                varIdService.PopGivenID(ctn.varBase.VariableAddress);
                varNameService.AddName(ctn.VarName);
                varNodes.Add(ctn.VarName, ctn);
                Nodes.Add(ctn);
                return true;
            }
        }

        public int GetVarCount()
        {
            return varNodes.Count;
        }

        public VariableNode GetVarNode(VarInfo cur_var_info)
        {
            if (varNodes.ContainsKey(cur_var_info.VarName))
            {
                return varNodes[cur_var_info.VarName];
            }else return null;
        }

        public void Sort()
        {
            if (varNodes.Count > 0) {
                // Orders by VarTypeIndex, then VariableAddress, and rebuilds the children from the
                // dictionary's values in that order.
                varNodes = varNodes.OrderBy(o => o.Value.varBase.VarTypeIndex)
                                   .ThenBy(o => o.Value.varBase.VariableAddress)
                                   .ToDictionary(o => o.Key, v => v.Value);
                VariableNode[] tm = varNodes.Values.ToArray();
                Nodes.Clear();
                Nodes.AddRange(tm);
            }
        }

    }

    public class LocalNode : VarParentlNode
    {
        public LocalNode()
        {
            TreeNodeType = MBTreeNodeType.VarLocalRootNode;
            // The label comes from ComPortManager for port 0.
            Text = ComPortManager.TryGetPortLabel(0);
        }
    }
}
