/*
 * A WinForms user control that builds one serial command to set the values of several display
 * controls on a screen, shows it as text, and sends it. On load it fills a grid with 30 blank rows
 * and hooks the control-type list, Unicode box, grid edits and screen number to one handler that
 * writes the command into the shared mInstruction. The send button runs that handler again before
 * sending, so the frame sent reflects the current inputs.
 */
namespace serialport
{
    using System;
    using System.Windows.Forms;

    public class UpdateMultipleControlsValue : UserControl
    {
        /// <summary>
        /// Command being built; written by the change handler and read by the send button.
        /// </summary>
        private InstructionFormat mInstruction;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox2;
        private ComboBox ControlTypeComboBox;
        private DataGridView updateDataGridView;
        private CheckBox UnicodeCheckBox;
        private System.Windows.Forms.Button SendButton;
        private TextBox InstructionTextBox;
        private NumericUpDown ScreenNumUpDown;
        private Label label7;
        private Label label6;
        private Label label5;
        private DataGridViewTextBoxColumn ControlId;
        private DataGridViewTextBoxColumn Value;

        /// <summary>
        /// The order must match the combo box items, because SelectedIndex is cast straight to this
        /// enum.
        /// </summary>
        private enum UpdateControlSelect
        {
            TextDisplay, MeterProgressSlider, Button, IconFile
        }

        public UpdateMultipleControlsValue()
        {
            InitializeComponent();
        }

        private void UpdateMultipleControlsValue_Load(object sender, EventArgs e)
        {
            // The grid disallows user-added rows, so these 30 rows are the only entries available.
            for (int i = 0; i < 30; i++)
            {
                DataGridViewRow row = new DataGridViewRow();
                updateDataGridView.Rows.Add(row);
            }

            mInstruction = new InstructionFormat();

            // Handlers are attached only after mInstruction exists, because they use it; setting
            // SelectedIndex afterwards fires the handler once to show the first frame.
            ControlTypeComboBox.SelectedIndexChanged += new EventHandler(UpdateMultipleControlsValue_ValueChanged);
            UnicodeCheckBox.CheckedChanged += new EventHandler(UpdateMultipleControlsValue_ValueChanged);
            updateDataGridView.CellEndEdit += new DataGridViewCellEventHandler(UpdateMultipleControlsValue_ValueChanged);
            ScreenNumUpDown.ValueChanged += new EventHandler(UpdateMultipleControlsValue_ValueChanged);

            ControlTypeComboBox.SelectedIndex = 0;
        }

