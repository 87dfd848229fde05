/*
 * Builds the port and slave levels of the Modbus variable tree. A PortNode tracks its slaves in
 * three structures that must stay in step: slaveIds in list order, slaveNodes keyed by slave ID,
 * and the visible Nodes collection. slaveIdService is told about each ID that is taken or
 * released. Adding, removing, renumbering and sorting slaves update these together, and IDs of
 * newly added slaves are also reported to the script tree's node host.
 */
using Extension;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ScriptEditor
{
    public class PortNode : CustomTreeNode
    {
        public ushort PortID { get; set; } = 0;
        public bool Selected { get; set; } = false;
        public bool IsMbPort { get; set; } = false;
        public ProtocolDataStruct pds;

        //PORT 代表串口号或所属设备名称
        protected IDService slaveIdService = new IDService(1);//从站ID服务（每个端口都可以设置多个ID）
        /// <summary>
        /// Slave IDs in insertion order; GetSlaveTreeNodes and GetVarNode walk this list, and Sort
        /// reorders it.
        /// </summary>
        protected List<ushort> slaveIds = new List<ushort>();//当前端口使用的
        protected Dictionary<ushort, SlaveNode> slaveNodes = new Dictionary<ushort, SlaveNode>();//字典 从站ID 对应 从机节点

        public PortNode(ushort portId, ref ProtocolDataStruct dataStruct)
        {
            PortID = portId;
            TreeNodeType = MBTreeNodeType.VarPortNode;
            Text = ComPortManager.TryGetPortLabel(portId);
            pds = dataStruct;
        }

        public PortNode(ref ProtocolDataStruct dataStruct)
        {
            PortID = dataStruct.PortID;
            TreeNodeType = MBTreeNodeType.VarPortNode;
            pds = dataStruct;
            Text = ComPortManager.TryGetPortLabel(dataStruct.PortID);
        }

        public void SetPDS(ref ProtocolDataStruct dataStruct)
        {
            pds = dataStruct;
        }

        public void Reset()
        {
            slaveIdService.Reset();
            slaveIds.Clear();
            slaveNodes.Clear();
            Nodes.Clear();
        }

        public ushort GetNewSlaveID()
        {
            return slaveIdService.GetNewID();
        }

        /// <summary>
        /// Adds to the caller's count without resetting it, so one counter can be passed through
        /// several ports.
        /// </summary>
        public void GetVarCount(ref int count)
        {
            foreach (KeyValuePair<ushort, SlaveNode> kvp in slaveNodes)
            {
                count += kvp.Value.GetVarCount();
            }
        }

        public List<SlaveTreeNode> GetSlaveTreeNodes()
        {
            List<SlaveTreeNode> sts = new List<SlaveTreeNode>();
            for (int i = 0; i < slaveIds.Count; i++)
            {
                sts.Add(new SlaveTreeNode(slaveIds[i]));
            }
            return sts;
        }

        /// <summary>
        /// For a known ID, returns the existing node without touching the ID service or the node
        /// host. Otherwise it reserves the ID, reports it and appends the new node at the end of
        /// Nodes.
        /// </summary>
        public SlaveNode TryAddSlaveNode(ushort slaveID)
        {
            if (slaveNodes.ContainsKey(slaveID))
            {
                return slaveNodes[slaveID];
            }
            else
            {
                slaveIdService.PopGivenID(slaveID);
                SlaveNode newSlaveNode = new SlaveNode(slaveID);
                ModbusEditor.scriptTree.nodeHost.UpdateDataDictionaryBySlaveID(PortID, slaveID, true);
                slaveIds.Add(slaveID);
                slaveNodes.Add(slaveID, newSlaveNode);
                Nodes.Add(newSlaveNode);
                Expand();
                return newSlaveNode;
            }
        }

        //Slave 节点ctrl + V 或者 复制从机调用
        public void TryAddSlaveNode(ref SlaveNode sn)
        {
            if (slaveNodes.ContainsKey(sn.SlaveID))
            {
                // Another node under a known ID takes the old node's place in the tree as well.
                if (slaveNodes[sn.SlaveID] != sn)
                {
                    // The insert comes before the removal so the old index is still valid. An old
                    // node at index 2 is pushed to 3 by the insert and then removed, leaving the
                    // new node at 2. slaveIds and the ID service are left alone because the ID is
                    // unchanged.
                    Nodes.Insert(slaveNodes[sn.SlaveID].Index, sn);
                    slaveNodes[sn.SlaveID].Remove();
                }
                slaveNodes[sn.SlaveID] = sn;
            }
            else
            {
                slaveIdService.PopGivenID(sn.SlaveID);
                ModbusEditor.scriptTree.nodeHost.UpdateDataDictionaryBySlaveID(PortID, sn.SlaveID, true);
                slaveIds.Add(sn.SlaveID);
                slaveNodes.Add(sn.SlaveID, sn);
                Nodes.Add(sn);
                Expand();
            }
        }

        /// <summary>
        /// Detaches the tree node from this port and hands the ID back to slaveIdService. For an
        /// unknown ID it returns false and changes nothing.
        /// </summary>
        public bool RemoveSlaveNode(ushort slaveID)
        {
            if (slaveNodes.ContainsKey(slaveID))
            {
                slaveIds.Remove(slaveID);
                slaveNodes[slaveID].Remove();
                slaveIdService.PushID(slaveID);//回收数据
                slaveNodes.Remove(slaveID);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Renumbers in place: with slaveIds [1, 3], changing 3 to 5 gives [1, 5], and the same
        /// SlaveNode is re-keyed under 5 with its SlaveID set to 5. Fails when oldSlave is unknown
        /// or newSlave is already in use.
        /// </summary>
        public bool TryChangeSlaveID(ushort oldSlave, ushort newSlave)
        {
            if (slaveNodes.ContainsKey(oldSlave))
            {
                if (slaveNodes.ContainsKey(newSlave))
                {
                    return false; // 如果映射中包含newSlave的条目，替换失败
                }

                for (int i = 0; i < slaveIds.Count; i++)
                {
                    if (slaveIds[i] == oldSlave)
                    {
                        slaveIds[i] = newSlave;// 如果存在，替换成功，修改列表节点ID
                        SlaveNode s = slaveNodes[oldSlave];
                        slaveNodes.Remove(oldSlave);// 将映射中旧键的条目移除
                        slaveNodes.Add(newSlave, s);//创建新键值
                        slaveIdService.PushID(oldSlave);
                        slaveIdService.PopGivenID(newSlave);
                        s.SlaveID = newSlave;
                        return true;
                    }
                }
            }
            return false; // 如果映射中不包含oldSlave的条目，替换失败
        }

        /// <summary>
        /// Returns null when cur_var_info.Slave is not one of this port's slaves.
        /// </summary>
        public VariableNode GetVarNode(VarInfo cur_var_info)
        {
            for (int i = 0; i < slaveIds.Count; i++)
            {
                if (slaveIds[i] == cur_var_info.Slave)
                {
                    SlaveNode s = slaveNodes[cur_var_info.Slave];
                    return s.GetVarNode(cur_var_info);
                }
            }
            return null;
        }

        public void Sort()
        {
            slaveIds.Sort();
            foreach (KeyValuePair<ushort, SlaveNode> kvp in slaveNodes)
            {
                kvp.Value.Sort();
            }

            if (slaveNodes.Count > 1)
            {
                Sorting();
            }
        }

        /// <summary>
        /// Rebuilds the dictionary in key order and refills Nodes by SlaveID, so slaves 5, 2, 9
        /// appear as 2, 5, 9. Sort calls this only when more than one slave exists.
        /// </summary>
        private void Sorting()
        {
            slaveNodes = slaveNodes.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
            SlaveNode[] dicArray = slaveNodes.Values.ToArray().OrderBy(o => o.SlaveID).ToArray();
            Nodes.Clear();
            Nodes.AddRange(dicArray);
        }
    }

    public class SlaveNode : VarParentlNode
    {
        public ushort SlaveID
        {
            get;
            set;
        } = 1;

        public SlaveNode(ushort id = 1)
        {
            SlaveID = id;
            TreeNodeType = MBTreeNodeType.VarSlaveNode;
            UpdateNodeText();
            Tag = new SlaveWidget(id);
        }

        /// <summary>
        /// The SlaveID setter does not refresh Text, so this must be called after the ID changes.
        /// </summary>
        public void UpdateNodeText()
        {
            Text = "从机 [ID = " + SlaveID.ToString() + "]";
        }
    }
}
