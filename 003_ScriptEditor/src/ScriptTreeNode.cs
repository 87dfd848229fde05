/*
 * Tree nodes for the variable section of the script tree. VariableNode owns sub-variable children,
 * indexed by name in subvarNodes. Its IDService and NameService track which ids and names are
 * taken: adding a child reserves them and removing it returns them. VarRootNode holds the local
 * node and the list portNodes. A port can stay in that list while detached from the tree, which is
 * how it is hidden. Most port operations also register the port's protocol data with
 * ModbusEditor.scriptTree.nodeHost, so the tree and that dictionary change together.
 */
using Extension;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace ScriptEditor
{
    public class VariableNode : CustomTreeNode
    {
        public VariableData varBase;
        public IDService subIdService = new IDService(0);
        public NameService subNameService = new NameService();
        /// <summary>
        /// Name-to-node index that must match the sub-variable children. The add methods reject a
        /// name that is already a key.
        /// </summary>
        protected Dictionary<string, SubVariableNode> subvarNodes = new Dictionary<string, SubVariableNode>();
        public VariableNode(ref VariableData vds):base(ref vds)
        {
            this.varBase = vds;            
        }

        public VariableNode()
        {

        }

        public string VarName { get { return varBase.VariableName; } }

        public SubVariableNode CreateSubVarWidget(out SubVariableData sv,int insert_index = -1)
        {
            // The name and id come from this node's own services, so they are unique only among
            // its sub-variables.
            sv = new SubVariableData(subNameService.GetNewSubVarName(), subIdService.GetNewID());
            SubVariableWidget wd = new SubVariableWidget(ref sv);
            SubVariableNode node = new SubVariableNode(ref sv);
            // Dictionary.Add throws if the generated name is already a key.
            subvarNodes.Add(node.VarName, node);
            // Example with 3 children: index -1 or 5 appends, and index 1 inserts at the second
            // position.
            if (insert_index == -1 || insert_index >= Nodes.Count)            
                Nodes.Add(node);
            else
                Nodes.Insert(insert_index, node);
            Expand();
            return node;
        }

        public bool CopyNode(ref VariableNode varNode,out VariableData vds,out VariableNode newNode)
        {
            // Works only for a node placed under a VarParentlNode with a VariableWidget tag.
            // Otherwise both outputs are null and the method returns false. It acts on varNode,
            // not on this.
            if (varNode.Parent is VarParentlNode parent && varNode.Tag is VariableWidget wd )
            {
                vds = new VariableData();
                vds.CopyFrom(wd.varBase);
                // The copy gets a new name and id from the parent's services, and is then added
                // through the parent so it is registered there too.
                vds.BindReset();
                VariableWidget newWd = new VariableWidget(ref vds
                    ,  parent.varNameService.GetVarNewName()
                    ,parent.varIdService.GetNewID());
                newNode = new VariableNode(ref vds);
                parent.AddNode(ref newNode);
                parent.Expand();
                return true;
            }
            vds = null;
            newNode = null;
            return false;

        }

        /// <summary>
        /// Returns an id and a name to the pools so later sub-variables can reuse them.
        /// </summary>
        public void PushIDAndAddr(ushort id,string varName)
        {
            subIdService.PushID(id);
            subNameService.RemoveName(varName);            
        }

        public bool SubNameInvalid(string varName)
        {
            // Inverse of the name service's validity check.
            return !subNameService.NameValid(varName);           
        }

        public bool AddressInvalid(ushort addr)
        {
            return !subIdService.ValidID(addr);
        }

        public string GetNewSubName()
        {
            return subNameService.GetNewSubVarName();
        }

        public ushort GetNewSubVarID()
        {
            return subIdService.GetNewID();
        }

        public bool TryAddSubNodeData(ref SubVariableNode subNode)
        {
            // A duplicate name is rejected before any id or name is reserved, so the services stay
            // unchanged.
            if (subvarNodes.ContainsKey(subNode.VarName))
                return false;

            // Reserves the node's existing id instead of issuing a new one.
            subIdService.PopGivenID((ushort)subNode.ID);
            subNameService.AddName(subNode.VarName);
            subvarNodes.Add(subNode.VarName, subNode);
            // A node read from a file is already under Nodes; a pasted one is added.
            if (!Nodes.Contains(subNode))
                Nodes.Add(subNode);

            return true;
        }

        public bool TryAddSubNode(ref SubVariableNode subNode,int index = -1)
        {
            // Same reservation steps as TryAddSubNodeData, but the node is always added to Nodes.
            // A negative index appends.
            if (subvarNodes.ContainsKey(subNode.VarName))
                return false;

            subIdService.PopGivenID((ushort)subNode.ID);
            subNameService.AddName(subNode.VarName);
            subvarNodes.Add(subNode.VarName, subNode);
            if (index < 0)
                Nodes.Add(subNode);
            else
                Nodes.Insert(index,subNode);
            return true;
        }

        public SubVariableNode GetSubNode(string subVarName)
        {
            // Returns null when the name is unknown.
            return subvarNodes.ContainsKey(subVarName) ? subvarNodes[subVarName] : null;
        }

        public bool RemoveSubNode(string subVarName)
        {
            // Removal undoes each add step in reverse: index entry, id, name, then the tree link.
            if (subvarNodes.ContainsKey(subVarName))
            {
                SubVariableNode node = subvarNodes[subVarName];
                subvarNodes.Remove(subVarName);
                subIdService.PushID((ushort)node.ID);
                subNameService.RemoveName(node.VarName);
                node.Remove();
                return true;
            }
            else return false;
        }

        public bool RemoveSubNode(ref SubVariableNode subNode)
        {
            
            // Looks the node up only by its name, so removal depends on subNode.VarName matching
            // the key it was added under.
            if (subvarNodes.ContainsKey(subNode.VarName))
            {
                subvarNodes.Remove(subNode.VarName);
                subIdService.PushID((ushort)subNode.ID);
                subNameService.RemoveName(subNode.VarName);
                subNode.Remove();               
                return true;
            }
            else return false;
        }

        
    }

    public class VarRootNode : CustomTreeNode
    {
        /// <summary>
        /// Always the first child. Reset clears it but never removes it.
        /// </summary>
        public LocalNode localNode = new LocalNode();
        /// <summary>
        /// Every known port, whether shown or not. A hidden port is kept here but detached from
        /// Nodes.
        /// </summary>
        public List<PortNode> portNodes = new List<PortNode>();
        public VarRootNode()
        {
            
            Nodes.Insert(0, localNode);
            TreeNodeType = MBTreeNodeType.VarRootNode;
            Text = "变量定义";
        }

        /// <summary>
        /// Resets the contents of the local node and of every port, hidden ones included, but keeps
        /// the ports themselves.
        /// </summary>
        public void Reset()
        {           
            localNode.Reset();            
            for(int i = 0; i < portNodes.Count; i++)
            {
                portNodes[i].Reset(); 
            }
        }

        /// <summary>
        /// Each port that has no children gets one slave with a freshly issued slave id.
        /// </summary>
        public void CheckAndAddFirstSlaveNode()
        {
            for (int i = 0; i < portNodes.Count; i++)
            {
                if(portNodes[i].Nodes.Count == 0)
                {
                    PortNode pn = portNodes[i];
                    TryAddSlaveNode(ref pn);
                }
            }
        }

        /// <summary>
        /// Showing a port re-attaches it at the end of Nodes, so Sort is needed to restore PortID
        /// order. Hiding a port detaches it and keeps it in portNodes. An unknown id is added when
        /// visiable is true and ignored otherwise.
        /// </summary>
        public void UpdatePortVisiable(ushort portId,bool visiable)
        {
            for (int i = 0; i < portNodes.Count; i++)
            {
                if(portId == portNodes[i].PortID)
                {
                    if (visiable)
                    {
                        if (portNodes[i].Parent == null)
                        {
                            Nodes.Add(portNodes[i]);
                        }
                    }
                    else
                    {
                        if (portNodes[i].Parent != null)
                            portNodes[i].Remove();
                    }
                    return;
                }


            }
            if (visiable)
                AddPortNode(portId);
        }


        public int GetVarCount()
        {
            // Counts the local node's variables, then lets each port add its own, hidden ports
            // included.
            int count = localNode.GetVarCount();
            foreach (var item in portNodes)
            {
                item.GetVarCount(ref count);
            }
            return count;
        }

        public void UpdatePortLableTree(ref TreeView root_tv)
        {
            // Rebuilds a separate TreeView: id 0 stands for the local node, followed by every port
            // with its slave nodes.
            root_tv.Nodes.Clear();
            root_tv.Nodes.Add(new PortTreeNode(0, localNode.Text));
            for (int i = 0; i < portNodes.Count; i++)
            {
                PortTreeNode ptnode = new PortTreeNode(portNodes[i].PortID, portNodes[i].Text);
                ptnode.Nodes.AddRange(portNodes[i].GetSlaveTreeNodes().ToArray());
                root_tv.Nodes.Add(ptnode);
            }
        }

        public void UpdatePortocolNodes(ref List<ProtocolDataStruct> list)
        {
            
            int i;
            List<PortNode> tempList = new List<PortNode>();
            // Existing ports are updated in place by CheckAndSetProt. New ports are built here and
            // registered with nodeHost, but they are not attached to Nodes, so they stay hidden
            // until UpdatePortVisiable shows them.
            for (i = 0; i < list.Count; i++)
            {
                ProtocolDataStruct pds = list[i];
                if (!CheckAndSetProt(ref pds))
                {
                    PortNode pn = new PortNode(pds.PortID, ref pds);
                    tempList.Add(pn);
                    ModbusEditor.scriptTree.nodeHost.AddProtocolDataToDic(pds.PortID, ref pds);
                    ModbusEditor.scriptTree.nodeHost.UpdateDataDictionaryByPortLabel(pds.PortID,true);
                }
            }
            // New ports join portNodes only after the loop, so later entries in the list are
            // matched only against ports that existed before. Two entries with the same new PortID
            // therefore create two nodes.
            for (i = 0; i < tempList.Count; i++)
            {
                PortNode pn = tempList[i];
                portNodes.Add(pn);
            }
        }

        /// <summary>
        /// Swaps two ports in portNodes only. Tree order is unchanged until Sort runs. Nothing
        /// happens if either id is missing, or if both ids are equal, because the else-if never
        /// matches the target then.
        /// </summary>
        public void SwitchPortNodes(ushort sourcePort,ushort targetPort)
        {
            PortNode sourceNode = null;
            PortNode targetNode = null;
            int sourceIndex = 0;
            int targetIndex = 0;
            for (int i = 0; i < portNodes.Count; i++)
            {
                if(portNodes[i].PortID == sourcePort)
                {
                    sourceIndex = i;
                    sourceNode = portNodes[i];
                }
                else if(portNodes[i].PortID == targetPort)
                {
                    targetIndex = i;
                    targetNode = portNodes[i];
                }
            }
            if(sourceNode != null && targetNode != null)
            {
                // Example with [A(1), B(2), C(3)], source 1 and target 3: RemoveAt(2) leaves [A,
                // B], setting [0] to C gives [C, B], and inserting A at 2 gives [C, B, A].
                if(sourceIndex < targetIndex)
                {
                    portNodes.RemoveAt(targetIndex);
                    portNodes[sourceIndex] = targetNode;
                    portNodes.Insert(targetIndex, sourceNode);
                }
                else
                {
                    portNodes.RemoveAt(sourceIndex);
                    portNodes[targetIndex] = sourceNode;
                    portNodes.Insert(sourceIndex, targetNode);
                }
            }
        }

        

        public PortNode GetFirstPortNode(XmlNode xn)
        {
            // With existing ports, the XML is loaded into the first port's protocol data and the
            // port's id is kept. Without ports, port 1 is created from the XML, attached and
            // registered.
            if (portNodes.Count > 0)
            {
                ushort portId = portNodes[0].PortID;
                portNodes[0].pds.XmlToWidget(ref xn);
                // Restores the id read before the load, so XmlToWidget cannot change which port
                // this is.
                portNodes[0].PortID = portId;
                return portNodes[0];
            }
            else
            {
                ProtocolDataStruct pds = new ProtocolDataStruct(ref xn, 1);
                PortNode newPortNode = new PortNode(ref pds);
                portNodes.Add(newPortNode);
                Nodes.Add(newPortNode);
                ModbusEditor.scriptTree.nodeHost.AddProtocolDataToDic(1, ref pds);
                ModbusEditor.scriptTree.nodeHost.UpdateDataDictionaryByPortLabel(1,true);
                return newPortNode;
            }
        }

        /// <summary>
        /// Never returns null. An unknown id creates a default port, shows it and registers it.
        /// </summary>
        public PortNode GetPortNode(ushort portId)
        {
            foreach (var item in portNodes)
            {
                if (item.PortID == portId)
                    return item;
            }
            ProtocolDataStruct pds = new ProtocolDataStruct(portId);
            PortNode newPortNode = new PortNode(portId, ref pds);
            portNodes.Add(newPortNode);
            Nodes.Add(newPortNode);
            ModbusEditor.scriptTree.nodeHost.AddProtocolDataToDic(portId, ref pds);
            ModbusEditor.scriptTree.nodeHost.UpdateDataDictionaryByPortLabel(portId, true);
            return newPortNode;
        }

        public Dictionary<ushort,string> GetProtocolInfo()
        {
            Dictionary<ushort, string> info = new Dictionary<ushort, string>();
            foreach (var item in portNodes)
            {
                // Ports without protocol data are left out. Dictionary.Add throws if two ports
                // share a PortID.
                if (item.pds != null)
                    info.Add(item.PortID,item.pds.GetProtocolInfo());
            }
            return info;
        }

        public void AddPortNode(ushort portID)
        {
            // Built before the search. If the port already exists, it takes this fresh protocol
            // data and is shown again, and pn is left unused.
            ProtocolDataStruct pds = new ProtocolDataStruct(portID);
            PortNode pn = new PortNode(portID, ref pds);
            for (int i = 0; i < portNodes.Count; i++)
            {
                if (portNodes[i].PortID == portID)
                {
                    portNodes[i].SetPDS(ref pds);
                    if (portNodes[i].Parent == null)
                        Nodes.Add(portNodes[i]);
                    ModbusEditor.scriptTree.nodeHost.AddProtocolDataToDic(portID, ref pds);
                    ModbusEditor.scriptTree.nodeHost.UpdateDataDictionaryByPortLabel(portID, true);
                    return;
                }
            }
            portNodes.Add(pn);
            Nodes.Add(pn);
            ModbusEditor.scriptTree.nodeHost.AddProtocolDataToDic(portID, ref pds);
            ModbusEditor.scriptTree.nodeHost.UpdateDataDictionaryByPortLabel(portID, true);
        }

        public void ResetAddPortNode(List<ushort> portIDs)
        {
            // An empty list changes nothing, not even the local node.
            if (portIDs.Count > 0)
            {
                localNode.Reset();
                for (int i = 0; i < portNodes.Count; i++)
                {
                    // Detaches every port from the tree before the list forgets them, so hidden
                    // ports are dropped too.
                    portNodes[i].Remove();
                }
                portNodes.Clear();

                for (int i = 0; i < portIDs.Count; i++)
                {
                    ProtocolDataStruct pds = new ProtocolDataStruct(portIDs[i]);
                    PortNode pn = new PortNode(portIDs[i], ref pds);
                    portNodes.Add(pn);
                    Nodes.Add(pn);
                    ModbusEditor.scriptTree.nodeHost.AddProtocolDataToDic(portIDs[i], ref pds);
                    ModbusEditor.scriptTree.nodeHost.UpdateDataDictionaryByPortLabel(portIDs[i], true);
                }
            }


        }

        public bool CheckAndSetProt(ref ProtocolDataStruct pds)
        {
            // Only the first port with the same PortID receives the data and is re-registered. The
            // return value tells the caller whether a new port is needed.
            for (int i = 0; i < portNodes.Count; i++)
            {
                if (portNodes[i].PortID == pds.PortID)
                {
                    portNodes[i].pds = pds;
                    ModbusEditor.scriptTree.nodeHost.AddProtocolDataToDic(pds.PortID, ref pds);
                    ModbusEditor.scriptTree.nodeHost.UpdateDataDictionaryByPortLabel(pds.PortID, true);
                    return true;
                }
            }
            return false;
        }

        public CustomTreeNode GetFirstSubNode()
        {
            // May return a port that is currently hidden.
            if (portNodes.Count > 0)
                return portNodes[0];

            return localNode;
        }

        public void TryAddSlaveNode(ref PortNode pn)
        {
            pn.TryAddSlaveNode(pn.GetNewSlaveID());
        }

        public SlaveNode CreateSlaveNode(ref SlaveNode sn)
        {            
            // sn must sit directly under a PortNode. The new slave is added to that same port.
            PortNode pn = sn.Parent as PortNode;

            return pn.TryAddSlaveNode(pn.GetNewSlaveID());

        }
        public void Sort()
        {

            // Each port sorts its own children first. Ports are reordered only when there are at
            // least two.
            for (int i = 0; i < portNodes.Count; i++)
            {
                portNodes[i].Sort();
            }

            if(portNodes.Count > 1)
            {
                Sorting();
            }

        }


        /// <summary>
        /// Rebuilds Nodes: the local node first, then the shown ports in PortID order; hidden
        /// ports stay hidden.
        /// </summary>
        private void Sorting()
        {
            // Shown ports are captured before Nodes.Clear, which detaches every child and would
            // make Parent null for all of them.
            List<PortNode> shown = portNodes.FindAll(p => p.Parent != null);
            portNodes.Sort(TreeNodeCompare);
            Nodes.Clear();
            Nodes.Add(localNode);
            // Filtering the sorted list keeps the PortID order and leaves hidden ports out of the
            // tree.
            Nodes.AddRange(portNodes.FindAll(shown.Contains).ToArray());

        }


        private int TreeNodeCompare(PortNode x, PortNode y)
        {

            // Sorts in ascending PortID order.
            return x.PortID.CompareTo(y.PortID);

        }
    }
}
