/*
 * Drives the ModbusEditor end to end: building a project through tree commands and the property
 * grid, saving and reloading it as XML, and exporting it to binary files whose headers and CRCs
 * are checked. EditorTest prepares each test by placing port.sys beside the host, applying port
 * settings through a ComPortManager, and then showing an editor. The tree and property grid are
 * static members of ModbusEditor, so the helpers act on whatever the last editor set up. Tests
 * that reload a project therefore dispose the old editor before opening the new one. Exports go
 * into a fresh temporary directory that Dispose deletes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Extension;
using ScriptEditor;
using Xunit;

namespace Suite.Tests
{
    /// <summary>
    /// A ModbusEditor as the designer opens it: port.sys beside the host, ports 2 (RS232) and 3
    /// (RS485) ticked with the Modbus protocol, and the window shown.
    /// </summary>
    public abstract class EditorTest : IDisposable
    {
        /// <summary>
        /// Five underscore-separated entries, one per port. Serial entries hold a ticked flag, port
        /// name, baud and protocol index, with ports 2 and 3 ticked with protocol 0. The fifth
        /// entry is the CAN port.
        /// </summary>
        public const string PortSettings = "0,,115200,1_1,,115200,0_1,,115200,0_0,,115200,1_0,0,0,0,1000,0,0,4294967295,1";
        readonly IDisposable portSys = UiHelper.BesideHost("Resources/SystemFiles/port.sys");
        /// <summary>
        /// The directory is named with a new GUID, so repeated or parallel runs never share export
        /// files.
        /// </summary>
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "se-" + Guid.NewGuid().ToString("N"));
        protected ModbusEditor editor;

        protected static ScriptTreeView Tree => ModbusEditor.scriptTree;

        /// <summary>
        /// The settings are applied through a short-lived manager before the editor opens, so the
        /// editor shows port nodes for the ticked ports 2 and 3.
        /// </summary>
        protected EditorTest()
        {
            Directory.CreateDirectory(dir);
            using (var ports = new ComPortManager())
                ports.UpdatePorts(PortSettings);
            editor = Open(null);
        }

        public void Dispose()
        {
            editor.Dispose();
            portSys.Dispose();
            Directory.Delete(dir, true);
        }

        /// <summary>A fresh editor, with the project loaded first when a file is given.</summary>
        protected static ModbusEditor Open(string project)
        {
            // The editor is built before the project is loaded into ModbusEditor.scriptTree, and a
            // failed load fails the test. Show plus a 100 ms pump lets the window finish its
            // start-up work.
            var e = new ModbusEditor();
            if (project != null) Assert.True(ModbusEditor.scriptTree.LoadXmlFile(project));
            e.Show();
            UiHelper.Pump(100);
            return e;
        }

        /// <summary>
        /// Single throws when no port node, or more than one, has the id.
        /// </summary>
        protected static PortNode Port(ushort id) => Tree.varTopNode.portNodes.Single(p => p.PortID == id);

        /// <summary>Selects node and runs a tree command on it, as the context menu does.</summary>
        protected static TreeNode Do(TreeNode node, Action command)
        {
            // The node selected after the command is returned. AddNode selects the node it adds,
            // so callers get the new node.
            Tree.SelectedNode = node;
            command();
            return Tree.SelectedNode;
        }

        /// <summary>Sets a property of the object in the property grid, as the grid does.</summary>
        protected static void Set(string property, object value)
        {
            // Going through the TypeDescriptor property runs the same setter and conversion path
            // as the grid. An unknown property name gives a null descriptor, and the call then
            // throws.
            object widget = ModbusEditor.propertyGrid.SelectedObject;
            TypeDescriptor.GetProperties(widget)[property].SetValue(widget, value);
        }

        protected static string Dump(TreeNodeCollection nodes, string indent = "")
        {
            // Writes one line per node, indented two more spaces per depth level, with children
            // right after their parent. Trees with equal texts and shape give equal strings.
            var sb = new StringBuilder();
            foreach (TreeNode n in nodes)
                sb.Append(indent).Append(n.Text).Append('\n').Append(Dump(n.Nodes, indent + "  "));
            return sb.ToString();
        }

        /// <summary>A local variable, a port variable with a sub-variable, and a SetVariable step.</summary>
        protected static void BuildProject()
        {
            Do(Tree.varTopNode.localNode, () => Tree.AddNode());
            // The variable goes under port 2's first slave and is named Speed at address 10.
            // AddNode(true) then adds a sub-variable beneath it.
            var v = (VariableNode)Do(Port(2).Nodes[0], () => Tree.AddNode());
            Set("VariableName", "Speed");
            Set("VariableAddress", (ushort)10);
            Do(v, () => Tree.AddNode(true));
            // A logic step is added last and given its usage type.
            Do(Tree.lpTopNode, () => Tree.AddNode());
            Set("UsageType", FunctionType.SetVariable);
        }
    }

    public class ScriptEditorTests : EditorTest
    {
        [Fact]
        public void NodeCommandsAndTheGridBuildTheProject()
        {
            BuildProject();
            var v = (VariableNode)Port(2).Nodes[0].Nodes[0];
            // Address 10 is shown as four hex digits, 0x000A.
            Assert.Equal("Address 0x000A, Speed [16 bit]", v.Text);
            // The dictionary is keyed by port id, then slave id, then variable name: here port 2,
            // slave 1, Speed.
            Assert.Equal(10, Tree.nodeHost.var_data_dic[2][1]["Speed"].VariableAddress);
            Assert.IsType<SubVariableNode>(Assert.Single(v.Nodes.Cast<TreeNode>()));
            Assert.Equal(1, Tree.nodeHost.var_data_dic[2][1]["Speed"].GetSubItemCount());
            Assert.Single(Tree.nodeHost.local_data_dic);

            var step = (LogicProcessNode)Assert.Single(Tree.lpTopNode.Nodes.Cast<TreeNode>());
            Assert.IsType<LogicProcess_SetVariable>(step.Tag);
            Assert.Equal(FunctionType.SetVariable, Tree.nodeHost.lp_data_dic[step.LpID].UsageType);

            // Adding on a port node adds a second slave whose text carries ID 2.
            Do(Port(2), () => Tree.AddNode());
            Assert.Equal(2, Port(2).Nodes.Count);
            Assert.Equal("从机 [ID = 2]", Port(2).Nodes[1].Text);
        }

        [Fact]
        public void ASavedProjectLoadsBackIntoTheSameTree()
        {
            BuildProject();
            // A second step gives the two step IDs edited below.
            Do(Tree.lpTopNode, () => Tree.AddNode());
            string xml = Path.Combine(dir, "project.xml");
            Tree.SaveToXmlFile(xml);
            // The tree text is taken before the editor is disposed, so the reloaded tree can be
            // compared with it.
            string before = Dump(Tree.Nodes);
            editor.Dispose();

            // An attribute that does not convert is skipped alone; a step stored without an ID
            // gets one of its own.
            File.WriteAllText(xml, File.ReadAllText(xml).Replace("Format=\"0\"", "Format=\"Bogus\"")
                .Replace("<LogicProcessWidget ID=\"0\"", "<LogicProcessWidget ID=\"5\"").Replace("<LogicProcessWidget ID=\"1\"", "<LogicProcessWidget ID=\"-1\""));
            editor = Open(xml);
            Assert.Equal(before, Dump(Tree.Nodes));
            Assert.Contains("Speed", Tree.nodeHost.var_data_dic[2][1].Keys);
            // The step saved as 5 keeps that ID, and the one saved as -1 gets 6, the next after 5.
            Assert.Equal(new[] { 5, 6 }, Tree.lpTopNode.Nodes.Cast<LogicProcessNode>().Select(n => (int)n.LpID));
            Assert.Equal(2, Tree.nodeHost.lp_data_dic.Count);

            // Saving into a directory that does not exist throws; the directory is not created.
            Assert.ThrowsAny<Exception>(() => Tree.SaveToXmlFile(Path.Combine(dir, "missing", "project.xml")));
        }

        [Fact]
        public void ExportWritesTheTaggedBinaries()
        {
            BuildProject();
            // VarDicSort must succeed before Export. Export returns false and fills error on
            // failure, and the assert shows that text.
            Assert.True(Tree.nodeHost.VarDicSort());
            string error = "", path = dir;
            Assert.True(Tree.nodeHost.Export(ref path, ref error), error);

            byte[] mb = File.ReadAllBytes(Path.Combine(dir, "mb.bin"));
            // Each binary starts with an 8-byte ASCII tag.
            Assert.Equal("xrdmbv1\0", Encoding.ASCII.GetString(mb, 0, 8));
            // The last four bytes hold, as an Int32, the CRC16 of every byte before them.
            Assert.Equal(CRC.CRC16(mb, mb.Length - 4), BitConverter.ToInt32(mb, mb.Length - 4));
            // Blocks: the local variables, then ports 2 and 3.
            Assert.Equal(3, BitConverter.ToInt32(mb, 8));

            byte[] clp = File.ReadAllBytes(Path.Combine(dir, "clp.bin"));
            Assert.Equal("xrdmbl1\0", Encoding.ASCII.GetString(clp, 0, 8));
            Assert.Equal(1, BitConverter.ToInt32(clp, 8));
            // One record is counted at offset 8 and its length 36 at offset 12, so the file is a
            // 16-byte header plus 36 bytes.
            Assert.Equal(36, BitConverter.ToInt32(clp, 12));
            Assert.Equal(16 + 36, clp.Length);
            // No plp.bin is written for this project.
            Assert.False(File.Exists(Path.Combine(dir, "plp.bin")));

            byte[] lvm = File.ReadAllBytes(Path.Combine(dir, "lvm.bin"));
            Assert.Equal("xmamv1\0\0", Encoding.ASCII.GetString(lvm, 0, 8));
            Assert.Equal(3, BitConverter.ToInt32(lvm, 8));
            Assert.Equal(CRC.CRC16(lvm, lvm.Length - 4), BitConverter.ToInt32(lvm, lvm.Length - 4));
        }

        [Fact]
        public void ExportWritesFactorsStringsAndLocalSubVariablesAsSet()
        {
            BuildProject();
            var local = (VariableNode)Tree.varTopNode.localNode.Nodes[0];
            // field is a sub-variable of the local variable added by BuildProject.
            var field = (SubVariableNode)Do(local, () => Tree.AddNode(true));
            Tree.SelectedNode = Port(2).Nodes[0].Nodes[0];
            // The selection returns to Speed so that the factor 0.5 is set on it.
            Set("FactorEnable", BoolType.Yes);
            Set("Factor", 0.5f);
            // A second local variable is added and given string format, the Unicode charset and
            // default text AB.
            Do(Tree.varTopNode.localNode, () => Tree.AddNode());
            Set("Format", FormatType.String);
            Set("CharSet", CharSetType.Unicode);
            Set("DefaultString", "AB");

            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            string[] files = new string[2];
            try
            {
                foreach (int i in new[] { 0, 1 })
                {
                    // The binaries do not depend on the culture's decimal sign.
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(i == 0 ? "en-US" : "de-DE");
                    string path = Path.Combine(dir, i.ToString());
                    Directory.CreateDirectory(path);
                    string error = "";
                    Assert.True(Tree.nodeHost.VarDicSort());
                    Assert.True(Tree.nodeHost.Export(ref path, ref error), error);
                    // Each run's files, sorted by path, are joined as Base64 so the two runs
                    // compare as one string.
                    files[i] = string.Join("|", Directory.GetFiles(path).OrderBy(f => f).Select(f => Convert.ToBase64String(File.ReadAllBytes(f))));
                }
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            Assert.Equal(files[0], files[1]);

            // Every file is decoded as UTF-16, so AB stored with the Unicode charset is found in
            // one of them.
            string all = string.Concat(Directory.GetFiles(Path.Combine(dir, "0")).Select(f => Encoding.Unicode.GetString(File.ReadAllBytes(f))));
            Assert.Contains("AB", all);
            byte[] lvm = File.ReadAllBytes(Path.Combine(dir, "0", "lvm.bin"));
            // lvm.bin holds the local variable and sub-variable names joined by a slash, in
            // Encoding.Default.
            Assert.Contains(local.VarName + "/" + field.VarName, Encoding.Default.GetString(lvm));
        }

        [Fact]
        public void SvmCountsOnlyThePortsWhoseHeadsItWrites()
        {
            // Port 2 gets a variable; port 3 keeps only its first slave.
            Do(Port(2).Nodes[0], () => Tree.AddNode());
            string xml = Path.Combine(dir, "project.xml");
            // The project is saved and reopened before export, so the export runs on a loaded
            // tree.
            Tree.SaveToXmlFile(xml);
            editor.Dispose();
            editor = Open(xml);

            Assert.True(Tree.nodeHost.VarDicSort());
            string error = "", path = dir;
            Assert.True(Tree.nodeHost.Export(ref path, ref error), error);

            byte[] svm = File.ReadAllBytes(Path.Combine(dir, "svm.bin"));
            Assert.Equal(0, BitConverter.ToInt32(svm, 8));
            int ports = BitConverter.ToInt32(svm, 12);
            // Port 3, with no variables, gets no head. Heads take 12 bytes each, so with one head
            // the data offset read at 32 is 12 × 1 = 12.
            Assert.Equal(1, ports);
            // The one head written: port index 1 (port 2), one slave, its data just past the heads.
            Assert.Equal(new[] { 1, 1, 12 * ports }, new[] { 24, 28, 32 }.Select(at => BitConverter.ToInt32(svm, at)));
        }

        [Fact]
        public void AScreenOptimizedPortMapsOnlyTheVariablesOfEachScreen()
        {
            // Speed at address 10 and a second variable at 100 go under port 2's first slave, and
            // screen optimizing is then enabled on port 2.
            var slave = Port(2).Nodes[0];
            Do(slave, () => Tree.AddNode());
            Set("VariableName", "Speed");
            Set("VariableAddress", (ushort)10);
            var other = Do(slave, () => Tree.AddNode());
            Set("VariableAddress", (ushort)100);
            Tree.SelectedNode = Port(2);
            Set("ScreenOptimize", DisableEnableType.Enable);
            Do(Tree.lpTopNode, () => Tree.AddNode());
            // The step ties Speed on port 2, slave 1 to screen 3, leaving the variable at 100 on
            // no screen.
            Set("VariableInfo", new VarInfo("Speed", 2, 1));
            Set("ScreenID", (ushort)3);

            var sizes = new long[2];
            foreach (int i in new[] { 0, 1 })
            {
                // The variable tied to no screen is left out of the screen's map.
                if (i == 1) Do(other, () => Tree.RemoveNode());
                string error = "", path = dir;
                Assert.True(Tree.nodeHost.VarDicSort());
                Assert.True(Tree.nodeHost.Export(ref path, ref error), error);
                // Both passes export into the same directory, so svm.bin is overwritten and its
                // size read fresh each time.
                sizes[i] = new FileInfo(Path.Combine(dir, "svm.bin")).Length;
            }
            // Equal sizes show the removed variable added nothing to svm.bin.
            Assert.Equal(sizes[1], sizes[0]);
        }

        [Fact]
        public void ClearAllEmptiesTheTreeAfterConfirmation()
        {
            BuildProject();
            // The handler asks for confirmation, and the callback answers Yes on the one dialog
            // shown.
            var shown = UiHelper.AnswerDialogs(() => UiHelper.Call(editor, "ClearAll_Click", editor, EventArgs.Empty), f => f.DialogResult = DialogResult.Yes);
            Assert.Single(shown);
            Assert.Empty(Tree.lpTopNode.Nodes);
            Assert.Empty(Tree.varTopNode.localNode.Nodes);
            // Slave nodes stay under each port but are emptied.
            Assert.All(Tree.varTopNode.portNodes, p => Assert.All(p.Nodes.Cast<TreeNode>(), s => Assert.Empty(s.Nodes)));
            // Passes when either the name library is empty or every slave's variable dictionary
            // is.
            Assert.True(ModbusEditor.NameLibIsEmpty() || Tree.nodeHost.var_data_dic.All(p => p.Value.All(s => s.Value.Count == 0)));
            Assert.Empty(Tree.nodeHost.lp_data_dic);
        }
    }
}
