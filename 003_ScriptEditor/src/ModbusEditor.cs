/*
 * Runs the Modbus editor window around one shared script tree and property grid. The tool strip
 * and context menu pass each command straight to scriptTree; Open and Save use its XML load and
 * save methods. Port handling compares the tree's port nodes with ComPortManager's Modbus port
 * ids, hiding or showing nodes and keeping unVisablePortIds in step. The constructor must create
 * the static tree and grid before InitializeComponent places them. The ports are first applied
 * when the form's Load event fires.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Extension;
using ScriptEditor.Resource;

namespace ScriptEditor
{
    /// <summary>
    /// The Modbus editor window: the script tree beside a property grid, a tool strip (open, save,
    /// clear all, port protocol) and the tree's context menu with the node commands. The tree, the
    /// grid and the load/create flags are static because the widgets and tree nodes reach them
    /// through this class.
    /// </summary>
    public class ModbusEditor : Form
    {
        public static PropertyGrid propertyGrid;
        public static ScriptTreeView scriptTree;
        public static bool loadingNode = false;
        public static bool creatingNode = false;
        /// <summary>
        /// Ports hidden from the tree because they are not ticked as Modbus ports; their variables
        /// are kept but not exported.
        /// </summary>
        public static HashSet<ushort> unVisablePortIds = new HashSet<ushort>();

        private ToolStrip toolStrip;
        private ContextMenuStrip treeMenu;
        private SplitContainer splitContainer;

        public ModbusEditor()
        {
            // These fields are static and outlive any one window, so each new editor resets them
            // instead of inheriting the previous window's flags and hidden ports.
            loadingNode = false;
            creatingNode = false;
            unVisablePortIds.Clear();
            // Both widgets must exist before InitializeComponent, which adds them to the split
            // panels and sets the tree's menu and click handler; with a null scriptTree those
            // steps would throw.
            propertyGrid = new PropertyGrid { Dock = DockStyle.Fill };
            scriptTree = new ScriptTreeView();
            InitializeComponent();
        }

        /// <summary>
        /// These static helpers read scriptTree, so they work only after a ModbusEditor has been
        /// constructed.
        /// </summary>
        public static VarRootNode GetVarTopNode()
        {
            return scriptTree.varTopNode;
        }

        public static Dictionary<string, VariableData> GetGroupVars(ushort port, ushort slave)
        {
            return scriptTree.nodeHost.GetGroupVars(port, slave);
        }

        public static bool NameLibIsEmpty()
        {
            return scriptTree.nodeHost.NameLibIsEmpty();
        }

        /// <summary>
        /// Shows the ports ticked as Modbus ports in the port settings and hides the others.
        /// </summary>
        public void ShowMbPorts()
        {
            List<ushort> mbPorts = ComPortManager.GetMbPortIds();
            // The set is rebuilt from scratch, so a port that has become a Modbus port leaves it.
            unVisablePortIds.Clear();
            foreach (ushort id in mbPorts)
                scriptTree.varTopNode.UpdatePortVisiable(id, true);
            // The first loop shows every Modbus id; this one hides each tree port missing from
            // that list and records it.
            foreach (PortNode pn in scriptTree.varTopNode.portNodes)
            {
                if (!mbPorts.Contains(pn.PortID))
                {
                    scriptTree.varTopNode.UpdatePortVisiable(pn.PortID, false);
                    unVisablePortIds.Add(pn.PortID);
                }
            }
            scriptTree.varTopNode.CheckAndAddFirstSlaveNode();
            scriptTree.varTopNode.Expand();
        }

        private void ModbusEditor_Load(object sender, EventArgs e)
        {
            ShowMbPorts();
        }

        private void Open_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog { Filter = "XML|*.xml" })
            {
                // The && short-circuit loads only on OK and reapplies port visibility only when
                // the load returns true, so a failed load leaves the visibility as it was.
                if (ofd.ShowDialog(this) == DialogResult.OK && scriptTree.LoadXmlFile(ofd.FileName))
                    ShowMbPorts();
            }
        }

        private void Save_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog sfd = new SaveFileDialog { Filter = "XML|*.xml" })
            {
                if (sfd.ShowDialog(this) == DialogResult.OK)
                {
                    try
                    {
                        scriptTree.SaveToXmlFile(sfd.FileName);
                    }
                    catch (Exception ex)
                    {
                        // A failed save is only reported; the tree is left unchanged.
                        MessageBox.Show(ex.Message, ScriptFormResource.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// After confirmation every variable, slave and logic step is removed; the Modbus ports
        /// come back empty with their first slave.
        /// </summary>
        private void ClearAll_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(ScriptFormResource.ClearAllMessage, ScriptFormResource.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                // The grid is cleared first so it does not go on showing an object from a node
                // that Reset removes.
                propertyGrid.SelectedObject = null;
                scriptTree.Reset();
                // The port nodes are rebuilt for the current Modbus ids, and ShowMbPorts then
                // reapplies visibility to them.
                scriptTree.varTopNode.ResetAddPortNode(ComPortManager.GetMbPortIds());
                ShowMbPorts();
            }
        }

        /// <summary>
        /// Opens the port settings on the current ones; on OK the tree shows the ports that became
        /// Modbus ports and hides those that stopped being one. Cancel restores the settings.
        /// </summary>
        private void Protocol_Click(object sender, EventArgs e)
        {
            // The snapshot serves two purposes: it loads the current settings into the dialog and
            // restores them on Cancel.
            string before = ComPortManager.GetPortLabelStr();
            // The ids are copied into a new set, so the comparison after the dialog uses the ports
            // as they were before it opened.
            HashSet<ushort> oldPorts = new HashSet<ushort>(ComPortManager.GetMbPortIds());
            using (ComPortManager cpm = new ComPortManager())
            {
                cpm.UpdatePorts(before);
                if (cpm.ShowDialog(this) != DialogResult.OK)
                {
                    cpm.UpdatePorts(before);
                    return;
                }
                if (cpm.MbPortChanged(oldPorts, out HashSet<ushort> removed, out HashSet<ushort> added))
                {
                    // removed or added may come back null; the empty-set fallback then makes the
                    // loop a no-op.
                    foreach (ushort id in removed ?? new HashSet<ushort>())
                    {
                        scriptTree.varTopNode.UpdatePortVisiable(id, false);
                        unVisablePortIds.Add(id);
                    }
                    foreach (ushort id in added ?? new HashSet<ushort>())
                    {
                        scriptTree.varTopNode.UpdatePortVisiable(id, true);
                        unVisablePortIds.Remove(id);
                    }
                    scriptTree.varTopNode.CheckAndAddFirstSlaveNode();
                }
            }
        }

        // A right click selects the node under the mouse before the context menu opens.
        private void Tree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
                scriptTree.SelectedNode = e.Node;
        }

        /// <summary>
        /// Builds a menu entry without an image.
        /// </summary>
        private static ToolStripItem Item(string text, EventHandler click)
        {
            return new ToolStripMenuItem(text, null, click);
        }

        /// <summary>
        /// The toolStrip is added after the Fill-docked split container, so WinForms docks the
        /// strip first and the container fills the remaining space.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip = new ToolStrip();
            this.treeMenu = new ContextMenuStrip();
            this.splitContainer = new SplitContainer();
            this.splitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.Items.AddRange(new ToolStripItem[] {
                new ToolStripButton(ScriptFormResource.Open_Text, null, this.Open_Click),
                new ToolStripButton(ScriptFormResource.Save_Text, null, this.Save_Click),
                new ToolStripButton(ScriptFormResource.ClearAll_Text, null, this.ClearAll_Click),
                new ToolStripButton(ScriptFormResource.Protocal_Text, null, this.Protocol_Click)});
            // 
            // treeMenu
            // 
            this.treeMenu.Items.AddRange(new ToolStripItem[] {
                Item(ScriptFormResource.AddNode_Text, (s, e) => scriptTree.AddNode(false)),
                Item(ScriptFormResource.AddSubNode_Text, (s, e) => scriptTree.AddNode(true)),
                Item(ScriptFormResource.AddCopyItem_Text, (s, e) => scriptTree.CopyNode()),
                Item(ScriptFormResource.Delete_Text, (s, e) => scriptTree.RemoveNode()),
                Item(ScriptFormResource.MoveUp_Text, (s, e) => scriptTree.SwitchPosition(true)),
                Item(ScriptFormResource.MoveDown_Text, (s, e) => scriptTree.SwitchPosition(false)),
                Item(ScriptFormResource.VariabeSort_Text, (s, e) => scriptTree.VarNodeSort()),
                Item(ScriptFormResource.AddKeyCode_Text, (s, e) => scriptTree.AddKeyCode())});
            scriptTree.ContextMenuStrip = this.treeMenu;
            scriptTree.NodeMouseClick += this.Tree_NodeMouseClick;
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = DockStyle.Fill;
            this.splitContainer.Size = new Size(900, 615);
            this.splitContainer.Panel1.Controls.Add(scriptTree);
            this.splitContainer.Panel2.Controls.Add(propertyGrid);
            this.splitContainer.SplitterDistance = 460;
            // 
            // ModbusEditor
            // 
            this.ClientSize = new Size(900, 640);
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.toolStrip);
            this.Name = "ModbusEditor";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = string.Format(ScriptFormResource.ScriptForm_Text, ScriptFormResource.ModbusEditor);
            this.Load += new EventHandler(this.ModbusEditor_Load);
            this.splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
