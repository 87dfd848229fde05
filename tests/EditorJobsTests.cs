/*
 * Exercises the script editor's tree jobs through the EditorTest base: adding, copying, deleting,
 * reordering, dragging and sorting variable, sub-variable, slave and step nodes. Each test checks
 * both the tree and the data kept in nodeHost. Variables are looked up as
 * var_data_dic[port][slave][name], steps as lp_data_dic[LpID] and local variables as
 * local_data_dic[name], so each test shows that the tree and these dictionaries stay matched.
 * Property edits go through Set, and dialogs such as the protocol dialog and VarSelectDialog are
 * driven through their private controls. The last test exports the project and checks the binary
 * files' headers and record sizes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Extension;
using ScriptEditor;
using Xunit;

namespace Suite.Tests
{
    public class EditorJobsTests : EditorTest
    {
        /// <summary>
        /// Packs the node into a DataObject with Move as both the allowed and the chosen effect, as
        /// a dropped tree node arrives; position and key state are zero.
        /// </summary>
        static DragEventArgs Drag(TreeNode node) =>
            new DragEventArgs(new DataObject(node), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move);

        /// <summary>
        /// The Set after Do names the node just added, so tests can find the variable by that name
        /// in var_data_dic.
        /// </summary>
        static VariableNode AddVariable(TreeNode slave, string name)
        {
            var v = (VariableNode)Do(slave, () => Tree.AddNode());
            Set("VariableName", name);
            return v;
        }

        [Fact]
        public void ProtocolShowsTheTickedModbusPortsAndHidesTheOthers()
        {
            var shown = UiHelper.AnswerDialogs(() => UiHelper.Call(editor, "Protocol_Click", editor, EventArgs.Empty), dialog =>
            {
                var panels = UiHelper.Field<GroupBox>(dialog, "portSelectGroup").Controls.OfType<GroupBox>().ToList();
                // Going by the assertions below, panels[1] is port 2 and panels[3] is port 4: port
                // 2 is unticked and so detached from the tree, and port 4 is ticked with the first
                // protocol.
                UiHelper.Field<CheckBox>(panels[1], "selectCheckBox").Checked = false;
                UiHelper.Field<CheckBox>(panels[3], "selectCheckBox").Checked = true;
                UiHelper.Field<ComboBox>(panels[3], "protocolComboBox").SelectedIndex = 0;
                UiHelper.Field<Button>(dialog, "okButton").PerformClick();
            });
            Assert.Single(shown);
            Assert.Null(Port(2).Parent);
            Assert.Same(Tree.varTopNode, Port(3).Parent);
            Assert.Same(Tree.varTopNode, Port(4).Parent);
            // The hidden port ids are kept in the static unVisablePortIds, here only port 2.
            Assert.Equal(new ushort[] { 2 }, ModbusEditor.unVisablePortIds);

            // A variable under the newly shown port 4 must be listed by the picker once that
            // port's first slave is selected.
            AddVariable(Port(4).Nodes[0], "Level");
            using (var picker = new VarSelectDialog(new VarInfo("", 4, 1)))
            {
                picker.Show();
                var ports = UiHelper.Field<TreeView>(picker, "portSlaveTreeView");
                ports.SelectedNode = ports.Nodes.OfType<PortTreeNode>().Single(p => p.PortID == 4).Nodes[0];
                var list = UiHelper.Field<TreeView>(picker, "varNameTreeView");
                Assert.Equal("Level", Assert.Single(list.Nodes.Cast<TreeNode>()).Text);
            }
        }

        [Fact]
        public void AddKeyCodeAddsA32BitVariableWith32KeyBits()
        {
            var slave = (SlaveNode)Port(3).Nodes[0];
            var key = (VariableNode)Do(slave, () => Tree.AddKeyCode());
            // The key code goes to address 140 as a Long, with one sub-node per key bit, and
            // var_data_dic counts the same 32 sub-items.
            Assert.Equal(140, key.varBase.VariableAddress);
            Assert.Equal(FormatType.Long, key.varBase.Format);
            Assert.Equal(32, key.Nodes.Count);
            Assert.Equal(32, Tree.nodeHost.var_data_dic[3][1][key.VarName].GetSubItemCount());
            // The address is taken now: a second key code in the slave is refused.
            Tree.SelectedNode = slave;
            Assert.Null(Tree.CreateKeyCodeNode(1));
        }

        [Fact]
        public void CopyAndPasteDuplicatesSlavesVariablesSubVariablesAndSteps()
        {
            var slave = (SlaveNode)Port(2).Nodes[0];
            var v = AddVariable(slave, "Speed");
            var field = (SubVariableNode)Do(v, () => Tree.AddNode(true));

            // A copied sub-variable is pasted under the same variable, so Speed now has two
            // sub-items in both the tree and the data.
            var copy = (SubVariableNode)Do(field, () => Tree.CopyNode());
            Assert.NotSame(field, copy);
            Assert.Same(v, copy.Parent);
            Assert.Equal(2, v.Nodes.Count);
            Assert.Equal(2, Tree.nodeHost.var_data_dic[2][1]["Speed"].GetSubItemCount());

            var varCopy = (VariableNode)Do(v, () => Tree.CopyNode());
            // A copied variable in the same slave takes a fresh name, leaving two entries under
            // port 2, slave 1.
            Assert.NotEqual("Speed", varCopy.VarName);
            Assert.Equal(2, Tree.nodeHost.var_data_dic[2][1].Count);

            var slaveCopy = (SlaveNode)Do(slave, () => Tree.CopyNode());
            // The copied slave takes id 2 and the same dumped structure; its Speed is a separate
            // entry at [2][2] with both sub-items.
            Assert.Equal(2, slaveCopy.SlaveID);
            Assert.Equal(Dump(slave.Nodes), Dump(slaveCopy.Nodes));
            Assert.Equal(2, Tree.nodeHost.var_data_dic[2][2]["Speed"].GetSubItemCount());

            // The pasted variables and sub-variables are the new slave's own: renamed, readdressed
            // and added to, they are all saved, and the original slave keeps its variables.
            string original = Dump(slave.Nodes);
            // Slave 2 holds the copy of Speed, renamed here to Rate at address 30, the copy of
            // Speed's own copy, and one variable added below: three distinct names and addresses
            // in the saved XML.
            Tree.SelectedNode = slaveCopy.Nodes[0];
            Set("VariableName", "Rate");
            Set("VariableAddress", (ushort)30);
            Do(slaveCopy.Nodes[0], () => Tree.AddNode(true));
            Assert.Equal(3, Tree.nodeHost.var_data_dic[2][2]["Rate"].GetSubItemCount());
            Do(slaveCopy, () => Tree.AddNode());
            string xml = Path.Combine(dir, "project.xml");
            Tree.SaveToXmlFile(xml);
            var saved = XDocument.Load(xml).Descendants("protocolWidget").Single(p => (string)p.Attribute("PortID") == "2")
                .Elements("slaveWidget").ToDictionary(s => (string)s.Attribute("slaveID"), s => s.Elements("VariableWidget").Select(w => ((string)w.Attribute("VariableName"), (string)w.Attribute("VariableAddress"))).ToList());
            Assert.Equal(3, saved["2"].Select(w => w.Item1).Distinct().Count());
            Assert.Equal(3, saved["2"].Select(w => w.Item2).Distinct().Count());
            Assert.Contains(("Rate", "30"), saved["2"]);
            Assert.Equal(original, Dump(slave.Nodes));
            // Slave 1's saved name and address pairs match its tree nodes, compared in sorted
            // order so the XML order does not matter.
            Assert.Equal(slave.Nodes.Cast<VariableNode>().Select(n => (n.VarName, n.varBase.VariableAddress.ToString())).OrderBy(w => w), saved["1"].OrderBy(w => w));

            var step = Do(Tree.lpTopNode, () => Tree.AddNode());
            Set("UsageType", FunctionType.SetVariable);
            // A copied step keeps its UsageType in lp_data_dic under the copy's own LpID.
            var stepCopy = (LogicProcessNode)Do(step, () => Tree.CopyNode());
            Assert.Equal(2, Tree.lpTopNode.Nodes.Count);
            Assert.Equal(FunctionType.SetVariable, Tree.nodeHost.lp_data_dic[stepCopy.LpID].UsageType);
        }

        [Fact]
        public void DeleteRemovesNodesAndFreesTheirNames()
        {
            var slave = (SlaveNode)Port(2).Nodes[0];
            var v = AddVariable(slave, "Speed");
            var field0 = (SubVariableNode)Do(v, () => Tree.AddNode(true));
            Do(v, () => Tree.AddNode(true));
            Do(field0, () => Tree.RemoveNode());
            Assert.Single(v.Nodes);
            Assert.Equal(1, Tree.nodeHost.var_data_dic[2][1]["Speed"].GetSubItemCount());
            // Once field0 is removed its name is free, so the next sub-variable added takes it
            // again.
            var again = (SubVariableNode)Do(v, () => Tree.AddNode(true));
            Assert.Equal(field0.VarName, again.VarName);

            Do(v, () => Tree.RemoveNode());
            Assert.Empty(slave.Nodes);
            // Removing the variable removes its whole entry and leaves slave 1's dictionary empty;
            // a removed step likewise leaves lp_data_dic empty.
            Assert.Empty(Tree.nodeHost.var_data_dic[2][1]);

            var step = Do(Tree.lpTopNode, () => Tree.AddNode());
            Do(step, () => Tree.RemoveNode());
            Assert.Empty(Tree.lpTopNode.Nodes);
            Assert.Empty(Tree.nodeHost.lp_data_dic);
        }

        [Fact]
        public void MoveUpAndDownReorderSubVariablesInTheSavedOrder()
        {
            var v = AddVariable(Port(2).Nodes[0], "Speed");
            var a = (SubVariableNode)Do(v, () => Tree.AddNode(true));
            var b = (SubVariableNode)Do(v, () => Tree.AddNode(true));
            // SwitchPosition(true) moves b above a, and the name order from GetSubVarNames follows
            // the tree; false moves it back.
            Do(b, () => Tree.SwitchPosition(true));
            Assert.Equal(new[] { b.VarName, a.VarName }, Tree.nodeHost.var_data_dic[2][1]["Speed"].GetSubVarNames());
            Assert.Same(b, v.Nodes[0]);
            Do(b, () => Tree.SwitchPosition(false));
            Assert.Same(a, v.Nodes[0]);
            Assert.Equal(new[] { a.VarName, b.VarName }, Tree.nodeHost.var_data_dic[2][1]["Speed"].GetSubVarNames());
        }

        [Fact]
        public void DraggingAVariableMovesItToAnotherSlaveOrToLocal()
        {
            var slave1 = (SlaveNode)Port(2).Nodes[0];
            Do(Port(2), () => Tree.AddNode());
            var slave2 = (SlaveNode)Port(2).Nodes[1];
            AddVariable(slave2, "Speed");
            var v = AddVariable(slave1, "Speed");
            Tree.SelectedNode = v;
            var onto = (VariableNode)slave2.Nodes[0];
            // Dropped onto Speed in slave 2, v leaves slave 1's dictionary and joins slave 2's
            // under a new name.
            Tree.OnVarNodeDrag(ref onto, Drag(v));
            Assert.Same(slave2, v.Parent);
            Assert.Empty(Tree.nodeHost.var_data_dic[2][1]);
            // The name was taken in the target slave, so the moved variable was renamed.
            Assert.NotEqual("Speed", v.VarName);
            Assert.Equal(new[] { "Speed", v.VarName }.OrderBy(n => n), Tree.nodeHost.var_data_dic[2][2].Keys.OrderBy(n => n));

            VarParentlNode target = Tree.varTopNode.localNode;
            // Dropped on the local group, v becomes a MemoryVariable whose same varBase object is
            // stored in local_data_dic under its name, and slave 2 keeps only its own Speed.
            Tree.OnVarNodeDrag(ref target, Drag(v));
            Assert.Same(Tree.varTopNode.localNode, v.Parent);
            Assert.Equal(VariableNodeType.MemoryVariable, v.varBase.VariableType);
            Assert.Same(v.varBase, Tree.nodeHost.local_data_dic[v.VarName]);
            Assert.Single(Tree.nodeHost.var_data_dic[2][2]);
        }

        [Fact]
        public void DraggingASubVariableOntoAnotherVariableMovesItsDataUnderAFreeID()
        {
            var slave = Port(2).Nodes[0];
            var from = AddVariable(slave, "Speed");
            var a = (SubVariableNode)Do(from, () => Tree.AddNode(true));
            var to = AddVariable(slave, "Level");
            var c = (SubVariableNode)Do(to, () => Tree.AddNode(true));
            Do(to, () => Tree.AddNode(true));
            // Field0 and ID 0 are taken in Level, and Speed's own next free ID, 1, is too.
            TreeNode onto = c;
            // Dropped onto c, a moves under Level with an ID that none of Level's sub-variables
            // uses, and the node's ID equals its data's ID.
            Tree.OnSubVarNodeDrag(ref onto, Drag(a));
            Assert.Same(to, a.Parent);
            var ids = to.Nodes.Cast<SubVariableNode>().Select(n => n.subVarBase.ID).ToList();
            Assert.Equal(3, ids.Distinct().Count());
            Assert.Equal(a.subVarBase.ID, a.ID);
            Assert.Empty(Tree.nodeHost.var_data_dic[2][1]["Speed"].GetSubVarNames());
            Assert.Equal(to.Nodes.Cast<SubVariableNode>().Select(n => n.VarName), Tree.nodeHost.var_data_dic[2][1]["Level"].GetSubVarNames());
        }

        [Fact]
        public void SortOrdersVariablesAndKeepsTheLocalGroupAndHiddenPorts()
        {
            var slave = Port(2).Nodes[0];
            // B at address 20 is added before A at address 5, so sorting by either address or name
            // puts A first; the local group stays the top node's first child, and port 3, hidden
            // just before, stays detached.
            AddVariable(slave, "B");
            Set("VariableAddress", (ushort)20);
            AddVariable(slave, "A");
            Set("VariableAddress", (ushort)5);
            Tree.varTopNode.UpdatePortVisiable(3, false);
            Tree.VarNodeSort();
            Assert.Equal(new[] { "A", "B" }, slave.Nodes.Cast<VariableNode>().Select(n => n.VarName));
            Assert.Same(Tree.varTopNode.localNode, Tree.varTopNode.Nodes[0]);
            Assert.Null(Port(3).Parent);
        }

        [Fact]
        public void APickedVariableBecomesTheStepTarget()
        {
            var v = AddVariable(Port(2).Nodes[0], "Speed");
            var step = Do(Tree.lpTopNode, () => Tree.AddNode());
            Set("UsageType", FunctionType.SetVariable);
            var widget = (LogicProcess_SetVariable)ModbusEditor.propertyGrid.SelectedObject;
            using (var picker = new VarSelectDialog(widget.VariableInfo))
            {
                picker.Show();
                var ports = UiHelper.Field<TreeView>(picker, "portSlaveTreeView");
                ports.SelectedNode = ports.Nodes.OfType<PortTreeNode>().Single(p => p.PortID == 2).Nodes[0];
                var list = UiHelper.Field<TreeView>(picker, "varNameTreeView");
                list.SelectedNode = list.Nodes[0];
                UiHelper.Call(picker, "Btn_OK_Click", picker, EventArgs.Empty);
                Assert.Equal(DialogResult.OK, picker.DialogResult);
                // The picked info is copied into a new VarInfo before it is set on the step.
                Set("VariableInfo", new VarInfo(picker.selectedVarInfo));
            }
            // VarInfo prints as the name followed by [port,slave], here Speed in port 2, slave 1.
            Assert.Equal("Speed [2,1]", widget.VariableInfo.ToString());
            Assert.Contains("Speed", step.Text);
            // The variable lists the step's LpID among its bindings, and after the rename below
            // the step's text shows the new name.
            Assert.Contains(((LogicProcessNode)step).LpID, Tree.nodeHost.var_data_dic[2][1]["Speed"].GetLpBinds());

            // Renaming the variable renames it in the step's text.
            Tree.SelectedNode = v;
            Set("VariableName", "Rate");
            Assert.Contains("Rate", step.Text);
        }

        [Fact]
        public void AJumpKeepsTheWatchedAndTheComparedVariablesApart()
        {
            AddVariable(Port(2).Nodes[0], "Speed");
            AddVariable(Port(3).Nodes[0], "Level");
            Do(Tree.lpTopNode, () => Tree.AddNode());
            Set("UsageType", FunctionType.AssembleInstruction);
            Set("Instruct", InstructType.Instruct_JUMP);
            Set("ParameterType", ParameterType.Variable);
            Set("ExecutionCondition", ConditionType.Equal);
            // Speed is the watched variable and Level the one compared against; each must keep its
            // own port and slave.
            Set("ConditionVarInfo", new VarInfo("Speed", 2, 1));
            Set("ConditionParameterVarInfo", new VarInfo("Level", 3, 1));
            var jump = (LogicProcess_Instruct)ModbusEditor.propertyGrid.SelectedObject;
            Assert.Equal("Speed [2,1]", jump.ConditionVarInfo.ToString());
            Assert.Equal("Level [3,1]", jump.ConditionParameterVarInfo.ToString());
        }

        [Fact]
        public void ASubVariableNameIsUniqueWithinItsVariable()
        {
            var local = (VariableNode)Do(Tree.varTopNode.localNode, () => Tree.AddNode());
            var a = (SubVariableNode)Do(local, () => Tree.AddNode(true));
            var b = (SubVariableNode)Do(local, () => Tree.AddNode(true));
            string before = b.subVarBase.VariableName;
            // Giving b the name that a already uses is refused, so b keeps its earlier name.
            Set("VariableName", a.subVarBase.VariableName);
            Assert.Equal(before, b.subVarBase.VariableName);
            // The name of a variable is no sub-variable's name.
            Set("VariableName", local.VarName);
            Assert.Equal(local.VarName, b.subVarBase.VariableName);
        }

        [Fact]
        public void ExportWritesEveryStepFamilyWithFixedSizeRecords()
        {
            AddVariable(Port(2).Nodes[0], "Speed");
            AddVariable(Port(3).Nodes[0], "Level");
            Do(Tree.varTopNode.localNode, () => Tree.AddNode());
            var kinds = new[] { FunctionType.PressButton, FunctionType.ReleaseButton, FunctionType.SetVariable,
                FunctionType.AssembleInstruction, FunctionType.ConditionExecute, FunctionType.DataRecord, FunctionType.BindCurve };
            foreach (var kind in kinds)
            {
                Do(Tree.lpTopNode, () => Tree.AddNode());
                Set("UsageType", kind);
                if (kind == FunctionType.SetVariable || kind == FunctionType.AssembleInstruction)
                    ((LogicProcess_Usage)ModbusEditor.propertyGrid.SelectedObject).DestVarInfo = new VarInfo("Speed", 2, 1);
                if (kind == FunctionType.AssembleInstruction)
                    Set("ParameterValue", 7.0);
            }
            // VarDicSort must succeed before Export; Export writes into dir and fills error on
            // failure, which the assertion shows as its message.
            Assert.True(Tree.nodeHost.VarDicSort());
            string error = "", path = dir;
            Assert.True(Tree.nodeHost.Export(ref path, ref error), error);

            // The seven steps are spread over four files as 1 + 1 + 3 + 2. Each file has a 16-byte
            // header with the record count at offset 8 and the records' byte length at offset 12,
            // followed by 36-byte records, so clp.bin is 16 + 108 = 124 bytes.
            var counts = new Dictionary<string, int> { { "plp.bin", 1 }, { "rlp.bin", 1 }, { "clp.bin", 3 }, { "glp.bin", 2 } };
            foreach (var file in counts)
            {
                byte[] data = File.ReadAllBytes(Path.Combine(dir, file.Key));
                Assert.Equal(file.Value, BitConverter.ToInt32(data, 8));
                Assert.Equal(36 * file.Value, BitConverter.ToInt32(data, 12));
                Assert.Equal(16 + 36 * file.Value, data.Length);
            }
            // The assembled instruction's payload: mode, parameter type, then the value in Speed's format.
            byte[] clp = File.ReadAllBytes(Path.Combine(dir, "clp.bin"));
            // 16 + 36 + 24 + 8 = 84 is 32 bytes into the second clp record; read as a 16-bit
            // integer it must be the 7 set as ParameterValue.
            Assert.Equal(7, BitConverter.ToInt16(clp, 16 + 36 + 24 + 8));
            byte[] mb = File.ReadAllBytes(Path.Combine(dir, "mb.bin"));
            // mb.bin has the same count field at offset 8, which must be 3 here.
            Assert.Equal(3, BitConverter.ToInt32(mb, 8));
        }
    }
}
