/*
 * Builds the serial debugging page as a user control: five settings boxes, buttons for connecting
 * and for the command window, and a text box whose hex text is sent on 发送. The control holds no
 * port. It reports clicks and port selection through its three events, and the owner reads the
 * chosen settings as a SerialPortTag. InitPortParas fills the boxes once the constructor has built
 * them, and the owner calls Update_connect_btn_status to keep the connect button's caption matched
 * to the port's state.
 */
namespace serialport
{
    using System;
    using System.IO.Ports;
    using System.Windows.Forms;

    /// <summary>
    /// 自定义调试: the port settings, connect/disconnect, the command window button and a custom
    /// hex instruction sent as typed.
    /// </summary>
    public class Instruction : UserControl
    {
        public delegate void SwitchPortStatusHandler();
        public delegate void CmdWindowEnableHandler(bool show_flag);
        public delegate void PortChangedHandler(string select_port_name);
        public event SwitchPortStatusHandler switch_port_status;
        public event CmdWindowEnableHandler cmd_window_enable;
        public event PortChangedHandler port_changed;

        /// <summary>
        /// Rates offered in the list; the baud box is editable, so other rates can be typed and
        /// reach SerialPortTag as text.
        /// </summary>
        private static readonly int[] baudrates = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200, 230400, 460800, 921600 };

        private System.ComponentModel.IContainer components = null;
        private GroupBox portGroupBox;
        private GroupBox sendGroupBox;
        private ComboBox PortComboBox;
        private ComboBox BaudComboBox;
        private ComboBox DataBitsComboBox;
        private ComboBox ParityComboBox;
        private ComboBox StopBitsComboBox;
        private System.Windows.Forms.Button ConnectButton;
        private System.Windows.Forms.Button CmdWindowButton;
        private TextBox InstructionTextBox;
        private System.Windows.Forms.Button SendButton;

        public Instruction()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the settings from the command line: port, baud rate, data bits, parity and stop
        /// bits, each optional. Runs before the events are attached and raises nothing.
        /// </summary>
        public void InitPortParas(string[] args)
        {
            // Gives null for a missing position or a null args array, so a command line with only
            // a port name leaves the later settings to SerialPortTag.
            string Arg(int i) => args != null && args.Length > i ? args[i] : null;

            PortComboBox.Items.Clear();
            // Only the port list is cleared here; the other four lists are appended to, so each
            // further call adds their items again.
            PortComboBox.Items.AddRange(SerialPort.GetPortNames());
            foreach (int baud in baudrates)
                BaudComboBox.Items.Add(baud.ToString());
            DataBitsComboBox.Items.AddRange(new object[] { "5", "6", "7", "8" });
            ParityComboBox.Items.AddRange(Enum.GetNames(typeof(Parity)));
            StopBitsComboBox.Items.AddRange(Enum.GetNames(typeof(StopBits)));

            // Missing or unreadable values take SerialPortTag's defaults.
            SerialPortTag tag = new SerialPortTag(Arg(0), Arg(1), Arg(2), Arg(3), Arg(4));
            // A port named on the command line is set as text even when it is not listed, which
            // the editable port box allows; otherwise the first listed port is taken, and with no
            // ports the box stays empty.
            if (tag.port_name != null)
                PortComboBox.Text = tag.port_name;
            else if (PortComboBox.Items.Count > 0)
                PortComboBox.SelectedIndex = 0;
            BaudComboBox.Text = tag.baudrate.ToString();
            DataBitsComboBox.Text = tag.data_bits.ToString();
            ParityComboBox.Text = tag.parity.ToString();
            StopBitsComboBox.Text = tag.stop_bits.ToString();
        }

        public void Update_connect_btn_status(bool opened)
        {
            ConnectButton.Text = opened ? "关闭串口" : "打开串口";
        }

        public SerialPortTag GetSerailPortInfo()
        {
            return new SerialPortTag(PortComboBox.Text, BaudComboBox.Text, DataBitsComboBox.Text, ParityComboBox.Text, StopBitsComboBox.Text);
        }

