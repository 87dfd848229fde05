/*
 * Shows a timestamped log of the instructions sent and received on a serial port, and a button for
 * opening or closing the port. The window does not open the port itself: a button click raises
 * switch_port_status2, and the owner reports the result back through Update_port_btn_status.
 * Callers turn bytes into log text with Cmd_bytes_to_str and pass it to AddLine_Tx or AddLine_Rx.
 */
namespace serialport
{
    using System;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// 指令窗口: the sent and received instructions in hex, and a button that opens or closes the
    /// port.
    /// </summary>
    public class CommandWindow : Form
    {
        public delegate void SwitchPortStatusHandler();
        /// <summary>
        /// Raised on every button click; the subscriber decides whether to open or close the port.
        /// </summary>
        public event SwitchPortStatusHandler switch_port_status2;

        private System.ComponentModel.IContainer components = null;
        private TextBox LogTextBox;
        private System.Windows.Forms.Button PortButton;

        public CommandWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Upper-case two-digit hex joined by single spaces, e.g. "0A FF 01".
        /// </summary>
        public static string Cmd_bytes_to_str(byte[] bytes)
        {
            // Reserves three characters per byte, two hex digits and a space; an empty array
            // returns "".
            StringBuilder str = new StringBuilder(bytes.Length * 3);
            foreach (byte b in bytes)
            {
                if (str.Length > 0)
                    str.Append(' ');
                str.Append(b.ToString("X2"));
            }
            return str.ToString();
        }

        public void Update_port_btn_status(bool opened)
        {
            // The button shows the action available next: 关闭串口 while the port is open, 打开串口 while
            // it is closed.
            PortButton.Text = opened ? "关闭串口" : "打开串口";
        }

        /// <summary>
        /// Received data arrives on the port's thread, so the line is added on the UI thread.
        /// </summary>
        public void AddLine_Rx(string cmd)
        {
            if (InvokeRequired)
                BeginInvoke(new Action<string>(AddLine_Rx), cmd);
            else
                AddLine("Rx: " + cmd);
        }

        public void AddLine_Tx(string cmd)
        {
            // This path does no thread switch, so it must be called on the UI thread.
            AddLine("Tx: " + cmd);
        }

        private void AddLine(string line)
        {
            // For example: "14:03:07.125  Tx: 01 03".
            LogTextBox.AppendText(DateTime.Now.ToString("HH:mm:ss.fff") + "  " + line + Environment.NewLine);
        }

        private void PortButton_Click(object sender, EventArgs e)
        {
            // With no subscriber a click does nothing.
            switch_port_status2?.Invoke();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.LogTextBox = new TextBox();
            this.PortButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LogTextBox
            // 
            this.LogTextBox.Location = new System.Drawing.Point(12, 12);
            this.LogTextBox.Multiline = true;
            this.LogTextBox.ReadOnly = true;
            this.LogTextBox.ScrollBars = ScrollBars.Vertical;
            this.LogTextBox.Size = new System.Drawing.Size(560, 360);
            this.LogTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // 
            // PortButton
            // 
            this.PortButton.Location = new System.Drawing.Point(492, 382);
            this.PortButton.Size = new System.Drawing.Size(80, 25);
            this.PortButton.Text = "打开串口";
            this.PortButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.PortButton.UseVisualStyleBackColor = true;
            this.PortButton.Click += new EventHandler(this.PortButton_Click);
            // 
            // CommandWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 417);
            this.Controls.Add(this.LogTextBox);
            this.Controls.Add(this.PortButton);
            this.Name = "CommandWindow";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "指令窗口";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
