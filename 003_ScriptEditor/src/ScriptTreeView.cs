/*
 * Edits a project tree with two fixed roots: variables (a local group plus ports holding slaves,
 * variables and sub-variables) and logic-process instructions. Each tree node is paired with data
 * in nodeHost's dictionaries, so the create, copy, remove, rename and drag methods change a node
 * and its data together. Selecting a node builds its widget on first use and shows it in
 * ModbusEditor.propertyGrid. LoadXmlFile resets everything, parses the XML into detached nodes on
 * tasks, then attaches them on the UI thread through Invoke-aware helpers; SaveToXmlFile writes
 * the same XRDMB layout from nodeHost. Node text is owner-drawn, with the selection in bold on
 * light gray.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Extension;
using Thread = System.Threading.Thread;

#endregion

namespace ScriptEditor
{
    /// <summary>
    /// SlaveNode TreeView类，重写building和painting
    /// </summary>
    public class ScriptTreeView : TreeView
    {
        /// <summary>
        /// Holds the data dictionaries, such as var_data_dic and local_data_dic, that the create,
        /// copy, remove and rename paths below update alongside the tree nodes. Reset keeps the
        /// instance and recreates it only when the field is null.
        /// </summary>
        public NodeHost nodeHost;
        /// <summary>
        /// Variable root; its direct children are the local node and the port nodes.
        /// </summary>
        public VarRootNode varTopNode;
        /// <summary>
        /// Instruction root for logic-process nodes.
        /// </summary>
        public LogicProcessRootNode lpTopNode;

        /// <summary>
        /// The node under the cursor during a drag. OnDragOver paints it gray, and OnDragDrop
        /// dispatches on its type, then clears its color and this field.
        /// </summary>
        protected TreeNode mTargetNode;

        /// <summary>
        /// Regular 13-pixel font. It is set as the control font, so default drawing of unselected
        /// nodes uses it.
        /// </summary>
        private readonly Font mFont = new Font(new FontFamily("微软雅黑"), 13, FontStyle.Regular, GraphicsUnit.Pixel);
        /// <summary>
        /// Bold font of the same size, used by OnDrawNode to measure and draw highlighted text.
        /// Because bold text is wider than regular text, OnDrawNode clears twice the node width.
        /// </summary>
        private readonly Font mFont2 = new Font(new FontFamily("微软雅黑"), 13, FontStyle.Bold, GraphicsUnit.Pixel);

        #region Constructor

        /// <summary>
        /// 构造函数，Treeview的node初始化
        /// </summary>
        public ScriptTreeView()
        {
            nodeHost = new NodeHost();
            varTopNode = new VarRootNode();
            lpTopNode = new LogicProcessRootNode();
            // varTopNode is added first and gets index 0, and lpTopNode gets index 1. RemoveNode
            // tests Parent.Index == 0 and OnLPFcChanging tests Parent.Index == 1, so this order
            // must stay.
            Nodes.AddRange(new TreeNode[] {varTopNode, lpTopNode});
            AllowDrop = true;
            DoubleBuffered = true;
            Dock = DockStyle.Fill;
            // Selecting a node builds its widget on demand and fills the property grid.
            AfterSelect += OnNodeSelect;
            
            Font = mFont;
            HideSelection = false;
            // With OwnerDrawText, OnDrawNode paints only the text, while the control still draws
            // lines, glyphs and check boxes.
            DrawMode = TreeViewDrawMode.OwnerDrawText;
            DrawNode += OnDrawNode;
            DragDrop += OnDragDrop;
            DragOver += OnDragOver;
            // ItemDrag starts a drag, DragOver tracks and highlights the target, and DragDrop
            // applies the move.
            ItemDrag += OnItemDrag;
        }

        /// <summary>
        /// Empties both roots and the host dictionaries so that a load starts from nothing;
        /// LoadXmlFile calls this first.
        /// </summary>
        public void Reset()
        {          
            varTopNode.Reset();
            lpTopNode.Reset();
            if (nodeHost == null) nodeHost = new NodeHost();
            else nodeHost.Reset();
        }
        #endregion

        #region NodeMouseEnvent

        /// <summary>
        /// 节点单击事件，勾选节点
        /// </summary>
        public void OnNodeClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Checks the clicked node's box; nothing happens when the tree is empty or no node was
            // hit.
            if (Nodes.Count > 0 && e.Node != null)
            {
                e.Node.Checked = true;
            }
        }
        /// <summary>
        /// Shows the selected node's widget in the property grid, getting it from nodeHost the
        /// first time. Root nodes (level 0) clear the grid instead. While ModbusEditor.loadingNode
        /// is set, the selection is dropped, so adding nodes during a load builds no widgets.
        /// </summary>
        public void OnNodeSelect(object sender, TreeViewEventArgs e)
        {
            CustomTreeNode node = e.Node as CustomTreeNode;
            if (node!=null)
            {
                if (e.Node.Level > 0)
                {
                    if (ModbusEditor.loadingNode) SelectedNode = null;
                    else
                    {
                        // A null Tag means no widget is attached yet. The nodeHost call that
                        // matches the node's type receives the node by reference, and any port or
                        // slave IDs are read from its ancestors.
                        if (node.Tag == null)
                        {
                            LogicProcessNode lpNode = node as LogicProcessNode;
                            if (lpNode != null)
                            {
                                nodeHost.CheckAndGetLPWidget(ref lpNode);
                            }
                            else
                            {
                                PortNode portNode = node as PortNode;
                                if (portNode!=null)
                                {
                                    nodeHost.CheckAndGetLPWidget(ref portNode);
                                }
                                else
                                {
                                    VariableNode varNode = node as VariableNode;
                                    if (varNode != null)
                                    {
                                        // A variable under a slave needs the port ID from its
                                        // grandparent and the slave ID from its parent; a variable
                                        // under the local node needs neither.
                                        if (varNode.Parent is SlaveNode)
                                            nodeHost.CheckAndGetVariableWidget((varNode.Parent.Parent as PortNode).PortID, (varNode.Parent as SlaveNode).SlaveID, ref varNode);
                                        else if (varNode.Parent is LocalNode)
                                            nodeHost.CheckAndGetLocalVariableWidget(ref varNode);
                                    }
                                    else
                                    {
                                        SubVariableNode subVarNode = node as SubVariableNode;
                                        if (subVarNode != null)
                                        {
                                            // A sub-variable sits one level lower, so its slave is
                                            // the grandparent and its port is the
                                            // great-grandparent. Local sub-variables are located
                                            // by the parent variable's name.
                                            if (subVarNode.Parent.Parent is SlaveNode)
                                                nodeHost.CheckAndGetSubVariableWidget((subVarNode.Parent.Parent.Parent as PortNode).PortID, (subVarNode.Parent.Parent as SlaveNode).SlaveID, ref subVarNode);
                                            else if (subVarNode.Parent.Parent is LocalNode)
                                                nodeHost.CheckAndGetLocalSubVariableWidget((subVarNode.Parent as VariableNode).VarName,ref subVarNode);
                                        }
                                    }
                                }
                            }
                        }
                        // Whatever Tag holds after the lookup, even null, becomes the grid's
                        // object. Refresh redraws the grid even when the object has not changed.
                        ModbusEditor.propertyGrid.SelectedObject = node.Tag;
                        ModbusEditor.propertyGrid.Refresh();
                    }
                }else
                {
                    ModbusEditor.propertyGrid.SelectedObject = null;
                }
            }
        }

        #endregion

        #region CreateTreeNode

        /// <summary>
        /// Adds a node relative to the selection. With subNode false, it adds a child to a
        /// container node, or a sibling right after a selected variable or instruction. With
        /// subNode true, it adds a sub-variable to the selected variable, or next to the selected
        /// sub-variable. Node types that take no such child fall through unchanged.
        /// </summary>
        public void AddNode(bool subNode = false)
        {
            if (SelectedNode is CustomTreeNode node)
            {                            
                // The position just after the selection; for example, a variable selected at index
                // 2 puts the new sibling at index 3.
                int index = node.Index + 1;
                if (subNode)
                {
                    switch (node.TreeNodeType)
                    {
                        // Containers and instructions cannot hold sub-variables, so the sub-node
                        // mode ignores them.
                        case MBTreeNodeType.VarRootNode:    case MBTreeNodeType.VarLocalRootNode:                            
                        case MBTreeNodeType.VarPortNode:    case MBTreeNodeType.VarSlaveNode:
                        case MBTreeNodeType.LPRootNode:     case MBTreeNodeType.LPNode:
                            break;
                        case MBTreeNodeType.VarNode:
                            VariableNode vnInNode = node as VariableNode;
                            if(vnInNode != null)
                            {
                                // Local variables pass -1 as the insert index; port variables use
                                // CreateSubVarWidget's default, which is also -1.
                                if(vnInNode.Parent is LocalNode) CreateLocalSubVarWidget(ref vnInNode, -1);
                                else CreateSubVarWidget(ref vnInNode);
                            }
                            break;
                        case MBTreeNodeType.SubVarNode:
                            VariableNode vnInSub = node.Parent as VariableNode;
                            if(vnInSub != null)
                            {
                                // For a selected sub-variable, the new one goes to its parent
                                // variable. Port variables insert it after the selection, while
                                // local ones pass -1.
                                if(vnInSub.Parent is LocalNode) CreateLocalSubVarWidget(ref vnInSub, -1);
                                else CreateSubVarWidget(ref vnInSub, index);
                            }
                            break;
                    }
                }
                else
                {
                    switch (node.TreeNodeType)
                    {
                        case MBTreeNodeType.VarRootNode:
                            break;
                        case MBTreeNodeType.VarLocalRootNode:
                            LocalNode localRootNode = node as LocalNode;
                            if (localRootNode != null) CreateLocalVarWidget(ref localRootNode);
                            break;
                        case MBTreeNodeType.VarPortNode:
                            PortNode portNode = node as PortNode;
                            // A port gets its new slave through the variable root rather than
                            // through a widget creator.
                            varTopNode.TryAddSlaveNode(ref portNode);
                            break;
                        case MBTreeNodeType.VarSlaveNode:
                            SlaveNode slaveNode = node as SlaveNode;
                            if (slaveNode != null) CreateVarWidget(ref slaveNode);
                            break;
                        case MBTreeNodeType.VarNode:
                            SlaveNode slaveN = node.Parent as SlaveNode;
                            if(slaveN != null)
                            {
                                // The selection is cleared before the sibling is created, and the
                                // creator then selects the new variable.
                                SelectedNode = null;
                                CreateVarWidget(ref slaveN, index);
                            }else
                            {
                                LocalNode localN = node.Parent as LocalNode;
                                if(localN != null)
                                {
                                    SelectedNode = null;
                                    CreateLocalVarWidget(ref localN, index);
                                }
                            }
                            break;
                        // Sub-variables get no same-level sibling in this mode; the sub-node mode
                        // creates them.
                        case MBTreeNodeType.SubVarNode:
                            break;
                        case MBTreeNodeType.LPRootNode:
                            LogicProcessRootNode lpRootNode = node as LogicProcessRootNode;
                            if (lpRootNode != null) CreateLPWidget(ref lpRootNode);
                            break;
                        case MBTreeNodeType.LPNode:
                            // An instruction's sibling is created through its root at the
                            // following index.
                            LogicProcessRootNode lpNodeRoot = node.Parent as LogicProcessRootNode;
                            if (lpNodeRoot != null) CreateLPWidget(ref lpNodeRoot, index);
                            break;
                    }
                }
            }
        }
        #endregion

        #region CopyNode
        /// <summary>
        /// 端口复制
        /// </summary>
        public void CopyNode()
        {
            // Only nodes whose Tag is set are copied. Roots, the local node, ports and the
            // instruction root are never copied.
            if (SelectedNode is CustomTreeNode node && node.Tag != null)
            {
                switch (node.TreeNodeType)
                {
                    case MBTreeNodeType.VarRootNode:
                    case MBTreeNodeType.VarLocalRootNode:                  
                    case MBTreeNodeType.VarPortNode:
                        break;
                    // Copying a slave duplicates all of its variables and sub-variables under a
                    // new slave ID; see CopySlaveNode.
                    case MBTreeNodeType.VarSlaveNode:
                        SlaveNode slaveNode = node as SlaveNode;
                        CopySlaveNode(ref slaveNode);
                        break;
                    case MBTreeNodeType.VarNode:
                        VariableNode varNode = node as VariableNode;
                        if (varNode != null) CopyVarWidget(ref varNode);
                        break;
                    case MBTreeNodeType.SubVarNode:
                        SubVariableNode subVarNode = node as SubVariableNode;
                        if(subVarNode != null) CopySubVarWidget(ref subVarNode);
                        break;
                    case MBTreeNodeType.LPRootNode:
                        break;
                    case MBTreeNodeType.LPNode:
                        LogicProcessNode lpn = node as LogicProcessNode;
                        if(lpn!=null) CopyLPWidget(ref lpn);
                        break;
                   
                }
            }
        }
        #endregion

        #region SwitchUsageType
        /// <summary>
        /// 更新逻辑处理节点
        /// </summary>
        /// <param name="newType"></param>
        public void SwitchLpUsageType(FunctionType newType)
        {
            // Only an instruction node that has a widget can switch type; SwitchLPWidgetUsageType
            // rebuilds the widget for newType.
            if (SelectedNode is LogicProcessNode node && node.Tag != null)
            {
                SwitchLPWidgetUsageType(ref node, newType);
            }
        }
        #endregion

        #region RemoveNode

        /// <summary>
        /// 删除结点
        /// </summary>
        public void RemoveNode()
        {
            // Removes the selected node together with its dictionary data. Level 0 is excluded
            // here, so roots never reach the switch, and port and root cases fall through
            // unchanged.
            if (SelectedNode != null && SelectedNode.Level > 0 &&
                SelectedNode is CustomTreeNode node)
            {
                // Before the removal, the grid moves to the previous sibling's widget. It is
                // cleared when the node is first among its siblings, or is a direct child of the
                // variable root (the local node or a port).
                if (node.Level == 0 || (node.Level == 1 && node.Parent.Index == 0))
                    ModbusEditor.propertyGrid.SelectedObject = null;
                else ModbusEditor.propertyGrid.SelectedObject = node.Index > 0 ? node.Parent.Nodes[node.Index - 1].Tag : null;
                
                switch (node.TreeNodeType)
                {
                    case MBTreeNodeType.VarRootNode:
                    case MBTreeNodeType.VarLocalRootNode:
                    case MBTreeNodeType.VarPortNode:
                    case MBTreeNodeType.LPRootNode:
                        break;
                    #region VarSlaveNode
                    case MBTreeNodeType.VarSlaveNode:
                        // The slave is detached only if the port agrees to drop its ID. The host
                        // then drops the slave's data (false flag), and the node leaves the tree.
                        if (node is SlaveNode slaveNode && node.Parent is PortNode portNode)
                        {
                            if(portNode.RemoveSlaveNode(slaveNode.SlaveID))
                            {
                                nodeHost.UpdateDataDictionaryBySlaveID(portNode.PortID, slaveNode.SlaveID, false);
                                portNode.Nodes.Remove(node);
                                node.Remove();
                            }
                        }
                        break;
                    #endregion
                    #region VarNode
                    case MBTreeNodeType.VarNode:
                        if (node.Parent is SlaveNode slaveN && node is VariableNode varNode)
                        {
                            // The dictionary entry is read and handed to PushIDAndRemoveAndVarName
                            // before DeleteVarFromDic. After the delete, the indexer would no
                            // longer find the entry.
                            if(nodeHost.VarContains((slaveN.Parent as PortNode).PortID, varNode.VarName, ref slaveN))
                            {
                                slaveN.PushIDAndRemoveAndVarName(
                                    nodeHost.var_data_dic[(slaveN.Parent as PortNode).PortID][slaveN.SlaveID][varNode.VarName]);
                                nodeHost.DeleteVarFromDic((slaveN.Parent as PortNode).PortID, varNode.VarName, ref slaveN);
                                slaveN.Nodes.Remove(node);
                            }
                        }else
                        {
                            if(node.Parent is LocalNode localN && node is VariableNode localVN)
                            {
                                // Local variables follow the same order: pass the stored data,
                                // remove the name from the host, then detach the node.
                                if(nodeHost.LocalVarContains(localVN.VarName))
                                {
                                    localN.PushIDAndRemoveAndVarName(nodeHost.local_data_dic[localVN.VarName]);
                                    nodeHost.RemoveLocalVar(localVN.VarName);
                                    localN.Nodes.Remove(node);
                                }
                            }
                        }

                        // The widget is disposed whether or not the dictionary step ran, and the
                        // node is detached from whatever parent it still has.
                        if (node.Tag is VariableWidget varWidget) varWidget.Dispose();
                        node.Remove();

                        break;
                    #endregion
                    #region SubVarNode
                    case MBTreeNodeType.SubVarNode:
                        if(node.Parent is VariableNode varNodeBelongToSub && node is SubVariableNode subVarNode)
                        {
                            // Local sub-variables are removed by parent name and sub name; port
                            // sub-variables also need the port and slave IDs from their ancestors.
                            if (varNodeBelongToSub.Parent is LocalNode) nodeHost.RemoveLocalSubVar(varNodeBelongToSub.VarName, subVarNode.VarName);
                            else nodeHost.DeleteSubVarFormDic((varNodeBelongToSub.Parent.Parent as PortNode).PortID, (varNodeBelongToSub.Parent as SlaveNode).SlaveID, varNodeBelongToSub.VarName, ref subVarNode);
                            if (node.Tag is SubVariableWidget subVarWidget) subVarWidget.Dispose();
                            // The parent variable forgets the sub-node before the node leaves the
                            // tree.
                            varNodeBelongToSub.RemoveSubNode(ref subVarNode);
                            node.Remove();                           
                        }
                        break;
                    #endregion

                    #region LPNode
                    case MBTreeNodeType.LPNode:
                        // Removing an instruction requires its widget, so an instruction whose Tag
                        // is not a LogicProcess_Usage stays in place. Otherwise the host drops its
                        // data (false flag), and then the root and the tree release the node.
                        if(node.Tag is LogicProcess_Usage lpu && node is LogicProcessNode lpn && node.Parent is LogicProcessRootNode lprn)
                        {
                            nodeHost.UpdatLPDic(ref lpu.lpBase, false);
                            lprn.RemoveNode(ref lpn);
                            lprn.Nodes.Remove(node);
                            node.Remove();                            
                        }
                        break;
                        #endregion
                }
            }
        }
        #endregion

        #region Other Functions

        /// <summary>
        /// 获取根结点index
        /// </summary>
        /// <param name="tn"></param>
        /// <returns></returns>
        public int GetRootTreeNodeIndex(TreeNode tn)
        {
            // Climbs parents recursively and returns the root's index: 0 for anything under the
            // variable root, 1 under the instruction root, and -1 for null.
            if (tn != null)
            {
                if (tn.Parent != null)
                {
                    return GetRootTreeNodeIndex(tn.Parent);
                }
                return tn.Index;
            }
            return -1;
        }

      
        /// <summary>
        /// Adds a key-code variable to the selected slave, or to the slave of the selected
        /// variable or sub-variable.
        /// </summary>
        public void AddKeyCode()
        {
            // Uses CreateKeyCodeNode's default address; if that address is already taken in the
            // slave, nothing is added.
            if (SelectedSlaveNode() is SlaveNode sn)
                CreateKeyCodeNode(sn.SlaveID);
        }

        /// <summary>
        /// The selected slave, or the slave above the selected node; null when there is none.
        /// </summary>
        private SlaveNode SelectedSlaveNode()
        {
            // Walks up from the selection, the selection itself included, to the first SlaveNode.
            // The result is null when the walk passes the roots.
            TreeNode node = SelectedNode;
            while (node != null && !(node is SlaveNode))
                node = node.Parent;
            return node as SlaveNode;
        }
        #endregion

        #region Swtich NodePosition
        /// <summary>
        /// 交换节点位置
        /// </summary>
        public void SwitchPosition(bool moveUp = true)
        {
            // Moves the selection one step among its siblings. The first node cannot move up, the
            // last cannot move down, and nodes without a custom parent do not move.
            if (SelectedNode is CustomTreeNode node &&
                node.Parent is CustomTreeNode parentNode)
            {
                if (moveUp)
                {
                    if (node.PrevNode is CustomTreeNode prevNode)
                    {
                        // When two sub-variables of one variable trade places, their order in the
                        // variable's data is swapped as well, so the data order follows the tree.
                        // Other node kinds move only in the tree.
                        if (parentNode is VariableNode vn && node is SubVariableNode svn &&
                            prevNode is SubVariableNode psvn)
                            vn.varBase.SwitchSubVarPos(svn.VarName, psvn.VarName);
                        // Removing a later node does not change prevNode's index, so inserting
                        // there puts the node in front of it. For example, node 3 with prev 2 ends
                        // as node 2 and prev 3.
                        parentNode.Nodes.Remove(node);
                        parentNode.Nodes.Insert(prevNode.Index, node);
                    }
                }
                else
                {
                    if (node.NextNode is CustomTreeNode nextNode)
                    {
                        if (parentNode is VariableNode vn && node is SubVariableNode svn &&
                            nextNode is SubVariableNode nsvn)
                            vn.varBase.SwitchSubVarPos(svn.VarName, nsvn.VarName);
                        // Removing the node shifts nextNode down by one, so +1 is needed to land
                        // after it. For example, node 3 with next 4: next becomes 3, and inserting
                        // at 4 puts the node after it.
                        parentNode.Nodes.Remove(node);
                        parentNode.Nodes.Insert(nextNode.Index + 1, node);
                    }
                }

                // The moved node is reselected after the remove and insert, so it stays the
                // selection.
                SelectedNode = node;
            }
        }
        #endregion

        #region Sort
        /// <summary>
        /// 变量排序
        /// </summary>
        public void VarNodeSort()
        {
            // The selection is held across the tree sort and restored; afterwards the host's
            // variable structures are sorted too.
            var temp = SelectedNode;

            varTopNode?.Sort();
           
            SelectedNode = temp;

            nodeHost.VarStuctsSort();
        }

        /// <summary>
        /// Selects the node described by a VarInfo. Port 0 means the local node; other ports are
        /// searched in order, and the first port holding the variable wins. Nothing changes when
        /// nothing is selected or the selection is a root.
        /// </summary>
        public void SetCurSelVarNode(VarInfo cur_var_info)
        {
            if(SelectedNode != null && SelectedNode.Parent is CustomTreeNode)
            {
                if(cur_var_info.Port==0 )
                {
                    VariableNode vn = varTopNode.localNode.GetVarNode(cur_var_info);
                    if (vn != null)
                    {
                        // A sub-variable is selected only when it exists under the found variable;
                        // otherwise the selection stays as it was.
                        if (!cur_var_info.IsSubVar)
                            SelectedNode = vn;
                        else if (vn.GetSubNode(cur_var_info.SubVarName) is SubVariableNode svn)
                            SelectedNode = svn;
                    }
                }else
                {
                    for (int i = 0; i < varTopNode.portNodes.Count; i++)
                    {
                        PortNode pn = varTopNode.portNodes[i];
                        VariableNode vn = pn.GetVarNode(cur_var_info);                      
                        if (vn != null)
                        {
                            // When the variable is found but its sub-variable is not, the loop
                            // goes on to the next port instead of returning.
                            if (cur_var_info.IsSubVar)
                            {
                                SubVariableNode svn = vn.GetSubNode(cur_var_info.SubVarName);
                                if (svn != null)
                                {
                                    SelectedNode = svn;
                                    return;
                                }
                            }else
                            {
                                SelectedNode = vn;
                                return;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region LpWidget changed of function type

        /// <summary>
        /// Rebuilds the selected instruction's widget when its function type changes, then takes
        /// the node text and Tag from the new widget. Only level-1 nodes under the root at index 1
        /// whose UsageType differs from fcType qualify.
        /// </summary>
        public void OnLPFcChanging(FunctionType fcType)
        {
            TreeNode node = SelectedNode;
            if (node != null)
            {
                if(node.Level == 1 && node.Parent.Index == 1
                    && node.Tag is LogicProcess_Usage lp_old && lp_old.UsageType!= fcType)
                {
                    LogicProcess_Usage lpu = UpdateUsageProperties(ref fcType, ref lp_old);
                    // A null result means fcType has no widget class, so the node text and Tag
                    // stay as they were.
                    if (lpu != null)
                    {
                        node.Text = lpu.lpBase.GetNodeText();
                        node.Tag = lpu;
                    }
                }
            }
        }



        #endregion
        /// <summary>
        /// Writes the project as an XRDMB root with ports and instructs children, the layout that
        /// LoadXmlFile reads in its XRDMB branch. An empty path does nothing; with no nodes under
        /// the variable root, the document is written with no root element.
        /// </summary>
        public void SaveToXmlFile(string xmlPath)
        {
            if (string.IsNullOrEmpty(xmlPath)) return;
            try
            {
                var xd = new XmlDocument();              
                if (varTopNode != null && varTopNode.Nodes.Count > 0)
                {
                    var rootNode = xd.CreateElement("XRDMB");                  
                    var portNode = xd.CreateElement("ports");
                    var logNode = xd.CreateElement("instructs");

                    rootNode.AppendChild(portNode);
                    rootNode.AppendChild(logNode);
                    xd.AppendChild(rootNode);

                   

                    // Both tasks lock the same object, so they never write into xd at the same
                    // time. WaitAll then ensures that both sections are filled before the file is
                    // written.
                    object p_obj = new object();
                    Task p_task = new Task(() =>
                     {
                         lock (p_obj)
                         {                            
                             nodeHost.WiretXmlNode_port(portNode, ref xd);
                         }
                     });
                    p_task.Start();

                    Task l_task = new Task(() =>
                    {
                        lock (p_obj)
                        {
                            nodeHost.WiretXmlNode_instructs(logNode, ref xd);                            
                        }
                    });
                    l_task.Start();

                    Task.WaitAll(p_task, l_task);
                }
                // The output is UTF-8 and indented. Close after WriteTo flushes the file.
                var xmlWriter = new XmlTextWriter(xmlPath, System.Text.Encoding.UTF8)
                {
                    Formatting = Formatting.Indented
                };
                xd.WriteTo(xmlWriter);
                xmlWriter.Close();
            }
            catch (Exception ex)
            {
                // Save errors are logged and passed on, so callers know that the save failed.
                Console.WriteLine("SaveProjectTreewView: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Replaces the tree with a project file and returns whether it loaded. Parsing builds
        /// detached nodes and lists in tasks. The nodes are then attached and registered on the UI
        /// thread, instructions are checked against variables, and the tree is expanded and given a
        /// selection.
        /// </summary>
        public bool LoadXmlFile(string xmlPath)
        {
            try
            {
                // Reset comes first so that nodes and dictionaries of the current project do not
                // mix with the loaded ones.
                Reset();
                
                var doc = new XmlDocument();
                using (var sr = new StreamReader(xmlPath))
                {
                    doc.PreserveWhitespace = true;
                    // With PreserveWhitespace, the child lists include whitespace nodes, which is
                    // why the loops below test for XmlElement or for specific names.
                    doc.LoadXml(sr.ReadToEnd());
                    sr.Close();
                }
                // The layout is chosen by the name of the document's first child, so the root
                // element must come first in the file.
                var xn = doc.FirstChild;
                // While this flag is set, OnNodeSelect drops any selection, so attaching nodes
                // below builds no widgets.
                ModbusEditor.loadingNode = true;

                #region 多线程载入
                // Variable tasks and instruction tasks use separate locks. The two kinds can run
                // at the same time, but tasks of the same kind run one at a time because they
                // share the non-thread-safe lists, the dictionary and the counters. The
                // single-port layout has a task per item, run in file order.
                object varObj = new object();
                object lpObj = new object();
                bool localNode = false;               
                ushort salveId = 0;
                // Instructions whose ID is negative get sequential IDs starting at 10000. A stored
                // non-negative ID moves the counter just past that value, so the next generated ID
                // follows it. For example, stored IDs 5 then -1 give 5 and 6.
                int lpId = 10000;
                List<ProtocolDataStruct> pdsList = new List<ProtocolDataStruct>();
                List<Task> tasks = new List<Task>();
                List<VariableNode> localVarNodes = new List<VariableNode>();
                Dictionary<ushort, Dictionary<ushort, List<VariableNode>>> var_dict = 
                    new Dictionary<ushort, Dictionary<ushort, List<VariableNode>>>();
                List<LogicProcessNode> lpNodes = new List<LogicProcessNode>();
                Stopwatch sw = new Stopwatch();
                sw.Start();
                // Single-port layout: a protocolWidget root whose child elements are a variables
                // element and an instructs element.
                if (xn.Name == "protocolWidget")
                {
                    List<ushort> slaves = new List<ushort>();
                    // The body runs for the first attribute with a non-empty value and then
                    // breaks, so the children are read once. A root with no such attribute loads
                    // nothing from this branch.
                    if (xn is XmlElement first_node)
                    {
                        foreach (XmlAttribute attr in first_node.Attributes)
                        {
                            if (attr != null && attr.Value != "")
                            {
                                // One port node, taken from the root, supplies the port data under
                                // which each non-local variable of this layout is filed.
                                var port = varTopNode.GetFirstPortNode(xn);
                                var pds = port.pds;
                                pdsList.Add(pds);
                                foreach (XmlNode node in xn.ChildNodes)
                                    if (node is XmlElement element)
                                    {
                                        foreach (XmlNode xn2 in element.ChildNodes)
                                        {
                                            if (xn2 is XmlElement elem && !string.IsNullOrEmpty(xn2.Name))
                                            {
                                                if (element.Name == "variables")
                                                {
                                                    var task_tool = new Task(() =>
                                                    {
                                                        lock (varObj)
                                                        {
                                                            var varData = new VariableData(xn2);
                                                            // Local variables go to localVarNodes; all others
                                                            // are grouped by this port and by their own
                                                            // SlaveAddress.
                                                            localNode = varData.IsLocalVar;
                                                            VariableNode varNode;
                                                            if (localNode)
                                                            {
                                                                varNode = new VariableNode(ref varData);
                                                                foreach (XmlNode xn_sub in xn2.ChildNodes)
                                                                {
                                                                    if (xn_sub is XmlElement el)
                                                                    {
                                                                        var svds = new SubVariableData(xn_sub);
                                                                        var subVarNode = new SubVariableNode(ref svds);
                                                                        varNode.Nodes.Add(subVarNode);
                                                                    }
                                                                }

                                                                localVarNodes.Add(varNode);
                                                            }
                                                            else
                                                            {
                                                                #region
                                                                if (!var_dict.ContainsKey(pds.PortID))
                                                                    var_dict.Add(pds.PortID,
                                                                        new Dictionary<ushort, List<VariableNode>>());
                                                                // slaves is shared by all variable tasks of this
                                                                // layout, so each slave address gets its list only
                                                                // once. For example, two variables at address 3 both
                                                                // land in var_dict[port][3].
                                                                if (!slaves.Contains(varData.SlaveAddress))
                                                                {
                                                                    slaves.Add(varData.SlaveAddress);
                                                                    var_dict[pds.PortID]
                                                                        .Add(varData.SlaveAddress,
                                                                        new List<VariableNode>());
                                                                }

                                                                varNode = new VariableNode(ref varData);
                                                                foreach (XmlNode xn_sub in xn2.ChildNodes)
                                                                {
                                                                    if (xn_sub is XmlElement el)
                                                                    {
                                                                        var svds = new SubVariableData(xn_sub);
                                                                        var subVarNode = new SubVariableNode(ref svds);
                                                                        varNode.Nodes.Add(subVarNode);
                                                                    }
                                                                }

                                                                var_dict[pds.PortID][varData.SlaveAddress].Add(varNode);
                                                                #endregion
                                                            }
                                                        }
                                                    });
                                                    tasks.Add(task_tool);
                                                    // The task is also kept in tasks, so the WaitAll
                                                    // below covers it even though it has already
                                                    // finished.
                                                    task_tool.RunSynchronously();
                                                }
                                                else if (element.Name == "instructs")
                                                {
                                                    var task = new Task(() =>
                                                   {
                                                       lock (lpObj)
                                                       {
                                                           var lpds = new LogicProcessDataStruct(xn2);
                                                           if (lpds.ID < 0)
                                                           {
                                                               lpds.ID = lpId;
                                                               lpId++;
                                                           }
                                                           else lpId = lpds.ID + 1;
                                                           var lpn = new LogicProcessNode(ref lpds);
                                                           lpNodes.Add(lpn);
                                                       }
                                                   });
                                                    tasks.Add(task);
                                                    task.RunSynchronously();
                                                }
                                            }
                                        }
                                    }
                                break;
                            }
                        }
                    }
                }
                else if (xn.Name == "XRDMB")
                {
                    foreach (XmlNode node in xn.ChildNodes)
                    {
                        if (node is XmlElement element)
                        {
                            // Multi-port layout: ports holds LocalWidgets and protocolWidget
                            // elements, and instructs holds LogicProcessWidget elements.
                            if (element.Name == "ports")
                            {
                                foreach (XmlNode prot_node in node.ChildNodes)
                                {
                                    if (prot_node.Name == "LocalWidgets")
                                    {
                                        // Local variables of this layout become nodes with their
                                        // sub-variables and are queued for AddLocalVarNodes.
                                        var task_tool = new Task(() =>
                                        {
                                            lock (varObj)
                                            {
                                                foreach (XmlNode n2 in prot_node.ChildNodes)
                                                {
                                                    if (n2.Name == "VariableWidget")
                                                    {
                                                        var vd = new VariableData(n2);
                                                        var varNode = new VariableNode(ref vd);
                                                        foreach (XmlNode xn_sub in n2.ChildNodes)
                                                        {
                                                            if (xn_sub is XmlElement el)
                                                            {
                                                                var svds = new SubVariableData(xn_sub);
                                                                var subVarNode = new SubVariableNode(ref svds);
                                                                varNode.Nodes.Add(subVarNode);
                                                            }
                                                        }

                                                        localVarNodes.Add(varNode);
                                                    }
                                                }
                                            }
                                        });
                                        tasks.Add(task_tool);
                                        // Start queues the task on the thread pool, and parsing
                                        // continues with the next element while it runs.
                                        task_tool.Start();
                                    }
                                    else if (prot_node.Name == "protocolWidget")
                                    {
                                        var task = new Task(() =>
                                        {
                                            lock (varObj)
                                            {
                                                // Each protocolWidget yields one port's data.
                                                // Because the tasks are pool-scheduled, ports may
                                                // reach pdsList in a different order from the file.
                                                var pds = new ProtocolDataStruct(prot_node);
                                                pdsList.Add(pds);
                                                if (!var_dict.ContainsKey(pds.PortID))
                                                    var_dict.Add(pds.PortID,
                                                        new Dictionary<ushort, List<VariableNode>>());
                                                var slaves = new List<ushort>();
                                                foreach (XmlNode n2 in prot_node.ChildNodes)
                                                {
                                                    if (n2.Name == "slaveWidget")
                                                    {
                                                        foreach (XmlAttribute attr in n2.Attributes)
                                                        {
                                                            if (attr.Name == "slaveID")
                                                            {
                                                                // A slaveID that does not parse as ushort becomes 0.
                                                                // salveId is shared across tasks but is read and
                                                                // written only under varObj.
                                                                if (ushort.TryParse(attr.Value, out var vv))
                                                                    salveId = vv;
                                                                else salveId = 0;
                                                                // Several slaveWidget elements with the same ID
                                                                // share one list, and their variables are appended
                                                                // in turn.
                                                                if (!slaves.Contains(salveId))
                                                                {
                                                                    slaves.Add(salveId);
                                                                    var_dict[pds.PortID]
                                                                        .Add(salveId, new List<VariableNode>());
                                                                }

                                                                foreach (XmlNode n3 in n2.ChildNodes)
                                                                {
                                                                    if (n3.Name == "VariableWidget")
                                                                    {                                                                        
                                                                        var vd = new VariableData(n3);
                                                                        var varNode = new VariableNode(ref vd);
                                                                        foreach (XmlNode n4 in n3.ChildNodes)
                                                                        {
                                                                            if (n4 is XmlElement element4)
                                                                            {
                                                                                var svds = new SubVariableData(n4);
                                                                                var subVarNode = new SubVariableNode(ref svds);
                                                                                varNode.Nodes.Add(subVarNode);
                                                                            }
                                                                        }

                                                                        var_dict[pds.PortID][salveId]
                                                                            .Add(varNode);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        );
                                        tasks.Add(task);
                                        task.Start();
                                    }
                                }
                            } 
                            else if(element.Name == "instructs")
                            {
                                // A single task reads all instructions in document order,
                                // numbering those without an ID from lpId.
                                var task = new Task(() =>
                                {
                                    lock (lpObj)
                                    {
                                        foreach (XmlNode n2 in node.ChildNodes)
                                        {
                                            if (n2.Name == "LogicProcessWidget")
                                            {
                                                var lpds = new LogicProcessDataStruct(n2);
                                                if (lpds.ID < 0)
                                                {
                                                    lpds.ID = lpId;
                                                    lpId++;
                                                }
                                                else lpId = lpds.ID + 1;
                                                var lpn = new LogicProcessNode(ref lpds);
                                                lpNodes.Add(lpn);
                                            }

                                        }
                                    }
                                });
                                tasks.Add(task);
                                task.Start();
                            }
                        
                        }
                                   
                    }
                }
                #endregion
                
                // All parse tasks finish before anything touches the tree or the host.
                Task.WaitAll(tasks.ToArray());
                sw.Stop();

                // Ports whose slaves hold no variables, including ports with no slaves, are
                // dropped from var_dict and pdsList. For example, a port 2 whose only slave 1 is
                // empty is removed and not shown.
                var ks = var_dict.Keys.ToList();
                for(int i=0; i<ks.Count; i++)
                {
                    int cnt = 0;
                    foreach(var t in var_dict[ks[i]])
                    {
                        if(t.Value.Count!=0)
                        {                          
                            cnt = 1; break;
                        }
                    }
                    if(cnt==0)
                    {
                        cnt = 0;
                        for(; cnt<pdsList.Count; cnt++)
                        {
                            if (pdsList[cnt].PortID == ks[i])
                                pdsList.RemoveAt(cnt);
                        }
                        var_dict.Remove(ks[i]);
                    }
                }

                // Port nodes are built from the remaining port data before variables are attached
                // to them.
                varTopNode.UpdatePortocolNodes(ref pdsList);


                // Local variables, port variables and instructions are all attached and registered
                // with the host before CheckLpVarBind runs.
                AddLocalVarNodes(ref localVarNodes);
                AddPortVarNodes(ref var_dict);
                AddLpNode(ref  lpNodes);
                nodeHost.CheckLpVarBind();
                // The flag is cleared before expanding and selecting, so the final selection
                // reaches OnNodeSelect normally.
                ModbusEditor.loadingNode = false;

                // Trees with fewer than 512 instructions, or 512 variables, are fully expanded;
                // larger ones show only the first level. For example, 600 variables leave the
                // ports collapsed.
                if (lpTopNode.Nodes.Count < 512) lpTopNode.ExpandAll();
                else lpTopNode.Expand();

                if (varTopNode.GetVarCount() < 512) varTopNode.ExpandAll();
                else
                {
                    varTopNode.Expand();
                }
                varTopNode.CheckAndAddFirstSlaveNode();

                // The first node under the variable root becomes the selection, so the grid shows
                // it after loading.
                SelectedNode = varTopNode.GetFirstSubNode();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file or bad XML, clears the loading flag so that
                // selection works again, and is reported by a false return.
                ModbusEditor.loadingNode = false;
                Console.WriteLine("XmlToTree error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Renames the selected variable in its parent and in the host, then refreshes the
        /// instruction texts the host reports. Returns false when the selection is not a variable
        /// at level 2 or deeper, or when the parent refuses the name.
        /// </summary>
        public bool Rename(ref VariableData data, string newName)
        {
            if (SelectedNode == null || SelectedNode.Level < 2) return false;
            if (SelectedNode is VariableNode node)
            {
                if(node.Parent is VarParentlNode node_parent)
                {
                    // The parent checks and records the new name first; the host rename follows
                    // only if the parent accepts.
                    if (!node_parent.ChangeName(data.VariableName, newName)) return false;
                }
                if (data.IsLocalVar)
                {
                    // Local variables use port 0 and slave 0. A non-empty result from the host
                    // makes lpTopNode update the affected instruction texts.
                    var vals = nodeHost.Rename_varData(ref data, newName, 0, 0);
                    if (vals.Count > 0) lpTopNode.CheckNodesText(vals);
                    return true;
                }
                else
                {
                    // Port variables pass their port ID and slave ID, read from their ancestors.
                    if (node.Parent.Parent is PortNode pn && node.Parent is SlaveNode sn2)
                    {
                        ushort port = pn.PortID;
                        ushort slv = sn2.SlaveID;
                        var vals = nodeHost.Rename_varData(ref data, newName, port, slv);
                        if (vals.Count > 0) lpTopNode.CheckNodesText(vals);
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns false for an unchanged or empty name. When the selection is not a sub-variable
        /// under a variable, nothing is renamed and the result is true.
        /// </summary>
        public bool Rename(ref SubVariableData data, string newName)
        {
            if (data.VariableName != newName && !string.IsNullOrEmpty(newName))
            {
                if (SelectedNode == null || SelectedNode.Level < 2) return false;
                if (SelectedNode is SubVariableNode node && node.Parent is VariableNode n)
                {
                    // Local sub-variables use port 0 and slave 0, and the parent variable's name
                    // locates them in the host.
                    if (n.Parent is LocalNode)
                    {
                        var vals = nodeHost.Rename_subVarData(ref data, n.VarName, newName, 0, 0);
                        if (vals.Count > 0) lpTopNode.CheckNodesText(vals);
                        return true;
                    }
                    else
                    {
                        if (n.Parent.Parent is PortNode pn && n.Parent is SlaveNode sn2)
                        {
                            ushort port = pn.PortID;
                            ushort slv = sn2.SlaveID;
                            var vals = nodeHost.Rename_subVarData(ref data, n.VarName, newName, port, slv);
                            if (vals.Count > 0) lpTopNode.CheckNodesText(vals);
                            return true;
                        }
                    }

                }
                else return true;
            }
            return false;
        }

        /// <summary>
        /// Sets Text and Name from the data's node text, writing each one only when it differs.
        /// </summary>
        public void UpdateNodeText(ref VariableData vd)
        {
            if (SelectedNode is VariableNode node)
            {
                var name = vd.GetNodeText();
                if (node.Text != name) node.Text = name;
                if (node.Name != name) node.Name = name;
            }
        }

        /// <summary>
        /// Same update for an instruction node, with its text built from the instruction data.
        /// </summary>
        public void UpdateNodeText(ref LogicProcessDataStruct lpds)
        {
            if (SelectedNode is LogicProcessNode node)
            {
                var name = lpds.GetNodeText();
                if (node.Text != name) node.Text = name;
                if (node.Name != name) node.Name = name;
            }
        }
        /// <summary>
        /// Same update for a sub-variable node.
        /// </summary>
        public void UpdateSubNodeText(ref SubVariableData svd)
        {
            if (SelectedNode is SubVariableNode node)
            {
                var name = svd.GetNodeText();
                if (node.Text != name) node.Text = name;
                if (node.Name != name) node.Name = name;
            }
        }
        /// <summary>
        /// Paints node text. The background is cleared over twice the node's width, enough to erase
        /// an earlier bold highlight that was wider than the regular text. Selected nodes get bold
        /// text on a light gray box sized to that text; other nodes are left to default drawing.
        /// </summary>
        private void OnDrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            var r = e.Node.Bounds;
            var fullLineRect = r;
            fullLineRect.Width = r.Width * 2;
            e.Graphics.FillRectangle(Brushes.White, fullLineRect);
            if ((e.State & TreeNodeStates.Selected) != 0)
            {
                var lineRect = r;
                // The box is the measured bold width cut to an int, plus one; for example, text
                // 40.6 pixels wide gives 40 + 1 = 41.
                lineRect.Width = (int)e.Graphics.MeasureString(e.Node.Text, mFont2).Width + 1;
                e.Graphics.FillRectangle(Brushes.LightGray, lineRect);
                e.Graphics.DrawString(e.Node.Text, mFont2, Brushes.Black, lineRect);
            }
            else
            {
                // A node whose state is exactly Focused, with no other flag, also gets the bold
                // highlight. DrawDefault then has the control draw its default text as well.
                if (e.State == TreeNodeStates.Focused)
                {
                    var lineRect = r;
                    lineRect.Width = (int)e.Graphics.MeasureString(e.Node.Text, mFont2).Width + 1;
                    e.Graphics.FillRectangle(Brushes.LightGray, lineRect);
                    e.Graphics.DrawString(e.Node.Text, mFont2, Brushes.Black, lineRect);
                }
                e.DrawDefault = true;
            }
        }

        #region Drag and Drop

        /// <summary>
        /// Only left-button drags start. The GetType equality lets only exactly VariableNode,
        /// SubVariableNode or LogicProcessNode be dragged, excluding derived types and every other
        /// node kind.
        /// </summary>
        private void OnItemDrag(object sender, ItemDragEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // A target left over from an earlier drag is cleared before a new drag starts.
                mTargetNode = null;
                if (e.Item is CustomTreeNode node)
                {
                    Type nodeType = node.GetType();
                    if(nodeType == typeof(VariableNode) ||
                        nodeType == typeof(SubVariableNode) ||
                        nodeType== typeof(LogicProcessNode))
                        DoDragDrop(node, DragDropEffects.Copy | DragDropEffects.Move);
                }               
            }
        }

        /// <summary>
        /// Applies the drop to mTargetNode, and the target's type chooses the handler. Releasing
        /// over empty space leaves no target, so nothing happens.
        /// </summary>
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            if (mTargetNode != null)
            {
                if (mTargetNode is VariableNode node)
                {
                    // On a variable target, the current selection decides the handler: a selected
                    // sub-variable means a sub-variable move, anything else means a variable move.
                    if (SelectedNode is SubVariableNode)  OnSubVarNodeDrag(ref mTargetNode, e);
                    else OnVarNodeDrag(ref node, e);
                }
                else
                {
                    if (mTargetNode is VarParentlNode vpn)
                    {
                        OnVarNodeDrag(ref vpn, e);
                    }
                    else if (mTargetNode is SubVariableNode svn)
                    {
                        OnSubVarNodeDrag(ref mTargetNode, e);
                    }
                    else if( mTargetNode is LogicProcessNode lpNode)
                    {
                        // The dragged instruction is read from the drag data and reordered to the
                        // target's index.
                        LogicProcessNode lp = (LogicProcessNode)e.Data.GetData(typeof(LogicProcessNode));
                        OnLpNodeDrage(ref lpNode, ref lp);
                    }
                }
                // The highlight set in OnDragOver is removed whichever handler ran.
                mTargetNode.BackColor = Color.Empty;
                mTargetNode = null;
            }
        }

        #region VarRootNode
        /// <summary>
        /// 变量顺序拖动
        /// </summary>
        /// <param name="targetTreeNode"></param>
        /// <param name="e"></param>
        public void OnVarNodeDrag(ref VarParentlNode targetTreeNode, DragEventArgs e)
        {
            // On an empty parent, the dragged variable moves into it at index 0. A parent with
            // children hands the drop to its last variable, so the dragged variable lands at that
            // variable's index.
            if (targetTreeNode.Nodes.Count == 0)
            {
                VariableNode vn = (VariableNode)e.Data.GetData(typeof(VariableNode));
                if (vn != null && vn.Tag is VariableWidget widget && vn.Parent is VarParentlNode vpn)
                {
                    // The IDs stay 0 unless the parent is a slave under a port, so the local side
                    // reaches SwitchVar as port 0, slave 0.
                    ushort port_1 = 0, slave_1 = 0, port_2 = 0, slave_2 = 0;
                    if(vpn is SlaveNode spn && spn.Parent is PortNode ppn)
                    {
                        port_1 = ppn.PortID;
                        slave_1 = spn.SlaveID;
                    }
                    if (targetTreeNode is SlaveNode tpn && tpn.Parent is PortNode tppn)
                    {
                        port_2 = tppn.PortID;
                        slave_2 = tpn.SlaveID;
                    }

                    // The node leaves its old parent only if that parent agrees. Then the type,
                    // widget, text, new parent and host entry are updated in that order.
                    if (vpn.TryRemoveVarNode(ref vn))
                    {
                        // Port 0 means the target is the local node. The variable type follows:
                        // MemoryVariable for local, HoldingRegister for a port.
                        widget.varBase.VariableType = port_2==0?VariableNodeType.MemoryVariable:VariableNodeType.HoldingRegister ;
                        widget.UpdateProperty();
                        vn.Text = vn.varBase.GetNodeText();

                        targetTreeNode.TryAddVarNode(ref vn, 0);

                        // The same name serves as both the old and the new key, because this path
                        // does not rename the variable.
                        nodeHost.SwitchVar(port_1, slave_1,vn.VarName, port_2, slave_2, vn.VarName);

                        SelectedNode = vn;
                    }
                    else
                    {
                        MessageBox.Show("移除变量时出错！");
                    }
                }
            }
            else
            {
                if (targetTreeNode.LastNode is VariableNode t_vn)
                {
                    OnVarNodeDrag(ref t_vn, e);
                }
            }
        }
        /// <summary>
        /// Drops a dragged variable onto another variable. Within one parent this is a plain
        /// reorder of the tree. Across parents the data moves too: name or address clashes are
        /// resolved, and the variable takes the target's variable type.
        /// </summary>
        public void OnVarNodeDrag(ref VariableNode targetVarNode, DragEventArgs e)
        {
            VariableNode n = (VariableNode)e.Data.GetData(typeof(VariableNode));
            if (n != null && n!=targetVarNode)
            {
                // The target index is read before removal. Dragging index 1 onto index 4: removal
                // shifts the target to 3, and inserting at 4 puts the variable after it. Dragging
                // 4 onto 1 puts it before the target.
                int targetIndex = targetVarNode.Index;
                if (n.Level == targetVarNode.Level && targetVarNode.Parent == n.Parent)
                {
                    n.Remove();
                    targetVarNode.Parent.Nodes.Insert(targetIndex, n);
                }
                else if(n.Tag is VariableWidget widget 
                    && n.Parent is VarParentlNode varParentNode
                    && targetVarNode.Parent is VarParentlNode varParentNodeTemp)
                {
                    ushort port_1 = 0, slave_1 = 0, port_2 = 0, slave_2 = 0;
                    if (varParentNode is SlaveNode spn && spn.Parent is PortNode ppn)
                    {
                        port_1 = ppn.PortID;
                        slave_1 = spn.SlaveID;
                    }
                    if (targetVarNode.Parent is SlaveNode tpn && tpn.Parent is PortNode tppn)
                    {
                        port_2 = tppn.PortID;
                        slave_2 = tpn.SlaveID;
                    }

                    if (varParentNode.TryRemoveVarNode(ref n))
                    {                        
                        string oldName = n.VarName;
                        // The name and address are checked against the new parent and replaced if
                        // they clash, before the node is added there.
                        CheckVarNameAndAddress(ref varParentNodeTemp, ref n, ref widget.varBase);
                        widget.varBase.VariableType = targetVarNode.varBase.VariableType;
                        widget.UpdateProperty();
                        n.Text = widget.varBase.GetNodeText();
                        // The node goes into the new parent at the target's index.
                        varParentNodeTemp.TryAddVarNode(ref n, targetIndex);
                        // The old key was read before CheckVarNameAndAddress could rename the data.
                        nodeHost.SwitchVar(port_1, slave_1, oldName, port_2, slave_2, widget.varBase.VariableName);
                    }
                    else
                    {
                        MessageBox.Show("从端口组中移除变量时出错！");
                        return;
                    }
                }
                // The text is refreshed and the node selected on each path except the failed
                // removal, which returns early.
                n.Text = n.varBase.GetNodeText();
                SelectedNode = n;
            }
        }

        /// <summary>
        /// Replaces vd's name or address with a fresh one from parentNode when the parent reports
        /// it invalid. The return value is true in both branches.
        /// </summary>
        public bool CheckVarNameAndAddress(ref VarParentlNode parentNode, ref VariableNode curVarNode, ref VariableData vd)
        {
            bool ni = parentNode.NameInvalid(vd.VariableName);
            bool ai = parentNode.AddressInvalid(vd.VariableAddress);
            if(ni|| ai)
            {
                if (ni) vd.VariableName = parentNode.GetNewName();
                if (ai) vd.VariableAddress = parentNode.GetNewAddress();
                return true;
            }
            return true;
        }
        #endregion

        #region  SubVariable
        /// <summary>
        /// 子变量拖动
        /// </summary>
        /// <param name="targetNode"></param>
        /// <param name="e"></param>
        public void OnSubVarNodeDrag(ref TreeNode targetNode, DragEventArgs e)
        {
            // Moves a dragged sub-variable onto a variable or onto another sub-variable. The
            // receiving variable is the target itself, or the target's parent.
            SubVariableNode svn = (SubVariableNode)e.Data.GetData(typeof(SubVariableNode));
            if(svn!=null && svn.Parent is VariableNode node)
            {
                VariableNode vn = null;
                if (targetNode is VariableNode node_)
                    vn = node_;
                else
                {
                    if (targetNode.Parent is VariableNode node2)
                        vn = node2;
                }
                if (vn != null)
                {
                    var svnVal = svn.subVarBase;
                    // A variable with no sub-variables receives the dragged one directly, after
                    // the node and its data are removed from the old variable by name.
                    if (vn.Nodes.Count == 0)
                    {
                        node.RemoveSubNode(svnVal.VariableName);
                        node.varBase.RemoveSubData(svnVal.VariableName);
                        vn.TryAddSubNode(ref svn);
                        vn.varBase.AddSubData(ref svnVal);
                    }
                    else
                    {
                        // With sub-variables present, only a drop on a different sub-variable
                        // moves anything; a drop on the variable itself just selects the dragged
                        // node.
                        if (targetNode is SubVariableNode node_svn && svn != node_svn)
                        {
                            var t_i = node_svn.Index;
                            // Within the same variable, the data order is swapped with the target
                            // and the node is inserted at the target's old index.
                            if (node == vn)
                            {                                
                                vn.varBase.SwitchSubVarPos(svn.VarName,node_svn.VarName);
                                svn.Remove();                                
                                node_svn.Parent.Nodes.Insert(t_i, svn);
                            }
                            else
                            {
                                // A sub-variable moved to another variable gets a fresh ID or name
                                // from that variable when its own clashes there, and its data
                                // moves with it to the same place. The node text is refreshed only
                                // when the name changes.
                                if (vn.AddressInvalid(svn.subVarBase.ID))
                                    svnVal.ID = vn.GetNewSubVarID();
                                node.RemoveSubNode(svnVal.VariableName);
                                node.varBase.RemoveSubData(svnVal.VariableName);
                                if (vn.SubNameInvalid(svn.VarName))
                                {
                                    svnVal.VariableName = vn.GetNewSubName();
                                    svn.Text = svn.subVarBase.GetNodeText();
                                }
                                svn.ID = svnVal.ID;
                                vn.TryAddSubNode(ref svn, t_i);
                                vn.varBase.AddSubData(ref svnVal);
                                vn.varBase.SwitchSubVarPos(svnVal.VariableName, node_svn.VarName);
                            }

                        }
                    }
                    // The dragged sub-variable is selected, even when nothing moved.
                    SelectedNode = svn;
                }                
            }
        }
        #endregion

        #region LpNode
        /// <summary>
        /// Reorders an instruction to the target's index among the same siblings; drops onto itself
        /// or under another parent are ignored.
        /// </summary>
        public void OnLpNodeDrage( ref LogicProcessNode destLpNode, ref LogicProcessNode lpn)
        {                      
            if (lpn != null && lpn != destLpNode && lpn.Level == destLpNode.Level
                && lpn.Parent == destLpNode.Parent)
            {
                int targetIndex = destLpNode.Index;
                lpn.Remove();               
                destLpNode.Parent.Nodes.Insert(targetIndex, lpn);
                SelectedNode = lpn;
            }
        }
        #endregion

        /// <summary>
        /// 进行拖动中...相当于 MouseMove
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Highlights the node under the cursor and allows a move only over a node. e.X and e.Y
            // are screen coordinates, so PointToClient converts them before GetNodeAt.
            TreeNode node = GetNodeAt(PointToClient(new Point(e.X, e.Y)));
            // The old target's gray is cleared only when the cursor has left it; over the same
            // node it is simply set again.
            if (node == null || !node.Equals(mTargetNode))
            {
                if (mTargetNode != null)
                {
                    mTargetNode.BackColor = Color.Empty;
                }
            }
            mTargetNode = null;
            if (node != null)
            {
                mTargetNode = node;
                mTargetNode.BackColor = Color.Gray;
                e.Effect = DragDropEffects.Move;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }
        #endregion


        #region CreateVarWidget
       
        /// <summary>
        /// The local node builds the variable node and its data. The data is registered with the
        /// host before the selection fires OnNodeSelect.
        /// </summary>
        public void CreateLocalVarWidget(ref LocalNode parentNode,int insert_index = -1)
        {
            VariableNode varNode = parentNode.CreateLocalVarWidget(out VariableData vd, insert_index);
            nodeHost.AddLocalVar(ref vd);
            SelectedNode = varNode;
        }

        /// <summary>
        /// The copy's data is registered with the host, and the copy selected, only when CopyNode
        /// succeeds.
        /// </summary>
        public void CopyLocalVarWidget(ref VariableNode varNode)
        {
            if(varNode.CopyNode(ref varNode,
                out VariableData vd, out VariableNode newVarNode))
            {
                nodeHost.AddLocalVar(ref vd);
                SelectedNode = newVarNode;
            }
        }

        /// <summary>
        /// 创建变量区
        /// </summary>
        /// <param name="slaveNode"></param>
        /// <param name="insert_index"></param>
        public void CreateVarWidget(ref SlaveNode slaveNode, int insert_index = -1)
        {
            // Only slaves under a port get variables here. The data is filed under that port ID
            // and slave ID before the new node is selected.
            if (slaveNode.Parent is PortNode portNode)
            {
                VariableNode varNode = slaveNode.CreateVarWidget(out VariableData vd, portNode.PortID,slaveNode.SlaveID, insert_index);
                nodeHost.AddVarToDic(portNode.PortID, slaveNode.SlaveID, ref vd);
                SelectedNode = varNode;
            }
        }

        /// <summary>
        /// Copies a variable under a slave or under the local node and registers the copy in the
        /// matching host dictionary; other parents do nothing.
        /// </summary>
        public void CopyVarWidget(ref VariableNode vn)
        {
            if(vn.Parent is SlaveNode sn)
            {
                if(vn.CopyNode(ref vn, out VariableData vd, out VariableNode varNode))
                {
                    nodeHost.AddVarToDic((sn.Parent as PortNode).PortID, sn.SlaveID, ref vd);
                    SelectedNode = varNode;
                }
            }else if(vn.Parent is LocalNode)
            {
                if(vn.CopyNode(ref vn, out VariableData vd, out VariableNode varNode))
                {
                    nodeHost.AddLocalVar(ref vd);
                    SelectedNode = varNode;
                }
            }
        }


        /// <summary>
        /// 创建变量区的子变量
        /// </summary>
        /// <param name="varNode"></param>
        /// <param name="insert_index"></param>
        public void CreateSubVarWidget(ref VariableNode varNode, int insert_index = -1)
        {
            // Assumes a port variable, whose parent is a slave and whose grandparent is a port;
            // local variables go through CreateLocalSubVarWidget.
            ushort port = (varNode.Parent.Parent as PortNode).PortID;
            ushort slave = (varNode.Parent as SlaveNode).SlaveID;
            SubVariableNode subVarNode = varNode.CreateSubVarWidget(out SubVariableData subVarData, insert_index);
            nodeHost.AddSubVarToDic(port, slave, varNode.VarName, ref subVarData);

            SelectedNode = subVarNode;
        }

        /// <summary>
        /// Checks that a variable's sub-variable bits fit before the next variable, by address, in
        /// the same slave. Returns true when the variable is not in the host, is last, or has no
        /// higher next address. Returns false, with a message box, when the gap is not larger than
        /// the bit length.
        /// </summary>
        public bool SubNodeBitEnable(VariableNode varNode, ushort portId, ushort slaveId)
        {
            nodeHost.VarStuctsSort();
            if (nodeHost.var_data_dic.ContainsKey(portId) && nodeHost.var_data_dic[portId].ContainsKey(slaveId))
            {
                if (nodeHost.var_data_dic[portId][slaveId].ContainsKey(varNode.VarName))
                {
                    var curVarData = nodeHost.var_data_dic[portId][slaveId][varNode.VarName];
                    Dictionary<string, VariableData> Dic = nodeHost.var_data_dic[portId][slaveId];
                    int curVarAddress = curVarData.VariableAddress;
                     // The slave's variables are reordered by address so that the following entry
                     // is the next address; for example, addresses 10, 12 and 20 give 12 as the
                     // next for 10.
                     Dic = Dic.OrderBy(k => k.Value.VariableAddress).ToDictionary(k => k.Key, k => k.Value);
                    List<string> varNames = Dic.Keys.ToList();
                    int nextVarAddress = curVarAddress;
                    int index = varNames.FindIndex(k => k == varNode.VarName);
                    if (index + 1 < varNames.Count)
                    {
                        nextVarAddress = Dic[varNames[index + 1]].VariableAddress;
                    }
                    if (curVarAddress < nextVarAddress)
                    {
                        var nextVd = Dic[varNames[index + 1]];
                        // A VarTypeIndex above 1 counts as 32-bit for the length calculation.
                        bool is32 = curVarData.VarTypeIndex > 1;
                        int len1 = curVarData.GetSubVarBitLength(is32);
                        // The address gap is scaled by 2 for Short format and by 4 otherwise. For
                        // example, current 10 and next 12 in Short give 4, so a bit length of 3
                        // passes and 4 fails.
                        int len2 = nextVd.VariableAddress - curVarData.VariableAddress;
                        if (curVarData.Format == FormatType.Short) len2 *= 2;
                        else len2 *= 4;
                        //长度不同，bit不可编辑
                        if (len2 > len1) return true;
                        else
                        {
                            MessageBox.Show("前后变量冲突！前后变量或子变量的地址存在覆盖现象！");
                            return false;
                        }
                    }                        
                }
            }
            return true;
        }
        /// <summary>
        /// 检查子变量属性
        /// </summary>
        /// <param name="subVarName"></param>
        /// <param name="bitCount"></param>
        /// <returns></returns>
        public bool SubNodeBitEnable( string subVarName,  ushort bitCount)
        {
            // Only a selected sub-variable with this name is checked, and only when its variable
            // has a VarTypeIndex below 4 and sits in a slave under a port; anything else returns
            // false.
            if(SelectedNode is SubVariableNode svn && svn.VarName == subVarName
                && svn.Parent is VariableNode parentNode && parentNode.varBase.VarTypeIndex<4
                && parentNode.Parent.Parent is PortNode portNode)
            {
                return SubNodeBitEnable(parentNode, portNode.PortID, (parentNode.Parent as SlaveNode).SlaveID);
            }
            return false;
        }

        /// <summary>
        /// Passes -1 as the insert index and registers the sub-variable through AddSubVarToDic with
        /// port 0 and slave 0.
        /// </summary>
        public void CreateLocalSubVarWidget(ref VariableNode varNode, int insert_index = -1)
        {
            SubVariableNode subVarNode = varNode.CreateSubVarWidget(out SubVariableData subVarData, -1);
            nodeHost.AddSubVarToDic(0, 0, varNode.VarName, ref subVarData);
            SelectedNode = subVarNode;
        }

        public void CopyLocalSubVarWidget(ref SubVariableNode svn)
        {
            // The copy is registered under the parent variable's name in the local data, and then
            // selected.
            if (svn.Parent is VariableNode varNode && svn.CopyNode(ref svn, out SubVariableData svd, out SubVariableNode newSvn))
            {
                nodeHost.AddLocalSubVar(varNode.VarName, ref svd);
                SelectedNode = newSvn;
            }
        }

        public void CopySubVarWidget(ref SubVariableNode svn)
        {
            // The copy is registered with local or port data depending on where its variable sits,
            // and then selected.
            if(svn.CopyNode(ref svn, out SubVariableData svd, out SubVariableNode newSvn))
            {
                if(svn.Parent is VariableNode node)
                {
                    if (node.Parent is LocalNode)  nodeHost.AddLocalSubVar(node.VarName, ref svd);
                    else nodeHost.AddSubVarToDic((node.Parent.Parent as PortNode).PortID, (node.Parent as SlaveNode).SlaveID, node.VarName, ref svd);
                }
                SelectedNode = newSvn;
            }
        }
        #endregion

        #region CreateLPWidget

        public void CreateLPWidget(ref LogicProcessRootNode parentNode,int insert_index = -1)
        {
            // The new instruction's data is added to the host (true flag) before the node is
            // selected.
            LogicProcessNode node = parentNode.CreateLPWidget(out LogicProcessDataStruct lpds, insert_index);
            nodeHost.UpdatLPDic(ref lpds, true);
            SelectedNode = node;
        }

        public void CopyLPWidget(ref LogicProcessNode lpn)
        {
            if(lpn.Parent is LogicProcessRootNode parentNode)
            {
                // The copy's data is added to the host only when the copy succeeds.
                if(lpn.CopyLPWidget(ref lpn, out LogicProcessDataStruct lpds, out LogicProcessNode node))
                {
                    nodeHost.UpdatLPDic(ref lpds, true);
                    SelectedNode = node;
                }
            }
        }
        #endregion

        #region CopySlaveNode
        /// <summary>
        /// 复制Slave节点
        /// </summary>
        /// <param name="sn"></param>
        public void CopySlaveNode(ref SlaveNode sn)
        {
            // The new slave node comes from the variable root, and its ID is the key under which
            // the clones are filed.
            SlaveNode newSlaveNode = varTopNode.CreateSlaveNode(ref sn);
            int childCnt = sn.Nodes.Count;
            if (childCnt > 0)
            {
                // The new slave stays collapsed while its children are added and is expanded
                // afterwards.
                newSlaveNode.Collapse();
                // The dictionary data is cloned under the new slave ID first. The tree children
                // are then built over the clones and registered with the new slave, so the two
                // slaves share no data and what the grid edits is what Save writes.
                ushort portId = (sn.Parent as PortNode).PortID;
                nodeHost.GetVarsClone(portId, sn.SlaveID, newSlaveNode.SlaveID);
                for (int i = 0; i < childCnt; i++)
                {
                    // Only VariableNode children are copied. Each sub-variable is rebuilt only
                    // when the cloned data contains it by name.
                    if (sn.Nodes[i] is VariableNode vn)
                    {
                        var varData = nodeHost.var_data_dic[portId][newSlaveNode.SlaveID][vn.VarName];
                        VariableNode varNode = new VariableNode(ref varData);
                        for (int j = 0; j < vn.Nodes.Count; j++)
                        {
                            if (vn.Nodes[j] is SubVariableNode svn && varData.ContainsSubData(svn.VarName, out SubVariableData subvarData))
                            {
                                var subVarNode = new SubVariableNode(ref subvarData);
                                varNode.TryAddSubNodeData(ref subVarNode);
                            }
                        }

                        newSlaveNode.AddNode(ref varNode);
                    }
                }

                newSlaveNode.Expand();
            }
            SelectedNode = newSlaveNode;
        }
        #endregion
        #region Other Creators

        public bool TryChangeSlaveId(ushort oldSlave, ushort newSlave)
        {
            // Changes the selected slave's ID when its port accepts the change, rekeys the host
            // data, refreshes the text and keeps the slave selected; otherwise returns false.
            if (SelectedNode is SlaveNode slaveNode &&
                slaveNode.Parent is PortNode portNode)
            {
                if (portNode.TryChangeSlaveID(oldSlave, newSlave))
                {
                    nodeHost.ChangeSlaveID(portNode.PortID, oldSlave, newSlave);
                    slaveNode.UpdateNodeText();
                    SelectedNode = slaveNode;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A 32-bit key-code variable at addressIn in the selected slave, with one 1-bit
        /// sub-variable per key. Returns null when slaveAddr is not the selected slave or the
        /// address is taken there.
        /// </summary>
        public CustomTreeNode CreateKeyCodeNode(ushort slaveAddr, int addressIn = 140)
        {
            // The slave must be the selection or its ancestor, must match slaveAddr, must sit
            // under a port, and must have addressIn free.
            if (SelectedSlaveNode() is SlaveNode sn && sn.SlaveID == slaveAddr && sn.Parent is PortNode pn && !sn.AddressInvalid((ushort)addressIn))
            {
                // The variable gets a fresh name from the slave, Format Long and ByteCount 32. It
                // is added to the tree and the host before its sub-variables, which are filed
                // under its name.
                VariableData vd = new VariableData(sn.GetNewName(), (ushort)addressIn, slaveAddr) { Format = FormatType.Long, ByteCount = 32 };
                VariableNode vn = new VariableNode(ref vd);
                sn.AddNode(ref vn);
                nodeHost.AddVarToDic(pn.PortID, slaveAddr, ref vd);
                CustomTreeNode root = vn;
                CreateKeyCodeSubNodes(ref root);
                SelectedNode = vn;
                return vn;
            }
            return null;
        }

        /// <summary>
        /// The 32 key sub-variables, named by the variable's name service.
        /// </summary>
        private void CreateKeyCodeSubNodes(ref CustomTreeNode root)
        {
            // Requires a variable under a slave under a port. Each sub-variable takes its ID from
            // GetNewSubVarID when it is made, is added to the variable, and is registered under
            // port, slave and variable name.
            if (root is VariableNode vn && vn.Parent is SlaveNode sn && sn.Parent is PortNode pn)
            {
                string parentName = vn.VarName;
                foreach (string subName in vn.subNameService.CreateKeyCodeSubNodeNames(ref parentName))
                {
                    SubVariableData svd = new SubVariableData(subName, vn.GetNewSubVarID());
                    SubVariableNode svn = new SubVariableNode(ref svd);
                    vn.TryAddSubNode(ref svn);
                    nodeHost.AddSubVarToDic(pn.PortID, sn.SlaveID, vn.VarName, ref svd);
                }
                vn.Expand();
            }
        }
        #endregion

        #region LP Delegate
        /// <summary>
        /// Tells whether new_id is free for the selected variable. Local variables always pass;
        /// port variables pass when the host has no such ID for their port, slave and variable
        /// type. No selection, or one above level 2, fails.
        /// </summary>
        public bool IdIsValid(ref VariableData data, int new_id)
        {
            if (SelectedNode == null || SelectedNode.Level < 2) return false;
            if (SelectedNode is VariableNode parent)
             {
                if(data.IsLocalVar)
                {
                    return true;
                }else
                {
                    ushort port = (parent.Parent.Parent as PortNode).PortID;
                    ushort slave = (parent.Parent as SlaveNode).SlaveID;
                    return !nodeHost.ContainsID(port, slave, data.VariableType, new_id);
                }
                
            }
            return false;
        }


        public void SwitchLPWidgetUsageType(ref LogicProcessNode lpn, FunctionType newType)
        {
            // Builds a new widget for newType from a copy of the old data and updates the host. It
            // then swaps the Tag, disposes the old widget only after the swap, and shows the new
            // widget in the grid; an unmatched type leaves Tag null.
            if (lpn.Parent is LogicProcessRootNode node)
            {
                LogicProcess_Usage lpu = lpn.Tag as LogicProcess_Usage;
                // Copying leaves the old widget's lpBase untouched while the new widget is built
                // from the changed copy.
                LogicProcessDataStruct lpds = new LogicProcessDataStruct();
                lpds.CopyFrom(lpu.lpBase);
                lpds.UsageType = newType;
                LogicProcess_Usage new_lpu = CreateLogicProcessWidget(ref lpds);

                nodeHost.UpdatLPDic(ref lpds);

                lpn.Tag = new_lpu;
                lpu.Dispose();
                ModbusEditor.propertyGrid.SelectedObject = new_lpu;
            }
        }
        /// <summary>
        /// Builds the widget class that fcType selects from lp_old's data, with UsageType set to
        /// fcType. On success it updates the widget's properties, disposes lp_old, shows the new
        /// widget and returns it; a type with no case returns null.
        /// </summary>
        public LogicProcess_Usage UpdateUsageProperties(ref FunctionType fcType, ref LogicProcess_Usage lp_old)
        {
            LogicProcessDataStruct lpds = lp_old.lpBase;
            lpds.UsageType = fcType;
            object lp = null;
            // creatingNode is set while a widget constructor runs.
            ModbusEditor.creatingNode = true;
            switch (fcType)
            {
                case FunctionType.BindControl:
                    var lpb = new LogicProcess_BindControl(ref lpds);
                    lp = lpb;
                    break;
                // Some function types share one widget class: ShowControl with PlayGIF, and
                // PressButton with ReleaseButton.
                case FunctionType.ShowControl:
                case FunctionType.PlayGIF:
                    var lpShape = new LogicProcess_ShowControl_GIF(ref lpds);
                    lp = lpShape;
                    break;
                case FunctionType.PressButton:
                case FunctionType.ReleaseButton:
                    var btPress = new LogicProcess_Button(ref lpds);
                    lp = btPress;
                    break;
                case FunctionType.ConditionExecute:
                    var cdt = new LogicProcess_ConditionExecute(ref lpds);
                    lp = cdt;
                    break;
                case FunctionType.SwitchScreen:
                    var swScreen = new LogicProcess_SwitchScreen(ref lpds);
                    lp = swScreen;
                    break;
                case FunctionType.SetVariable:
                    var setVar = new LogicProcess_SetVariable(ref lpds);
                    lp = setVar;
                    break;
                case FunctionType.AssembleInstruction:
                    var assIns = new LogicProcess_Instruct(ref lpds);
                    lp = assIns;
                    break;
                case FunctionType.RecordEvent:
                    var evtrcd = new LogicProcess_EventRecord(ref lpds);
                    lp = evtrcd;
                    break;
                case FunctionType.BindCurve:
                    var bd_curve = new LogicProcess_BindCurve(ref lpds);
                    lp = bd_curve;
                    break;
                case FunctionType.SetColor:
                    var spBtn = new LogicProcess_SetColor(ref lpds);
                    lp = spBtn;
                    break;
                case FunctionType.FlickerText:
                    var fkrTxt = new LogicProcess_Flicker(ref lpds);
                    lp = fkrTxt;
                    break;
                case FunctionType.EnableBuzzer:
                    var eb = new LogicProcess_Buzzer(ref lpds);
                    lp = eb;
                    break;
                case FunctionType.ConnectKeyboard:
                    var ck = new LogicProcess_Keyboard(ref lpds);
                    lp = ck;
                    break;
                case FunctionType.SetTime:
                    var wt = new LogicProcess_WriteTime(ref lpds);
                    lp = wt;
                    break;
                case FunctionType.DataRecord:
                    var dtrd = new LogicProcess_DataRecord(ref lpds);
                    lp = dtrd;
                    break;
            }         
            if (lp is LogicProcess_Usage ff)
            {
                ff.UpdateProperty();
                lp_old.Dispose();
                ModbusEditor.creatingNode = false;
                ModbusEditor.propertyGrid.SelectedObject = lp;
                return ff;
            }else  return null;
        }

        /// <summary>
        /// Static factory keyed on lpds.UsageType, with the same mapping as UpdateUsageProperties,
        /// but it neither disposes nor touches the grid. creatingNode is true around the
        /// constructor call and false again before return; an unmatched type gives null.
        /// </summary>
        public static LogicProcess_Usage CreateLogicProcessWidget(ref LogicProcessDataStruct lpds)
        {
            ModbusEditor.creatingNode = true;
            object lpObject = null;
            switch (lpds.UsageType)
            {                
                case FunctionType.BindControl:
                    var lpb = new LogicProcess_BindControl(ref lpds);
                    lpObject =  lpb;
                    break;
                case FunctionType.ShowControl:
                case FunctionType.PlayGIF:
                    var lpShape = new LogicProcess_ShowControl_GIF( ref lpds);
                    lpObject = lpShape;
                    break;
                case FunctionType.PressButton:
                case FunctionType.ReleaseButton:
                    var btPress = new LogicProcess_Button(ref lpds);
                    lpObject = btPress;
                    break;
                case FunctionType.ConditionExecute:
                    var cdt = new LogicProcess_ConditionExecute(ref lpds);
                    lpObject = cdt;
                    break;
                case FunctionType.SwitchScreen:
                    var swScreen = new LogicProcess_SwitchScreen(ref lpds);
                    lpObject = swScreen;
                    break;
                case FunctionType.SetVariable:
                    var setVar = new LogicProcess_SetVariable(ref lpds);
                    lpObject = setVar;
                    break;
                case FunctionType.AssembleInstruction:
                    var assIns = new LogicProcess_Instruct(ref lpds);
                    lpObject = assIns;
                    break;
                case FunctionType.RecordEvent:
                    var evtrcd = new LogicProcess_EventRecord(ref lpds);
                    lpObject = evtrcd;
                    break;
                case FunctionType.BindCurve:
                    var bd_curve = new LogicProcess_BindCurve(ref lpds);
                    lpObject = bd_curve;
                    break;
                case FunctionType.SetColor:
                    var spBtn = new LogicProcess_SetColor(ref lpds);
                    lpObject = spBtn;
                    break;
                case FunctionType.FlickerText:
                    var fkrTxt = new LogicProcess_Flicker( ref lpds);
                    lpObject = fkrTxt;
                    break;
                case FunctionType.EnableBuzzer:
                    var eb = new LogicProcess_Buzzer(ref lpds);
                    lpObject = eb;
                    break;
                case FunctionType.ConnectKeyboard:
                    var ck = new LogicProcess_Keyboard(ref lpds);
                    lpObject = ck;
                    break;
                case FunctionType.SetTime:
                    var wt = new LogicProcess_WriteTime(ref lpds);
                    lpObject = wt;
                    break;
                case FunctionType.DataRecord:
                    var dtrd = new LogicProcess_DataRecord(ref lpds);
                    lpObject = dtrd;
                    break;
            }           
            ModbusEditor.creatingNode = false;
            if (lpObject != null)
            {
                return lpObject as LogicProcess_Usage;
            }
            return null;
        }

        public void OnSetNodeTextDelegate(VariableNode sn, string text)
        {
            // From another thread, the call is passed to the UI thread with Invoke and runs again
            // there to set the text.
            if (InvokeRequired)
            {
                Invoke(new SetNodeTextDelegate(OnSetNodeTextDelegate), sn, text);
            }
            else
            {
                sn.Text = text;
            }                
        }

        public void OnAddVarsDelegate(SlaveNode sn, VariableNode vn)
        {
            // Appends a variable node to a slave on the UI thread, marshalling through Invoke when
            // needed.
            if (InvokeRequired)
            {
                Invoke(new AddVarNodeDelegate(OnAddVarsDelegate), sn, vn);
            }
            else
            {
                sn.Nodes.Add(vn); 
            }
        }
        #endregion

        public delegate void SetNodeTextDelegate(VariableNode sn, string text);

        private delegate void UpdateNodeTextDelegate(TreeNode node, string nodeText);

        public void UpdateNodeText(TreeNode node, string nodeText)
        {
            // Same UI-thread pattern, for any node's text.
            if (InvokeRequired)
            {
                Invoke(new UpdateNodeTextDelegate( UpdateNodeText), node, nodeText);
            }
            else
            {
                node.Text = nodeText; 
            }
        }

        protected delegate void AddVarNodeDelegate(SlaveNode sn, VariableNode vn);
        protected delegate void AddSubVarsNodeDelegate(SubVariableNode vn);

        #region UdpateAndLoad
        private delegate void AddVarNodesDelegate(ref Dictionary<ushort, Dictionary<ushort, List<VariableNode>>> dict);

        /// <summary>
        /// Attaches the loaded local variables in list order and registers each one, with its
        /// sub-variables, in the host. It runs on the UI thread and invokes itself there when
        /// called from elsewhere.
        /// </summary>
        private void AddLocalVarNodes(ref List<VariableNode> list)
        {
            if (InvokeRequired)
            {
                Invoke(new AddLocalNodesDelegate(AddLocalVarNodes), list);
            }
            else
            {
                Dictionary<string,HashSet<string>> local_dict = new Dictionary<string, HashSet<string>>();
                for (int i = 0; i < list.Count; i++)
                {
                    var vn = list[i];
                    if (!local_dict.ContainsKey(vn.VarName)) local_dict.Add(vn.VarName, new HashSet<string>());
                    var vd = vn.varBase;
                    nodeHost.AddLocalVar(ref vd);
                    for(int j=0; j<vn.Nodes.Count; j++)
                    {
                        if (vn.Nodes[j] is SubVariableNode svn)
                        {
                            var svd = svn.subVarBase;
                            local_dict[vn.VarName].Add(svn.VarName);
                            nodeHost.AddLocalSubVar(vn.VarName, ref svd);
                        }
                    }
                    // Passing index i keeps the list order under the local node.
                    varTopNode.localNode.TryAddVarNode(ref vn, i);
                }

            }
        }

        /// <summary>
        /// Attaches the loaded port variables to their slaves, then registers all of their data
        /// with the host in one TryAddVars call. Within a slave the first variable of a name wins,
        /// and later ones with that name are neither shown nor registered.
        /// </summary>
        private void AddPortVarNodes(ref Dictionary<ushort, Dictionary<ushort, List<VariableNode>>> var_dict)
        {
            if (InvokeRequired)
            {
                Invoke(new AddVarNodesDelegate(AddPortVarNodes), var_dict);
            }
            else
            {
                // dict collects the VariableData to register; var_sub_dict records the variable
                // and sub-variable names already taken per port and slave.
                Dictionary<ushort, Dictionary<ushort, Dictionary<string, VariableData>>> dict =
                    new Dictionary<ushort, Dictionary<ushort, Dictionary<string, VariableData>>>();

                Dictionary<ushort, Dictionary<ushort, Dictionary<string,HashSet<string>>>> var_sub_dict=
                    new Dictionary<ushort, Dictionary<ushort, Dictionary<string, HashSet<string>>>>();
                foreach (var v in var_dict)
                {
                    PortNode portNode = varTopNode.GetPortNode(v.Key);
                    if(!var_sub_dict.ContainsKey(portNode.PortID))
                    {
                        dict.Add(portNode.PortID, new Dictionary<ushort, Dictionary<string, VariableData>>());
                        var_sub_dict.Add(portNode.PortID, new Dictionary<ushort, Dictionary<string, HashSet<string>>>());
                        foreach (var sv in v.Value)
                        {
                            // The slave node is found or made by ID, filled with its variables,
                            // and then handed back to the port.
                            SlaveNode slaveNode = portNode.TryAddSlaveNode(sv.Key);

                            if (!var_sub_dict[portNode.PortID].ContainsKey(slaveNode.SlaveID))
                            {
                                dict[portNode.PortID].Add(slaveNode.SlaveID, new Dictionary<string, VariableData>());
                                var_sub_dict[portNode.PortID].Add(slaveNode.SlaveID, new Dictionary<string, HashSet<string>>());
                                for (int i = 0; i < sv.Value.Count; i++)
                                {
                                    var vd = sv.Value[i];
                                    // For example, with two variables named Temp in slave 1, the
                                    // first is added and the second skipped.
                                    if (!var_sub_dict[portNode.PortID][slaveNode.SlaveID].ContainsKey(vd.VarName))
                                    {
                                        dict[portNode.PortID][slaveNode.SlaveID].Add(vd.VarName, vd.varBase);
                                        var_sub_dict[portNode.PortID][slaveNode.SlaveID].Add(vd.VarName, new HashSet<string>());
                                        for (int j = 0; j < vd.Nodes.Count; j++)
                                        {
                                            if (vd.Nodes[j] is SubVariableNode svn)
                                            {
                                                var svd = svn.subVarBase;
                                                // Each sub-variable's data is added to its
                                                // variable's data, and the node is registered with
                                                // its variable, while it stays in the variable's
                                                // Nodes.
                                                dict[portNode.PortID][slaveNode.SlaveID][vd.VarName].AddSubData(ref svd);
                                                vd.TryAddSubNodeData(ref svn);
                                                var_sub_dict[portNode.PortID][slaveNode.SlaveID][vd.VarName].Add(svn.VarName);
                                            }
                                        }
                                        slaveNode.AddNode(ref vd);
                                    }
                                }
                            }
                            portNode.TryAddSlaveNode(ref slaveNode);

                        }
                    }                    
                }
                // The host is called only when at least one port was processed.
                if (var_sub_dict.Count > 0)
                {
                    nodeHost.TryAddVars(ref dict);
                }
            }
        }
        
        private delegate void AddLpNodeDelegate(ref List<LogicProcessNode> list);

        /// <summary>
        /// Attaches the loaded instruction nodes in list order and passes their data to the host in
        /// one AddLps call, on the UI thread.
        /// </summary>
        private void AddLpNode(ref List<LogicProcessNode> lps)
        {
            if (InvokeRequired)
            {
                Invoke(new AddLpNodeDelegate(AddLpNode),  lps);
            }
            else
            {
                List<LogicProcessDataStruct> list = new List<LogicProcessDataStruct>();
                LogicProcessNode lpn;
                for (int i = 0; i < lps.Count; i++)
                {
                    lpn = lps[i];
                    list.Add(lpn.lpData);
                    lpTopNode.AaddNode(ref lpn);
                }
                nodeHost.AddLps(ref list);
            }
        }
        private delegate void AddLocalNodesDelegate(ref List<VariableNode> list);
        #endregion
    }

}
