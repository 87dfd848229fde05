/*
 * Lets the user pick a Modbus variable in a modal form, first a port or slave in one tree and then
 * a variable in another. The constructor seeds a working VarInfo from the caller's argument, fills
 * the port/slave tree from ModbusEditor and selects the node matching that VarInfo. Each selection
 * in either tree writes into tempVarInfo, and the port/slave handler also publishes the choice to
 * VarSelector's static fields. The OK, Cancel and clear-and-exit buttons copy tempVarInfo into
 * selectedVarInfo, which the caller reads once the form closes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Extension;

namespace ScriptEditor
{
    public class VarSelectDialog : Form
    {
        /// <summary>
        /// The form creates both brushes and owns them: the two draw handlers share them, and
        /// Dispose releases them.
        /// </summary>
        private readonly Brush selectedTextBrush = new SolidBrush(Color.White);

        private readonly Brush selectedBackBrush = new SolidBrush(Color.DeepSkyBlue);

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The working selection, changed by every tree selection and cleared by the clear buttons.
        /// Until a closing button runs, it is a separate object from selectedVarInfo.
        /// </summary>
        protected VarInfo tempVarInfo;

        /// <summary>
        /// The result the caller reads after the dialog closes. OK, Cancel and clear-and-exit
        /// assign tempVarInfo to it, so from then on both fields refer to one object.
        /// </summary>
        public VarInfo selectedVarInfo;

        private System.Windows.Forms.Label cat_label;
        private System.Windows.Forms.Label slect_label;
        private System.Windows.Forms.Button btn_OK;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.Label slect_tip;
        private System.Windows.Forms.Button btn_ClearSelected;
        private System.Windows.Forms.TreeView portSlaveTreeView;
        private System.Windows.Forms.Button btn_ClearAndExit;
        private System.Windows.Forms.TreeView varNameTreeView;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label select_var;

        /// <summary>
        /// valInfo may be a VarInfo, any other object, or null. Both the owner-draw setup and the
        /// draw handler hookups must come after InitializeComponent, because they act on the tree
        /// views it creates.
        /// </summary>
        public VarSelectDialog(object valInfo)
        {
            this.InitializeComponent();

            varNameTreeView.HideSelection = false;
            varNameTreeView.DrawMode = TreeViewDrawMode.OwnerDrawText;
            varNameTreeView.DrawNode += OnVarNameTreeViewDrawing;

            portSlaveTreeView.HideSelection = false;
            portSlaveTreeView.DrawMode = TreeViewDrawMode.OwnerDrawText;
            portSlaveTreeView.DrawNode += OnPortSlaveTreeViewDrawing;

            // A non-empty VarInfo is not edited in place. A new VarInfo is built from it, so the
            // tree handlers change only that new instance.
            VarInfo _valInfo = valInfo as VarInfo;
            if(_valInfo != null && (!_valInfo.IsEmpty))
            {
                tempVarInfo = new VarInfo(_valInfo);
                select_var.Text = tempVarInfo.ToString();
                selectedVarInfo = new VarInfo("", 1, 1);
            }
            else
            {
                // A null argument gives an empty string. Any other object that is not a non-empty
                // VarInfo is turned into a name through ToString.
                string str = valInfo == null ? "" : valInfo.ToString();
                tempVarInfo = new VarInfo(str, 1, 1);
                selectedVarInfo = new VarInfo(str, 1, 1);
                select_var.Text = tempVarInfo.ToString();
            }

            UpdatePortSlaveList(tempVarInfo);
        }

        /// <summary>
        /// Hands the port/slave tree view to ModbusEditor's root node to fill, then loads the
        /// variables of vi's port and slave.
        /// </summary>
        public void UpdatePortSlaveList(VarInfo vi)
        {
            VarRootNode portSlaveRootNode = ModbusEditor.GetVarTopNode();
            portSlaveRootNode.UpdatePortLableTree(ref portSlaveTreeView);

            Dictionary<string, VariableData> vars = ModbusEditor.GetGroupVars(vi.Port, vi.Slave);
            if (vars != null)
            {
                List<VarTreeNode> nl = new List<VarTreeNode>();
                foreach (KeyValuePair<string, VariableData> pair in vars)
                {
                    nl.Add(new VarTreeNode(pair.Value));
                }

                if (nl.Count > 0)
                {
                    varNameTreeView.Nodes.AddRange(nl.ToArray());
                }
            }

            // The port/slave tree is expanded so that its slave nodes are reachable. The node
            // matching vi is then selected, and the variable list is rebuilt through
            // UpdateVarListBox, which first clears the nodes added above.
            portSlaveTreeView.ExpandAll();
            UpdatePortSlaveTreeViewSelectState(vi.Port, vi.Slave);
            UpdateVarListBox(vi.Port, vi.Slave);
        }

        /// <summary>
        /// A port node sets Slave to 0. A slave node takes its port from its parent PortTreeNode.
        /// Any other node leaves tempVarInfo unchanged, but the static fields are still written and
        /// the list is still reloaded.
        /// </summary>
        private void OnPortSlaveNodeSelect(object sender, TreeViewEventArgs e)
        {
            PortTreeNode portNode = portSlaveTreeView.SelectedNode as PortTreeNode;
            if (portNode != null)
            {
                tempVarInfo.Port = portNode.PortID;
                tempVarInfo.Slave = 0;
            }
            else
            {
                SlaveTreeNode slaveNode = portSlaveTreeView.SelectedNode as SlaveTreeNode;
                if (slaveNode != null)
                {
                    tempVarInfo.Port = (slaveNode.Parent as PortTreeNode).PortID;
                    tempVarInfo.Slave = slaveNode.SlaveID;
                }
            }

            VarSelector.selectedPort = tempVarInfo.Port;
            VarSelector.selectedSlave = tempVarInfo.Slave;
            UpdateVarListBox(tempVarInfo.Port, tempVarInfo.Slave);
        }

        /// <summary>
        /// For a sub-variable node, the parent variable's name goes into VarName and the node's own
        /// name into SubVarName. A top-level node clears SubVarName.
        /// </summary>
        private void VarList_AfterSelect(object sender, TreeViewEventArgs e)
        {
            VarTreeNode node = e.Node as VarTreeNode;
            if(node != null)
            {
                tempVarInfo.IsSubVar = node.isSubVar;
                if(node.isSubVar)
                {
                    tempVarInfo.VarName = node.parentVarName;
                    tempVarInfo.SubVarName = node.varName;
                }
                else
                {
                    tempVarInfo.VarName = node.varName;
                    tempVarInfo.SubVarName = "";
                }
                select_var.Text = tempVarInfo.ToString();
            }
        }

        /// <summary>
        /// Cancel still hands the working selection back through selectedVarInfo, the same as OK.
        /// The two differ only in DialogResult.
        /// </summary>
        private void Btn_Cancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            selectedVarInfo = tempVarInfo;
            this.Close();
        }

        private void Btn_OK_Click(object sender, System.EventArgs e)
        {
            selectedVarInfo = tempVarInfo;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Clears the working and the result VarInfo while the dialog stays open, and leaves the
        /// tree selections as they are.
        /// </summary>
        private void OnCleatCurrentVarText(object sender, System.EventArgs e)
        {
            tempVarInfo.Reset();
            select_var.Text = "";
            selectedVarInfo.Reset();
        }

        /// <summary>
        /// selectedVarInfo is made the same object as tempVarInfo before Reset, so the Reset clears
        /// both. The dialog then closes with OK, which tells the caller to take the empty result.
        /// </summary>
        private void OnClearAndExit(object sender, System.EventArgs e)
        {
            tempVarInfo.VarName = "";
            selectedVarInfo = tempVarInfo;
            select_var.Text = "";
            selectedVarInfo.Reset();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Always clears the variable tree first, so an invalid port leaves it empty.
        /// </summary>
        public void UpdateVarListBox(ushort port, ushort slave)
        {
            varNameTreeView.Nodes.Clear();

            // Ports below 1 skip the ComPortManager check. For example, port 0 is loaded directly,
            // while port 3 loads only if IsValidMbPort(3) is true.
            if (port < 1 || (ComPortManager.IsValidMbPort(port)))
            {
                Dictionary<string, VariableData> vars = ModbusEditor.GetGroupVars(port, slave);
                if (vars != null)
                {
                    List<VarTreeNode> nl = new List<VarTreeNode>();
                    foreach (KeyValuePair<string, VariableData> pair in vars)
                    {
                        nl.Add(new VarTreeNode(pair.Value));
                    }

                    if (nl.Count > 0)
                    {
                        varNameTreeView.Nodes.AddRange(nl.ToArray());
                    }

                    // Selects the node that matches tempVarInfo. For a sub-variable, a child node
                    // must match SubVarName. If a top-level name matches but no child does, the
                    // search moves on to the remaining nodes. A successful match returns early, so
                    // ExpandAll runs only when nothing was selected.
                    for (int i = 0; i < nl.Count; i++)
                    {
                        if (tempVarInfo.VarName == nl[i].varName)
                        {
                            if (tempVarInfo.IsSubVar)
                            {
                                for (int j = 0; j < nl[i].Nodes.Count; j++)
                                {
                                    if ((nl[i].Nodes[j] as VarTreeNode).varName == tempVarInfo.SubVarName)
                                    {
                                        varNameTreeView.SelectedNode = nl[i].Nodes[j];
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                nl[i].EnsureVisible();
                                varNameTreeView.SelectedNode = nl[i];
                                return;
                            }
                        }
                    }
                }
                varNameTreeView.ExpandAll();
            }
        }

        /// <summary>
        /// A port below 1 selects the port node itself. Otherwise the slave with the same ID is
        /// selected, and the port node is selected if none matches. If no port matches, the
        /// selection is left unchanged.
        /// </summary>
        private void UpdatePortSlaveTreeViewSelectState(ushort port, ushort slave)
        {
            foreach (TreeNode node in portSlaveTreeView.Nodes)
            {
                PortTreeNode portNode = node as PortTreeNode;
                if (portNode != null)
                {
                    if (portNode.PortID == port)
                    {
                        if (port < 1)
                        {
                            portSlaveTreeView.SelectedNode = portNode;
                            return;
                        }
                        else
                        {
                            foreach (TreeNode subNode in node.Nodes)
                            {
                                SlaveTreeNode slaveNode = subNode as SlaveTreeNode;
                                if (slaveNode != null)
                                {
                                    if (slaveNode.SlaveID == slave)
                                    {
                                        portSlaveTreeView.SelectedNode = slaveNode;
                                        return;
                                    }
                                }
                            }
                            portSlaveTreeView.SelectedNode = portNode;
                            return;
                        }
                    }
                }
            }
        }

        private void OnPortSlaveTreeViewDrawing(object sender, DrawTreeNodeEventArgs e)
        {
            // A selected node is drawn in the custom colours whatever other flags, such as
            // Focused, its state carries.
            if ((e.State & TreeNodeStates.Selected) != 0)
            {
                e.Graphics.FillRectangle(selectedBackBrush, e.Bounds);
                e.Graphics.DrawString(e.Node.Text, portSlaveTreeView.Font, selectedTextBrush, e.Bounds.Location);
            }
            else
            {
                e.DrawDefault = true;
            }
        }

        /// <summary>
        /// Uses the same colour scheme as the port/slave tree, but draws with varNameTreeView's
        /// font.
        /// </summary>
        private void OnVarNameTreeViewDrawing(object sender, DrawTreeNodeEventArgs e)
        {
            if ((e.State & TreeNodeStates.Selected) != 0)
            {
                e.Graphics.FillRectangle(selectedBackBrush, e.Bounds);
                e.Graphics.DrawString(e.Node.Text, varNameTreeView.Font, selectedTextBrush, e.Bounds.Location);
            }
            else
            {
                e.DrawDefault = true;
            }
        }

        /// <summary>
        /// The brushes are released only on the disposing path, together with the designer
        /// components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing)
            {
                selectedTextBrush.Dispose();
                selectedBackBrush.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires the button Click and tree AfterSelect
        /// handlers. The constructor sets DrawMode and HideSelection here again and subscribes
        /// DrawNode, which this method does not hook up.
        /// </summary>
        private void InitializeComponent()
        {
            this.cat_label = new System.Windows.Forms.Label();
            this.slect_label = new System.Windows.Forms.Label();
            this.btn_OK = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.slect_tip = new System.Windows.Forms.Label();
            this.btn_ClearSelected = new System.Windows.Forms.Button();
            this.portSlaveTreeView = new System.Windows.Forms.TreeView();
            this.varNameTreeView = new System.Windows.Forms.TreeView();
            this.label1 = new System.Windows.Forms.Label();
            this.btn_ClearAndExit = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.select_var = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cat_label
            // 
            this.cat_label.AutoSize = true;
            this.cat_label.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cat_label.Location = new System.Drawing.Point(6, 13);
            this.cat_label.Name = "cat_label";
            this.cat_label.Size = new System.Drawing.Size(105, 20);
            this.cat_label.TabIndex = 1;
            this.cat_label.Text = "端口-从机-列表";
            // 
            // slect_label
            // 
            this.slect_label.AutoSize = true;
            this.slect_label.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.slect_label.Location = new System.Drawing.Point(128, 11);
            this.slect_label.Name = "slect_label";
            this.slect_label.Size = new System.Drawing.Size(71, 20);
            this.slect_label.TabIndex = 3;
            this.slect_label.Text = "变量-列表";
            // 
            // btn_OK
            // 
            this.btn_OK.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btn_OK.Location = new System.Drawing.Point(489, 324);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(98, 54);
            this.btn_OK.TabIndex = 6;
            this.btn_OK.Text = "确 定";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new System.EventHandler(this.Btn_OK_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btn_Cancel.Location = new System.Drawing.Point(489, 230);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(98, 54);
            this.btn_Cancel.TabIndex = 7;
            this.btn_Cancel.Text = "退 出";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.Btn_Cancel_Click);
            // 
            // slect_tip
            // 
            this.slect_tip.AutoSize = true;
            this.slect_tip.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.slect_tip.Location = new System.Drawing.Point(8, 10);
            this.slect_tip.Name = "slect_tip";
            this.slect_tip.Size = new System.Drawing.Size(138, 21);
            this.slect_tip.TabIndex = 8;
            this.slect_tip.Text = "当前选中的变量：";
            // 
            // btn_ClearSelected
            // 
            this.btn_ClearSelected.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btn_ClearSelected.Location = new System.Drawing.Point(489, 65);
            this.btn_ClearSelected.Name = "btn_ClearSelected";
            this.btn_ClearSelected.Size = new System.Drawing.Size(98, 54);
            this.btn_ClearSelected.TabIndex = 9;
            this.btn_ClearSelected.Text = "清空选中";
            this.btn_ClearSelected.UseVisualStyleBackColor = true;
            this.btn_ClearSelected.Click += new System.EventHandler(this.OnCleatCurrentVarText);
            // 
            // portSlaveTreeView
            // 
            this.portSlaveTreeView.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.portSlaveTreeView.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.portSlaveTreeView.HideSelection = false;
            this.portSlaveTreeView.Location = new System.Drawing.Point(6, 36);
            this.portSlaveTreeView.Name = "portSlaveTreeView";
            this.portSlaveTreeView.Size = new System.Drawing.Size(107, 362);
            this.portSlaveTreeView.TabIndex = 12;
            this.portSlaveTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnPortSlaveNodeSelect);
            // 
            // varNameTreeView
            // 
            this.varNameTreeView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.varNameTreeView.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.varNameTreeView.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.varNameTreeView.HideSelection = false;
            this.varNameTreeView.Location = new System.Drawing.Point(148, 34);
            this.varNameTreeView.Name = "varNameTreeView";
            this.varNameTreeView.Size = new System.Drawing.Size(320, 367);
            this.varNameTreeView.TabIndex = 13;
            this.varNameTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.VarList_AfterSelect);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new System.Drawing.Point(119, 152);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(23, 14);
            this.label1.TabIndex = 11;
            this.label1.Text = ">>";
            // 
            // btn_ClearAndExit
            // 
            this.btn_ClearAndExit.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btn_ClearAndExit.Location = new System.Drawing.Point(489, 123);
            this.btn_ClearAndExit.Name = "btn_ClearAndExit";
            this.btn_ClearAndExit.Size = new System.Drawing.Size(98, 54);
            this.btn_ClearAndExit.TabIndex = 14;
            this.btn_ClearAndExit.Text = "清空并退出";
            this.btn_ClearAndExit.UseVisualStyleBackColor = true;
            this.btn_ClearAndExit.Click += new System.EventHandler(this.OnClearAndExit);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cat_label);
            this.groupBox1.Controls.Add(this.varNameTreeView);
            this.groupBox1.Controls.Add(this.portSlaveTreeView);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.slect_label);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.groupBox1.Location = new System.Drawing.Point(4, 31);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(479, 407);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            // 
            // select_var
            // 
            this.select_var.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.select_var.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.select_var.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.select_var.Location = new System.Drawing.Point(152, 6);
            this.select_var.Name = "select_var";
            this.select_var.Size = new System.Drawing.Size(424, 28);
            this.select_var.TabIndex = 16;
            this.select_var.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // VarSelectDialog
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(590, 441);
            this.Controls.Add(this.select_var);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btn_ClearAndExit);
            this.Controls.Add(this.slect_tip);
            this.Controls.Add(this.btn_ClearSelected);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.btn_Cancel);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(800, 600);
            this.MinimizeBox = false;
            this.Name = "VarSelectDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Modbus变量选择";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
