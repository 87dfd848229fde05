/*
 * Runs the serialport MainWindow against a script-driven panel on /dev/ttyUSB74 and checks what
 * reaches the device and what the window shows. Each test creates the Panel first and clears the
 * static handler and command window left by earlier windows. It then opens the window with the
 * panel's port and serial settings as arguments. Pages are the single control in the right pane of
 * splitContainer1, changed by selecting tree nodes. Buttons are clicked and the message loop
 * pumped, so sends finish before the panel's log is read. The last test reruns the entry point to
 * check that a second copy leaves the first alone.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using serialport;
using Xunit;
using FormsButton = System.Windows.Forms.Button;

namespace Suite.Tests
{
    public class SerialportTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the panel's device exists before
        /// MainWindow opens it.
        /// </summary>
        readonly Panel panel = new Panel(74);
        readonly MainWindow window;

        public SerialportTests()
        {
            UiHelper.ForgetEarlierCopies();
            // Earlier windows of this process leave their handlers and command window behind.
            SerialCommand.cmd_sended = null;
            MainWindow.cmd_window = null;
            window = new MainWindow(new[] { panel.Port, "115200", "8", "None", "One" });
            window.Show();
            // The 200 ms pump lets the shown window open the port before a test starts.
            UiHelper.Pump(200);
        }

        public void Dispose()
        {
            // The window is closed before the panel stops, so the port is released first.
            window.Close();
            panel.Dispose();
        }

        /// <summary>
        /// Single throws if the pane holds no page or several, so selecting a node must replace the
        /// page.
        /// </summary>
        Control Page => UiHelper.Field<SplitContainer>(window, "splitContainer1").Panel2.Controls.Cast<Control>().Single();

        T In<T>(object owner, string name) => UiHelper.Field<T>(owner, name);

        static void Click(FormsButton button)
        {
            // PerformClick runs the handler, and 400 ms of pumping then lets queued UI work and
            // the write complete.
            button.PerformClick();
            UiHelper.Pump(400);
        }

        void Open(params int[] path)
        {
            var tree = In<TreeView>(window, "item_treeView");
            TreeNode node = tree.Nodes[path[0]];
            // Each number indexes one tree level: Open(4, 1) picks the second child of the fifth
            // top node.
            for (int i = 1; i < path.Length; i++) node = node.Nodes[path[i]];
            tree.SelectedNode = node;
            UiHelper.Pump(100);
        }

        /// <summary>
        /// The static command window's log, which is null until the command window button has
        /// created that window.
        /// </summary>
        string CommandLog => In<TextBox>(MainWindow.cmd_window, "LogTextBox").Text;

        [Fact]
        public void StartOpensThePortOfTheArgumentsOnTheCustomDebugPage()
        {
            Assert.IsType<Instruction>(Page);
            Assert.True(In<SerialCommand>(window, "serialCmd").PortOpened);
            // The title carries the connection state and the port path.
            Assert.Equal("指令助手 - 串口已连接 - " + panel.Port, window.Text);
            Assert.Equal("关闭串口", In<FormsButton>(Page, "ConnectButton").Text);
            // Closing the window also closes the port.
            window.Close();
            Assert.False(In<SerialCommand>(window, "serialCmd").PortOpened);
        }

        [Fact]
        public void ConnectButtonsAndPortChoiceSwitchThePort()
        {
            var connect = In<FormsButton>(Page, "ConnectButton");
            // Clicking connect while the port is open closes it.
            Click(connect);
            Assert.Equal("指令助手 - 串口未连接 - " + panel.Port, window.Text);
            Assert.Equal("打开串口", connect.Text);
            Assert.False(In<SerialCommand>(window, "serialCmd").PortOpened);

            Click(In<FormsButton>(Page, "CmdWindowButton"));
            Assert.True(MainWindow.cmd_window.Visible);
            // The command window's port button opens the port again.
            Click(In<FormsButton>(MainWindow.cmd_window, "PortButton"));
            Assert.Equal("指令助手 - 串口已连接 - " + panel.Port, window.Text);
            Assert.Equal("关闭串口", In<FormsButton>(MainWindow.cmd_window, "PortButton").Text);

            using (var other = new Panel(75))
            {
                var ports = In<ComboBox>(Page, "PortComboBox");
                // Adding the second panel's device to the list and selecting it moves the
                // connection there.
                ports.Items.Add(other.Port);
                ports.SelectedItem = other.Port;
                UiHelper.Pump(200);
                Assert.Equal("指令助手 - 串口已连接 - " + other.Port, window.Text);
                In<TextBox>(Page, "InstructionTextBox").Text = "EE 02 FF FC FF FF";
                Click(In<FormsButton>(Page, "SendButton"));
                // The frame reaches only the newly chosen panel, and the first panel's log stays
                // empty.
                Assert.Equal("EE 02 FF FC FF FF\n", other.Frames);
                Assert.Equal("", panel.Frames);
                // Closing inside the using releases the port before panel 75 stops.
                window.Close();
            }
        }

        [Fact]
        public void CustomHexReachesThePanelAndTheCommandWindow()
        {
            Click(In<FormsButton>(Page, "CmdWindowButton"));
            var hex = In<TextBox>(Page, "InstructionTextBox");
            hex.Text = "ee01fffcffff";
            // The lower-case run is reformatted into upper-case pairs separated by spaces as it is
            // assigned.
            Assert.Equal("EE 01 FF FC FF FF", hex.Text);
            Click(In<FormsButton>(Page, "SendButton"));
            Assert.Equal("EE 01 FF FC FF FF\n", panel.Frames);
            // The command window logs each sent frame behind a Tx prefix.
            Assert.Contains("Tx: EE 01 FF FC FF FF", CommandLog);
        }

        [Fact]
        public void BadHexIsReportedAndNothingSent()
        {
            // G is not a hex digit, so the text cannot be parsed.
            In<TextBox>(Page, "InstructionTextBox").Text = "EE 0G";
            var shown = UiHelper.AnswerDialogs(() => Click(In<FormsButton>(Page, "SendButton")));
            Assert.Contains("指令格式错误", Assert.Single(shown));
            // Waits so that any late write would reach the log before it is checked.
            Thread.Sleep(200);
            Assert.Equal("", panel.Frames);
            Assert.DoesNotContain("Tx:", CommandLog);
        }

        [Fact]
        public void FlashWriteAndReadFramesReachThePanel()
        {
            Open(4, 1);
            var flash = Assert.IsType<Flash>(Page);
            Click(In<FormsButton>(flash, "WriteFlashInstructionButton"));
            Click(In<FormsButton>(flash, "ReadFlashInstructionButton"));
            string write = In<TextBox>(flash, "WriteFlashInstructionTextBox").Text.Trim();
            string read = In<TextBox>(flash, "ReadFlashTextBox").Text.Trim();
            Assert.Equal("EE 87 00 00 00 00 31 32 33 3A 3B 3C FF FC FF FF", write);
            Assert.Equal("EE 88 00 00 00 00 00 0A FF FC FF FF", read);
            // Both frames reach the panel in click order, each on its own line.
            Assert.Equal(write + "\n" + read + "\n", panel.Frames);
        }

        [Fact]
        public void FlashTakesTheHexDigitFAndRefusesPastedNonHexOrNonNumeric()
        {
            Open(4, 1);
            var flash = Assert.IsType<Flash>(Page);
            var data = In<TextBox>(flash, "WriteDataTextBox");
            var key = new KeyPressEventArgs('F');
            UiHelper.Call(flash, "WriteDataTextBox_KeyPress", data, key);
            // Handled stays false, so the filter lets F through as a hex digit.
            Assert.False(key.Handled);
            key = new KeyPressEventArgs('F');
            UiHelper.Call(flash, "AddressTextBox_KeyPress", In<TextBox>(flash, "StartAddressTextBox"), key);
            Assert.False(key.Handled);
            data.Text = "ff";
            // Data ff goes into the write frame as FF.
            Assert.Equal("EE 87 00 00 00 00 FF FF FC FF FF", In<TextBox>(flash, "WriteFlashInstructionTextBox").Text.Trim());

            // A paste goes past the address key filters: no frame is built from it, in either base.
            In<TextBox>(flash, "StartTextBox").Text = "12 ZZ";
            // No read frame is built from the pasted text.
            Assert.Equal("", In<TextBox>(flash, "ReadFlashTextBox").Text);
            var shown = UiHelper.AnswerDialogs(() => Click(In<FormsButton>(flash, "ReadFlashInstructionButton")));
            Assert.Contains("指令格式错误", Assert.Single(shown));
            In<RadioButton>(flash, "DecimalRadioButton").Checked = true;
            var address = In<TextBox>(flash, "StartAddressTextBox");
            address.Text = "ZZ 12";
            Assert.Equal("", In<TextBox>(flash, "WriteFlashInstructionTextBox").Text);
            address.Text = "12";
            // In decimal mode 12 becomes 0C in the frame, since 12 = 0x0C.
            Assert.Equal("EE 87 00 00 00 0C FF FF FC FF FF", In<TextBox>(flash, "WriteFlashInstructionTextBox").Text.Trim());

            // Data that cannot be parsed is refused when the write button is clicked.
            data.Text = "31 zz";
            shown = UiHelper.AnswerDialogs(() => Click(In<FormsButton>(flash, "WriteFlashInstructionButton")));
            Assert.Contains("指令格式错误", Assert.Single(shown));
            Thread.Sleep(200);
            // None of the refused input reached the panel.
            Assert.Equal("", panel.Frames);
        }

        [Fact]
        public void BatchUpdateFrameReachesThePanel()
        {
            Open(2, 19);
            var page = Assert.IsType<UpdateMultipleControlsValue>(Page);
            var grid = In<DataGridView>(page, "updateDataGridView");
            // The first row takes 1 and AB, and AB travels in the frame as its ASCII bytes 41 42.
            grid.Rows[0].Cells[0].Value = "1";
            grid.Rows[0].Cells[1].Value = "AB";
            Click(In<FormsButton>(page, "SendButton"));
            Assert.Equal("EE B1 12 00 00 00 01 00 02 41 42 FF FC FF FF", In<TextBox>(page, "InstructionTextBox").Text.Trim());
            Assert.Equal("EE B1 12 00 00 00 01 00 02 41 42 FF FC FF FF\n", panel.Frames);
        }

        [Fact]
        public void EveryTreeNodeOpensAPage()
        {
            var tree = In<TreeView>(window, "item_treeView");
            // Visits top nodes and their direct children only.
            foreach (TreeNode top in tree.Nodes)
                foreach (TreeNode node in new[] { top }.Concat(top.Nodes.Cast<TreeNode>()))
                {
                    tree.SelectedNode = node;
                    Assert.IsAssignableFrom<UserControl>(Page);
                }
        }

        [Fact]
        public void ASecondCopyExitsQuietly()
        {
            var main = typeof(MainWindow).Assembly.EntryPoint;
            int before = Application.OpenForms.Count;
            // Run with only the port path, the second copy opens no form, and the first window
            // keeps its port open.
            main.Invoke(null, new object[] { new[] { panel.Port } });
            Assert.Equal(before, Application.OpenForms.Count);
            Assert.True(In<SerialCommand>(window, "serialCmd").PortOpened);
        }
    }
}