        private void UpdateMultipleControlsValue_ValueChanged(object sender, EventArgs e)
        {
            // 0:文本显示 1:仪表/进度条/滑块 2:按钮 3:图标
            UpdateControlSelect updateControlSelect = (UpdateControlSelect)(ControlTypeComboBox.SelectedIndex);
            // Layout: command word 0xB112, screen ID, then for each filled row a control ID, a
            // data length and the data.
            mInstruction.AppendInstruction(0xB112);
            mInstruction.AppendUshortByte(ScreenNumUpDown.Value);
            ushort controlID;
            for (int i = 0; i < updateDataGridView.Rows.Count; i++)
            {
                // Rows with an empty ID cell are skipped; a non-numeric ID fails TryParse and is
                // still written as 0.
                if (Convert.ToString(updateDataGridView.Rows[i].Cells[0].Value) != string.Empty)
                {
                    ushort.TryParse(Convert.ToString(updateDataGridView.Rows[i].Cells[0].Value), out controlID);//获取控件ID
                    mInstruction.AppendUshortByte(controlID);

                    switch (updateControlSelect)
                    {
                        case UpdateControlSelect.TextDisplay://文本显示
                            if (UnicodeCheckBox.Checked)
                            {
                                char[] s = Convert.ToString(updateDataGridView.Rows[i].Cells[1].Value).ToCharArray();
                                // The length counts bytes, two per char, so "AB" gives 4.
                                mInstruction.AppendUshortByte(s.Length * 2);
                                for (int z = 0; z < s.Length; z++)
                                {
                                    byte[] charBytes = System.Text.Encoding.Unicode.GetBytes(s[z].ToString());
                                    // Encoding.Unicode yields little-endian bytes; adding byte 1
                                    // before byte 0 writes each char big-endian, e.g. 'A' becomes
                                    // 0x00 0x41.
                                    mInstruction.Instruction.Add(charBytes[1]);
                                    mInstruction.Instruction.Add(charBytes[0]);
                                }
                            }
                            else {
                                // Uses the system ANSI code page, and the length written is the
                                // encoded byte count, not the char count.
                                byte[] b = System.Text.Encoding.Default.GetBytes(Convert.ToString(updateDataGridView.Rows[i].Cells[1].Value));
                                mInstruction.AppendUshortByte(b.Length);
                                foreach (byte c in b)
                                {
                                    mInstruction.AppendOneByte(c);
                                }
                            }
                            break;

                        case UpdateControlSelect.MeterProgressSlider://仪表/进度条/滑块
                            // Value is a fixed 4-byte uint; text that fails to parse is sent as 0.
                            mInstruction.AppendUshortByte(4);
                            uint data;
                            uint.TryParse(Convert.ToString(updateDataGridView.Rows[i].Cells[1].Value), out data);
                            mInstruction.AppendUintByte(data);
                            break;

                        case UpdateControlSelect.Button://按钮
                            // One-byte state; text that does not parse as a byte, such as 300, is
                            // sent as 0.
                            mInstruction.AppendUshortByte(1);
                            byte States;
                            byte.TryParse(Convert.ToString(updateDataGridView.Rows[i].Cells[1].Value), out States);
                            mInstruction.AppendOneByte(States);
                            break;

                        case UpdateControlSelect.IconFile://图标
                            // Icon value is a 2-byte ushort; unparsable text becomes 0.
                            mInstruction.AppendUshortByte(2);
                            ushort iconFile;
                            ushort.TryParse(Convert.ToString(updateDataGridView.Rows[i].Cells[1].Value), out iconFile);
                            mInstruction.AppendUshortByte(iconFile);
                            break;
                    }
                }
            }

            // Only Unicode text commands get two trailing zero bytes, added once after all rows.
            if (updateControlSelect == UpdateControlSelect.TextDisplay)
            {
                if (UnicodeCheckBox.Checked)
                {
                    mInstruction.Instruction.Add(0x00);
                    mInstruction.Instruction.Add(0x00);
                }
            }
            InstructionTextBox.Text = mInstruction.showTextBoxStr();
        }

