/*
 * Exercises the ComPortManager port dialog and a few small Extension helpers through xUnit. Each
 * test gets a fresh manager and reaches its private controls and click handlers by name through
 * UiHelper, ticking panels and setting combo boxes as a user would. Much of what is checked lives
 * in static members of ComPortManager: port labels, the settings text and the Modbus port ids.
 * Results therefore depend on which manager instance last changed that state, and a later manager
 * can overwrite what an earlier one set. The last tests cover the device-choice dialog, the ID and
 * name services, and the CRC routine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Extension;
using Xunit;

namespace Suite.Tests
{
    public class ExtensionTests : IDisposable
    {
        /// <summary>
        /// Field initializers run in declaration order, so UiHelper.BesideHost is called for
        /// port.sys before the ComPortManager below is constructed.
        /// </summary>
        readonly IDisposable portSys = UiHelper.BesideHost("Resources/SystemFiles/port.sys");
        readonly ComPortManager manager = new ComPortManager();

        /// <summary>
        /// Disposes the manager first and the port.sys handle last, the reverse of the order in
        /// which they were created.
        /// </summary>
        public void Dispose()
        {
            manager.Dispose();
            portSys.Dispose();
        }

        /// <summary>
        /// Finds the inner GroupBox of the private portSelectGroup whose caption equals the label.
        /// Single throws when no panel, or more than one, carries that caption.
        /// </summary>
        GroupBox PanelOf(string label) =>
            UiHelper.Field<GroupBox>(manager, "portSelectGroup").Controls.OfType<GroupBox>().Single(g => g.Text == label);

        static T In<T>(object owner, string name) => UiHelper.Field<T>(owner, name);

        /// <summary>Ticks a port's panel and sets its protocol, as the user does.</summary>
        void Tick(string label, int protocol)
        {
            var panel = PanelOf(label);
            In<CheckBox>(panel, "selectCheckBox").Checked = true;
            In<ComboBox>(panel, "protocolComboBox").SelectedIndex = protocol;
        }

        /// <summary>
        /// Invokes the private OK handler directly, so the dialog is never shown and no message
        /// loop is needed for its DialogResult to be checked.
        /// </summary>
        void Ok() => UiHelper.Call(manager, "OkButton_Click", manager, EventArgs.Empty);

        [Fact]
        public void DialogShowsAPanelPerPortAndATickedModbusPortIsAModbusPort()
        {
            // Panels come in the dialog's control order. The fifth is a PortItems_CAN, not a
            // serial panel.
            var panels = UiHelper.Field<GroupBox>(manager, "portSelectGroup").Controls.OfType<GroupBox>().ToList();
            Assert.Equal(new[] { "1-RS232", "2-RS232", "3-RS485", "4-RS485", "5-CAN" }, panels.Select(p => p.Text));
            Assert.IsType<PortItems_CAN>(panels[4]);
            // The combined label is the panel captions joined by underscores.
            Assert.Equal("1-RS232_2-RS232_3-RS485_4-RS485_5-CAN", ComPortManager.GetPortsLabel());

            Tick("3-RS485", 0);
            Ok();
            Assert.Equal(DialogResult.OK, manager.DialogResult);
            // Only the port ticked with protocol index 0 becomes a Modbus port.
            Assert.Equal(new ushort[] { 3 }, manager.GetMbPorts());
            Assert.True(ComPortManager.IsValidMbPort(3));
            Assert.False(ComPortManager.IsValidMbPort(1));
            // The selected labels include port 1, which this test never ticks, while the selected
            // ids hold only port 3, so the two lists are not the same set.
            Assert.Equal(new[] { "1-RS232", "3-RS485" }, manager.GetSelectedPortLabels());
            Assert.Equal(new ushort[] { 3 }, manager.GetSelectedPortIds());
            Assert.True(manager.showPortSelector);
            Assert.True(manager.modbusEnable);
            Assert.Equal(new ushort[] { 3 }, ComPortManager.GetMbPortIds());
            Assert.Equal("3-RS485", ComPortManager.TryGetPortLabel(3));
        }

        [Fact]
        public void SettingsTextRestoresSerialAndCanSettings()
        {
            Tick("2-RS232", 0);
            In<ComboBox>(PanelOf("2-RS232"), "baudrateComboBox").SelectedItem = "9600";
            In<ComboBox>(PanelOf("2-RS232"), "portNameComboBox").Text = "COM7";
            Tick("5-CAN", 0);
            In<ComboBox>(PanelOf("5-CAN"), "baudrateComboBox").SelectedItem = "500kbps";
            In<TextBox>(PanelOf("5-CAN"), "maskTextBox").Text = "FF00";
            // The static text is read right after the edits, without OK, so ticking and editing a
            // panel updates it at once. Port 2 shows as ticked, name, baud and protocol. The CAN
            // mask typed as hex FF00 appears as decimal 65280 (15×4096 + 15×256), and 500kbps is
            // stored as 500.
            string text = ComPortManager.GetPortLabelStr();
            Assert.Contains("1,COM7,9600,0", text);
            Assert.Contains("1,0,0,0,500,0,0,65280,0", text);

            using (var again = new ComPortManager())
            {
                // Constructing another manager changes the static settings text, so the equality
                // after UpdatePorts shows the text was rebuilt from the parsed string alone.
                Assert.NotEqual(text, ComPortManager.GetPortLabelStr());
                // A line without a comma is skipped; the others fill the ports in order.
                again.UpdatePorts("garbage_" + text);
                Assert.Equal(text, ComPortManager.GetPortLabelStr());
                // Index 0 of the serial panels is port 1, so ElementAt(1) is port 2, whose baud
                // box reads back 9600.
                Assert.Equal("9600", In<ComboBox>(again.Controls.OfType<GroupBox>().Single().Controls.OfType<PortItems_RS>().ElementAt(1), "baudrateComboBox").Text);
                // Ports 2 and 5, both restored with protocol 0, are the Modbus ports. The order
                // GetMbPorts returns is not relied on, hence the sort.
                Assert.Equal(new ushort[] { 2, 5 }, again.GetMbPorts().OrderBy(p => p));
            }
        }

        [Fact]
        public void MbPortChangedReportsRemovedAndAddedPorts()
        {
            Tick("2-RS232", 0);
            Tick("3-RS485", 0);
            // Against the earlier set {1, 2} and the current Modbus ports {2, 3}, port 1 is
            // reported removed and port 3 added. Port 2 is in both sets and appears in neither
            // list.
            Assert.True(manager.MbPortChanged(new HashSet<ushort> { 1, 2 }, out var removed, out var added));
            Assert.Equal(new ushort[] { 1 }, removed);
            Assert.Equal(new ushort[] { 3 }, added);

            // From an empty earlier set, every current Modbus port counts as added and the method
            // still reports a change.
            Assert.True(manager.MbPortChanged(new HashSet<ushort>(), out removed, out added));
            Assert.Equal(new ushort[] { 2, 3 }, added.OrderBy(p => p));
        }

        [Fact]
        public void WriteToIniWritesTheTickedPorts()
        {
            // GetTempFileName creates the file, so WriteToIni writes into an existing empty file
            // under the section name Ports.
            string ini = Path.GetTempFileName();
            Tick("3-RS485", 0);
            Tick("5-CAN", 1);
            In<ComboBox>(PanelOf("5-CAN"), "baudrateComboBox").SelectedItem = "250kbps";
            // The dictionary, keyed by port id, supplies a protocol line for port 3 only.
            manager.WriteToIni("Ports", ini, new Dictionary<ushort, string> { { 3, "0,1,200,10,100,64,0,0" } });
            string[] lines = File.ReadAllLines(ini);
            File.Delete(ini);
            Assert.Equal("[Ports]", lines[0]);
            // Serial keys use the port id minus one, so port 1 is COM0 and port 3 is COM2. Each
            // CommParams line ends with the baud and the protocol index: 1 for port 1 here, and 0
            // for the Modbus-ticked port 3.
            Assert.Contains(lines, l => l.StartsWith("COM0_CommParams=") && l.EndsWith(",115200,1"));
            Assert.Contains(lines, l => l.StartsWith("COM2_CommParams=") && l.EndsWith(",115200,0"));
            // The protocol string given for port 3 is written verbatim under COM2.
            Assert.Contains("COM2_Protocol=0,1,200,10,100,64,0,0", lines);
            // The count is 3, matching the ports written: 1, 3 and 5.
            Assert.Contains("COM_Count=3", lines);
            // CAN port 5 is CAN4. Its 250kbps is written as 250, the untouched mask as 4294967295
            // (all 32 bits set), and the protocol 1 chosen in Tick comes last.
            Assert.Contains("CAN4_CommParams=0,0,0,250,0,0,4294967295,1", lines);
            // Unticked ports 2 and 4 get no lines at all.
            Assert.DoesNotContain(lines, l => l.StartsWith("COM1_") || l.StartsWith("COM3_"));
        }

        [Fact]
        public void APortNameAnotherTickedPortUsesIsRefused()
        {
            Tick("5-CAN", 0);
            Tick("2-RS232", 1);
            // Port 2 claims COM8 before port 1 tries the same name.
            In<ComboBox>(PanelOf("2-RS232"), "portNameComboBox").Text = "COM8";
            var name = In<ComboBox>(PanelOf("1-RS232"), "portNameComboBox");
            string before = name.Text;
            // Assigning the text triggers the panel's own check. The one dialog it shows names
            // COM8, and the box falls back to its former text.
            var shown = UiHelper.AnswerDialogs(() => name.Text = "COM8");
            Assert.Contains("COM8", Assert.Single(shown));
            Assert.Equal(before, name.Text);
            // The first underscore-separated entry of the settings text belongs to port 1 and
            // still lacks COM8.
            Assert.DoesNotContain("COM8", ComPortManager.GetPortLabelStr().Split('_')[0]);
        }

        [Fact]
        public void DeviceSelectDialogGivesTheChosenLabelOrNothingAfterClear()
        {
            var labels = new List<string> { "1-RS232", "2-RS232", "3-RS485" };
            using (var dialog = new DeviceSelectDialog(labels, "2-RS232"))
            {
                // The PortCheckBox controls follow the label order, and the box for the label
                // passed in starts ticked.
                var boxes = dialog.Controls.OfType<PortCheckBox>().ToList();
                Assert.True(boxes[1].Checked);
                // Ticking another box unticks the first, so at most one label is chosen.
                boxes[2].Checked = true;
                Assert.False(boxes[1].Checked);
                UiHelper.Call(dialog, "OkButton_Click", dialog, EventArgs.Empty);
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
                Assert.Equal("3-RS485", dialog.GetSelectPortLabel());
            }
            using (var dialog = new DeviceSelectDialog(labels, "2-RS232"))
            {
                // ApplyResource sets the window title text.
                dialog.ApplyResource();
                Assert.Equal("Device Select", dialog.Text);
                // Clear ends the dialog with OK yet leaves an empty label, so callers must check
                // the label and not only the result.
                UiHelper.Call(dialog, "Btn_clear_Click", dialog, EventArgs.Empty);
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
                Assert.Equal("", dialog.GetSelectPortLabel());
            }
        }

        [Fact]
        public void IdsStartAtTheMinimumAndBadNamesAreRefused()
        {
            // IDs start at the given minimum and rise by one per call: 200, then 201.
            var ids = new IDService(200);
            Assert.Equal(200, ids.GetNewID());
            Assert.Equal(201, ids.GetNewID());

            var names = new NameService();
            Assert.True(names.AddName("Var1"));
            // ValidateName returns quietly for an unused name. It throws ArgumentException for a
            // name already added, an empty name, or one holding a space.
            names.ValidateName("Var2");
            Assert.Throws<ArgumentException>(() => names.ValidateName("Var1"));
            Assert.Throws<ArgumentException>(() => names.ValidateName(""));
            Assert.Throws<ArgumentException>(() => names.ValidateName("a b"));
        }

        [Fact]
        public void Crc16IsTheModbusCrc()
        {
            // The ASCII bytes of "123456789" give 0x4B37. Over zero bytes nothing is folded in, so
            // the result is the starting register value 0xFFFF.
            byte[] check = System.Text.Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(0x4B37, CRC.CRC16(check, check.Length));
            Assert.Equal(0xFFFF, CRC.CRC16(check, 0));
        }
    }
}
