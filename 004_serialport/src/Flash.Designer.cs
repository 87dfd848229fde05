namespace serialport
{
    partial class Flash
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.HexadecimalRadioButton = new System.Windows.Forms.RadioButton();
            this.DecimalRadioButton = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.ByteCountPanel = new System.Windows.Forms.Panel();
            this.BytesCountTextBox = new System.Windows.Forms.TextBox();
            this.WriteByteLabel = new System.Windows.Forms.Label();
            this.BytesCountLabel = new System.Windows.Forms.Label();
            this.SameDataCheckBox = new System.Windows.Forms.CheckBox();
            this.WriteDataTextBox = new System.Windows.Forms.TextBox();
            this.WriteFlashInstructionTextBox = new System.Windows.Forms.TextBox();
            this.StartAddressTextBox = new System.Windows.Forms.TextBox();
            this.WriteAddressLabel = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label11 = new System.Windows.Forms.Label();
            this.ReadFlashTextBox = new System.Windows.Forms.TextBox();
            this.LengthTextBox = new System.Windows.Forms.TextBox();
            this.StartTextBox = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.ReadAddressLabel = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.WriteFlashInstructionButton = new System.Windows.Forms.Button();
            this.ReadFlashInstructionButton = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.ByteCountPanel.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(23, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(161, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "以下编辑起始地址使用进制：";
            // 
            // HexadecimalRadioButton
            // 
            this.HexadecimalRadioButton.AutoSize = true;
            this.HexadecimalRadioButton.Location = new System.Drawing.Point(71, 52);
            this.HexadecimalRadioButton.Name = "HexadecimalRadioButton";
            this.HexadecimalRadioButton.Size = new System.Drawing.Size(71, 16);
            this.HexadecimalRadioButton.TabIndex = 1;
            this.HexadecimalRadioButton.TabStop = true;
            this.HexadecimalRadioButton.Text = "十六进制";
            this.HexadecimalRadioButton.UseVisualStyleBackColor = true;
            // 
            // DecimalRadioButton
            // 
            this.DecimalRadioButton.AutoSize = true;
            this.DecimalRadioButton.Location = new System.Drawing.Point(268, 52);
            this.DecimalRadioButton.Name = "DecimalRadioButton";
            this.DecimalRadioButton.Size = new System.Drawing.Size(59, 16);
            this.DecimalRadioButton.TabIndex = 2;
            this.DecimalRadioButton.TabStop = true;
            this.DecimalRadioButton.Text = "十进制";
            this.DecimalRadioButton.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.WriteFlashInstructionButton);
            this.groupBox1.Controls.Add(this.ByteCountPanel);
            this.groupBox1.Controls.Add(this.SameDataCheckBox);
            this.groupBox1.Controls.Add(this.WriteDataTextBox);
            this.groupBox1.Controls.Add(this.WriteFlashInstructionTextBox);
            this.groupBox1.Controls.Add(this.StartAddressTextBox);
            this.groupBox1.Controls.Add(this.WriteAddressLabel);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Location = new System.Drawing.Point(15, 91);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(600, 137);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "写数据到FLASH";
            // 
            // ByteCountPanel
            // 
            this.ByteCountPanel.Controls.Add(this.BytesCountTextBox);
            this.ByteCountPanel.Controls.Add(this.WriteByteLabel);
            this.ByteCountPanel.Controls.Add(this.BytesCountLabel);
            this.ByteCountPanel.Location = new System.Drawing.Point(6, 49);
            this.ByteCountPanel.Name = "ByteCountPanel";
            this.ByteCountPanel.Size = new System.Drawing.Size(260, 27);
            this.ByteCountPanel.TabIndex = 12;
            // 
            // BytesCountTextBox
            // 
            this.BytesCountTextBox.Location = new System.Drawing.Point(75, 3);
            this.BytesCountTextBox.Name = "BytesCountTextBox";
            this.BytesCountTextBox.Size = new System.Drawing.Size(100, 21);
            this.BytesCountTextBox.TabIndex = 10;
            // 
            // WriteByteLabel
            // 
            this.WriteByteLabel.AutoSize = true;
            this.WriteByteLabel.Location = new System.Drawing.Point(181, 7);
            this.WriteByteLabel.Name = "WriteByteLabel";
            this.WriteByteLabel.Size = new System.Drawing.Size(77, 12);
            this.WriteByteLabel.TabIndex = 9;
            this.WriteByteLabel.Text = "(1-1014Byte)";
            // 
            // BytesCountLabel
            // 
            this.BytesCountLabel.AutoSize = true;
            this.BytesCountLabel.Location = new System.Drawing.Point(4, 7);
            this.BytesCountLabel.Name = "BytesCountLabel";
            this.BytesCountLabel.Size = new System.Drawing.Size(65, 12);
            this.BytesCountLabel.TabIndex = 8;
            this.BytesCountLabel.Text = "写入字节数";
            // 
            // SameDataCheckBox
            // 
            this.SameDataCheckBox.AutoSize = true;
            this.SameDataCheckBox.Location = new System.Drawing.Point(377, 27);
            this.SameDataCheckBox.Name = "SameDataCheckBox";
            this.SameDataCheckBox.Size = new System.Drawing.Size(96, 16);
            this.SameDataCheckBox.TabIndex = 11;
            this.SameDataCheckBox.Text = "写相同字节值";
            this.SameDataCheckBox.UseVisualStyleBackColor = true;
            this.SameDataCheckBox.CheckedChanged += new System.EventHandler(this.SameDataCheckBox_CheckedChanged);
            // 
            // WriteDataTextBox
            // 
            this.WriteDataTextBox.Location = new System.Drawing.Point(80, 79);
            this.WriteDataTextBox.Name = "WriteDataTextBox";
            this.WriteDataTextBox.Size = new System.Drawing.Size(450, 21);
            this.WriteDataTextBox.TabIndex = 10;
            this.WriteDataTextBox.TextChanged += new System.EventHandler(this.WriteDataTextBox_TextChanged);
            this.WriteDataTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.WriteDataTextBox_KeyPress);
            // 
            // WriteFlashInstructionTextBox
            // 
            this.WriteFlashInstructionTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.WriteFlashInstructionTextBox.Location = new System.Drawing.Point(80, 103);
            this.WriteFlashInstructionTextBox.Name = "WriteFlashInstructionTextBox";
            this.WriteFlashInstructionTextBox.ReadOnly = true;
            this.WriteFlashInstructionTextBox.Size = new System.Drawing.Size(450, 21);
            this.WriteFlashInstructionTextBox.TabIndex = 9;
            // 
            // StartAddressTextBox
            // 
            this.StartAddressTextBox.Location = new System.Drawing.Point(80, 25);
            this.StartAddressTextBox.Name = "StartAddressTextBox";
            this.StartAddressTextBox.Size = new System.Drawing.Size(100, 21);
            this.StartAddressTextBox.TabIndex = 6;
            // 
            // WriteAddressLabel
            // 
            this.WriteAddressLabel.AutoSize = true;
            this.WriteAddressLabel.Location = new System.Drawing.Point(186, 29);
            this.WriteAddressLabel.Name = "WriteAddressLabel";
            this.WriteAddressLabel.Size = new System.Drawing.Size(149, 12);
            this.WriteAddressLabel.TabIndex = 4;
            this.WriteAddressLabel.Text = "(0x00000000-0x0001FFFFF)";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(45, 107);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(29, 12);
            this.label5.TabIndex = 3;
            this.label5.Text = "指令";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(21, 81);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(53, 12);
            this.label4.TabIndex = 2;
            this.label4.Text = "写入数据";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(21, 29);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(53, 12);
            this.label2.TabIndex = 0;
            this.label2.Text = "起始地址";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.ReadFlashInstructionButton);
            this.groupBox2.Controls.Add(this.label11);
            this.groupBox2.Controls.Add(this.ReadFlashTextBox);
            this.groupBox2.Controls.Add(this.LengthTextBox);
            this.groupBox2.Controls.Add(this.StartTextBox);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.ReadAddressLabel);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.label12);
            this.groupBox2.Controls.Add(this.label13);
            this.groupBox2.Location = new System.Drawing.Point(15, 245);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(600, 141);
            this.groupBox2.TabIndex = 4;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "读取保存在FLASH中的数据";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(78, 112);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(197, 12);
            this.label11.TabIndex = 10;
            this.label11.Text = "提示：返回的数据指令见指令窗口。";
            // 
            // ReadFlashTextBox
            // 
            this.ReadFlashTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.ReadFlashTextBox.Location = new System.Drawing.Point(80, 83);
            this.ReadFlashTextBox.Name = "ReadFlashTextBox";
            this.ReadFlashTextBox.ReadOnly = true;
            this.ReadFlashTextBox.Size = new System.Drawing.Size(450, 21);
            this.ReadFlashTextBox.TabIndex = 9;
            // 
            // LengthTextBox
            // 
            this.LengthTextBox.Location = new System.Drawing.Point(80, 54);
            this.LengthTextBox.Name = "LengthTextBox";
            this.LengthTextBox.Size = new System.Drawing.Size(100, 21);
            this.LengthTextBox.TabIndex = 7;
            // 
            // StartTextBox
            // 
            this.StartTextBox.Location = new System.Drawing.Point(80, 25);
            this.StartTextBox.Name = "StartTextBox";
            this.StartTextBox.Size = new System.Drawing.Size(100, 21);
            this.StartTextBox.TabIndex = 6;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(186, 58);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(77, 12);
            this.label8.TabIndex = 5;
            this.label8.Text = "(1-2034Byte)";
            // 
            // ReadAddressLabel
            // 
            this.ReadAddressLabel.AutoSize = true;
            this.ReadAddressLabel.Location = new System.Drawing.Point(186, 29);
            this.ReadAddressLabel.Name = "ReadAddressLabel";
            this.ReadAddressLabel.Size = new System.Drawing.Size(149, 12);
            this.ReadAddressLabel.TabIndex = 4;
            this.ReadAddressLabel.Text = "(0x00000000-0x0001FFFFF)";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(45, 87);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(29, 12);
            this.label10.TabIndex = 3;
            this.label10.Text = "指令";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(45, 58);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(29, 12);
            this.label12.TabIndex = 1;
            this.label12.Text = "长度";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(21, 29);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(53, 12);
            this.label13.TabIndex = 0;
            this.label13.Text = "起始地址";
            // 
            // WriteFlashInstructionButton
            // 
            this.WriteFlashInstructionButton.Location = new System.Drawing.Point(531, 102);
            this.WriteFlashInstructionButton.Name = "WriteFlashInstructionButton";
            this.WriteFlashInstructionButton.Size = new System.Drawing.Size(63, 23);
            this.WriteFlashInstructionButton.TabIndex = 13;
            this.WriteFlashInstructionButton.Text = "发送";
            this.WriteFlashInstructionButton.UseVisualStyleBackColor = true;
            this.WriteFlashInstructionButton.Click += new System.EventHandler(this.WriteFlashInstructionButton_Click);
            // 
            // ReadFlashInstructionButton
            // 
            this.ReadFlashInstructionButton.Location = new System.Drawing.Point(531, 82);
            this.ReadFlashInstructionButton.Name = "ReadFlashInstructionButton";
            this.ReadFlashInstructionButton.Size = new System.Drawing.Size(63, 23);
            this.ReadFlashInstructionButton.TabIndex = 13;
            this.ReadFlashInstructionButton.Text = "发送";
            this.ReadFlashInstructionButton.UseVisualStyleBackColor = true;
            this.ReadFlashInstructionButton.Click += new System.EventHandler(this.ReadFlashInstructionButton_Click);
            // 
            // Flash
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.DecimalRadioButton);
            this.Controls.Add(this.HexadecimalRadioButton);
            this.Controls.Add(this.label1);
            this.Name = "Flash";
            this.Size = new System.Drawing.Size(640, 720);
            this.Load += new System.EventHandler(this.Flash_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ByteCountPanel.ResumeLayout(false);
            this.ByteCountPanel.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton HexadecimalRadioButton;
        private System.Windows.Forms.RadioButton DecimalRadioButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox StartAddressTextBox;
        private System.Windows.Forms.Label WriteAddressLabel;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox SameDataCheckBox;
        private System.Windows.Forms.TextBox WriteDataTextBox;
        private System.Windows.Forms.TextBox WriteFlashInstructionTextBox;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox ReadFlashTextBox;
        private System.Windows.Forms.TextBox LengthTextBox;
        private System.Windows.Forms.TextBox StartTextBox;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label ReadAddressLabel;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Panel ByteCountPanel;
        private System.Windows.Forms.TextBox BytesCountTextBox;
        private System.Windows.Forms.Label WriteByteLabel;
        private System.Windows.Forms.Label BytesCountLabel;
        private System.Windows.Forms.Button WriteFlashInstructionButton;
        private System.Windows.Forms.Button ReadFlashInstructionButton;
    }
}