        private void SendButton_Click(object sender, EventArgs e)
        {
            // Rebuilds the command so the bytes sent match the inputs at the moment of sending.
            UpdateMultipleControlsValue_ValueChanged(sender, e);
            SerialCommand.SendByteData(mInstruction);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ScreenNumUpDown is capped at 65535 here, so its value fits the ushort written to the
        /// command.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.ControlTypeComboBox = new System.Windows.Forms.ComboBox();
            this.updateDataGridView = new System.Windows.Forms.DataGridView();
            this.UnicodeCheckBox = new System.Windows.Forms.CheckBox();
            this.SendButton = new System.Windows.Forms.Button();
            this.InstructionTextBox = new System.Windows.Forms.TextBox();
            this.ScreenNumUpDown = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.ControlId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Value = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.updateDataGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ScreenNumUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.ControlTypeComboBox);
            this.groupBox2.Controls.Add(this.updateDataGridView);
            this.groupBox2.Controls.Add(this.UnicodeCheckBox);
            this.groupBox2.Controls.Add(this.SendButton);
            this.groupBox2.Controls.Add(this.InstructionTextBox);
            this.groupBox2.Controls.Add(this.ScreenNumUpDown);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Location = new System.Drawing.Point(13, 13);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(599, 260);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "更新多个控件数值";
            // 
            // ControlTypeComboBox
            // 
            this.ControlTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ControlTypeComboBox.FormattingEnabled = true;
            this.ControlTypeComboBox.Items.AddRange(new object[] {
            "文本控件",
            "仪表/进度条/滑块控件",
            "按钮控件",
            "图标控件"});
            this.ControlTypeComboBox.Location = new System.Drawing.Point(282, 25);
            this.ControlTypeComboBox.Name = "ControlTypeComboBox";
            this.ControlTypeComboBox.Size = new System.Drawing.Size(143, 20);
            this.ControlTypeComboBox.TabIndex = 15;
            // 
            // updateDataGridView
            // 
            this.updateDataGridView.AllowUserToAddRows = false;
            this.updateDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.updateDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ControlId,
            this.Value});
            this.updateDataGridView.Location = new System.Drawing.Point(31, 50);
            this.updateDataGridView.Name = "updateDataGridView";
            this.updateDataGridView.RowHeadersVisible = false;
            this.updateDataGridView.RowTemplate.Height = 23;
            this.updateDataGridView.Size = new System.Drawing.Size(495, 150);
            this.updateDataGridView.TabIndex = 14;
            // 
            // UnicodeCheckBox
            // 
            this.UnicodeCheckBox.AutoSize = true;
            this.UnicodeCheckBox.Location = new System.Drawing.Point(458, 27);
            this.UnicodeCheckBox.Name = "UnicodeCheckBox";
            this.UnicodeCheckBox.Size = new System.Drawing.Size(66, 16);
            this.UnicodeCheckBox.TabIndex = 13;
            this.UnicodeCheckBox.Text = "Unicode";
            this.UnicodeCheckBox.UseVisualStyleBackColor = true;
            // 
            // SendButton
            // 
            this.SendButton.Location = new System.Drawing.Point(532, 203);
            this.SendButton.Name = "SendButton";
            this.SendButton.Size = new System.Drawing.Size(63, 23);
            this.SendButton.TabIndex = 12;
            this.SendButton.Text = "发送";
            this.SendButton.UseVisualStyleBackColor = true;
            this.SendButton.Click += new System.EventHandler(this.SendButton_Click);
            // 
            // InstructionTextBox
            // 
            this.InstructionTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.InstructionTextBox.Location = new System.Drawing.Point(76, 204);
            this.InstructionTextBox.Name = "InstructionTextBox";
            this.InstructionTextBox.ReadOnly = true;
            this.InstructionTextBox.Size = new System.Drawing.Size(450, 21);
            this.InstructionTextBox.TabIndex = 9;
            // 
            // ScreenNumUpDown
            // 
            this.ScreenNumUpDown.Location = new System.Drawing.Point(76, 25);
            this.ScreenNumUpDown.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.ScreenNumUpDown.Name = "ScreenNumUpDown";
            this.ScreenNumUpDown.Size = new System.Drawing.Size(90, 21);
            this.ScreenNumUpDown.TabIndex = 7;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(29, 208);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(41, 12);
            this.label7.TabIndex = 4;
            this.label7.Text = "指  令";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(235, 29);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(41, 12);
            this.label6.TabIndex = 3;
            this.label6.Text = "控件ID";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(27, 29);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(41, 12);
            this.label5.TabIndex = 2;
            this.label5.Text = "画面ID";
            // 
            // ControlId
            // 
            this.ControlId.HeaderText = "控件ID";
            this.ControlId.Name = "ControlId";
            this.ControlId.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.ControlId.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ControlId.Width = 80;
            // 
            // Value
            // 
            this.Value.HeaderText = "值";
            this.Value.Name = "Value";
            this.Value.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Value.Width = 410;
            // 
            // UpdateMultipleControlsValue
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Name = "UpdateMultipleControlsValue";
            this.Size = new System.Drawing.Size(640, 720);
            this.Load += new System.EventHandler(this.UpdateMultipleControlsValue_Load);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.updateDataGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ScreenNumUpDown)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