        private void PortComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            port_changed?.Invoke(PortComboBox.Text);
        }

        private void ConnectButton_Click(object sender, EventArgs e)
        {
            switch_port_status?.Invoke();
        }

        private void CmdWindowButton_Click(object sender, EventArgs e)
        {
            cmd_window_enable?.Invoke(true);
        }

        private void SendButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Only format, overflow and argument errors from parsing or sending become a
                // message box; any other exception goes on to the caller.
                SerialCommand.SendInstruction(InstructionTextBox.Text);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                MessageBox.Show("指令格式错误：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private static Label AddLabel(Control parent, string text, int x, int y)
        {
            Label label = new Label { Text = text, AutoSize = true, Location = new System.Drawing.Point(x, y + 4) };
            parent.Controls.Add(label);
            return label;
        }

        /// <summary>
        /// Places the five boxes in a grid of three columns, column i % 3 and row i / 3, each 55
        /// pixels right of its label; for the stop bits box, i = 4, this gives x = 210 and y = 60.
        /// </summary>
        private void InitializeComponent()
        {
            this.portGroupBox = new GroupBox();
            this.sendGroupBox = new GroupBox();
            this.PortComboBox = new ComboBox();
            this.BaudComboBox = new ComboBox();
            this.DataBitsComboBox = new ComboBox();
            this.ParityComboBox = new ComboBox();
            this.StopBitsComboBox = new ComboBox();
            this.ConnectButton = new System.Windows.Forms.Button();
            this.CmdWindowButton = new System.Windows.Forms.Button();
            this.InstructionTextBox = new TextBox();
            this.SendButton = new System.Windows.Forms.Button();
            this.portGroupBox.SuspendLayout();
            this.sendGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // portGroupBox
            // 
            this.portGroupBox.Location = new System.Drawing.Point(20, 20);
            this.portGroupBox.Size = new System.Drawing.Size(600, 130);
            this.portGroupBox.Text = "串口设置";
            ComboBox[] boxes = { PortComboBox, BaudComboBox, DataBitsComboBox, ParityComboBox, StopBitsComboBox };
            string[] names = { "串口", "波特率", "数据位", "校验位", "停止位" };
            for (int i = 0; i < boxes.Length; i++)
            {
                int x = 20 + (i % 3) * 190, y = 25 + (i / 3) * 35;
                AddLabel(this.portGroupBox, names[i], x, y);
                boxes[i].Location = new System.Drawing.Point(x + 55, y);
                boxes[i].Size = new System.Drawing.Size(110, 20);
                // The port and the baud rate may also be typed.
                boxes[i].DropDownStyle = i < 2 ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
                this.portGroupBox.Controls.Add(boxes[i]);
            }
            this.PortComboBox.SelectedIndexChanged += new EventHandler(this.PortComboBox_SelectedIndexChanged);
            // 
            // ConnectButton
            // 
            this.ConnectButton.Location = new System.Drawing.Point(400, 92);
            this.ConnectButton.Size = new System.Drawing.Size(80, 25);
            this.ConnectButton.Text = "打开串口";
            this.ConnectButton.UseVisualStyleBackColor = true;
            this.ConnectButton.Click += new EventHandler(this.ConnectButton_Click);
            this.portGroupBox.Controls.Add(this.ConnectButton);
            // 
            // CmdWindowButton
            // 
            this.CmdWindowButton.Location = new System.Drawing.Point(495, 92);
            this.CmdWindowButton.Size = new System.Drawing.Size(80, 25);
            this.CmdWindowButton.Text = "指令窗口";
            this.CmdWindowButton.UseVisualStyleBackColor = true;
            this.CmdWindowButton.Click += new EventHandler(this.CmdWindowButton_Click);
            this.portGroupBox.Controls.Add(this.CmdWindowButton);
            // 
            // sendGroupBox
            // 
            this.sendGroupBox.Location = new System.Drawing.Point(20, 170);
            this.sendGroupBox.Size = new System.Drawing.Size(600, 70);
            this.sendGroupBox.Text = "自定义指令（十六进制）";
            this.InstructionTextBox.Location = new System.Drawing.Point(20, 28);
            this.InstructionTextBox.Size = new System.Drawing.Size(470, 21);
            this.InstructionTextBox.TextChanged += new EventHandler(Flash.Input);
            this.sendGroupBox.Controls.Add(this.InstructionTextBox);
            this.SendButton.Location = new System.Drawing.Point(510, 26);
            this.SendButton.Size = new System.Drawing.Size(63, 23);
            this.SendButton.Text = "发送";
            this.SendButton.UseVisualStyleBackColor = true;
            this.SendButton.Click += new EventHandler(this.SendButton_Click);
            this.sendGroupBox.Controls.Add(this.SendButton);
            // 
            // Instruction
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.portGroupBox);
            this.Controls.Add(this.sendGroupBox);
            this.Name = "Instruction";
            this.Size = new System.Drawing.Size(650, 400);
            this.portGroupBox.ResumeLayout(false);
            this.portGroupBox.PerformLayout();
            this.sendGroupBox.ResumeLayout(false);
            this.sendGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
