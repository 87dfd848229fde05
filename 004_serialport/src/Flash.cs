/*
 * Builds write and read commands for a device's flash from form fields and sends them over the
 * serial link. Flash_Load creates one InstructionFormat, fills in defaults and wires handlers.
 * After that, each edit of an address, length or data field rebuilds a command in that shared
 * object and shows its text: write commands come from WriteFlash and read commands from ReadFlash.
 * The hex/decimal radio buttons switch both address boxes between saved per-base texts, and the
 * same-byte check box switches the data box between two saved texts. The send buttons rebuild
 * their command before passing the shared object to SerialCommand.SendByteData.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace serialport
{
    public partial class Flash : UserControl
    {
        /// <summary>
        /// Shared by the write and read paths, so whichever of WriteFlash or ReadFlash ran last
        /// decides its content; this is why each send button rebuilds its command before sending.
        /// </summary>
        InstructionFormat mInstruction;
        /// <summary>
        /// Hold the last address text accepted in each base for the write and read boxes, and the
        /// last data text in each write mode; they are updated only after the text converts, and
        /// restored when the base or mode is switched.
        /// </summary>
        string HexWriteText, DecWriteText, HexReadText, DecReadText, WriteDiffDataText, WriteSameDataText;

        public Flash()
        {
            // Only builds the designer controls; defaults and most handlers are set in Flash_Load.
            InitializeComponent();
        }

        private void Flash_Load(object sender, EventArgs e)
        {
            /* 每页编辑框的默认参数设置 */
            mInstruction = new InstructionFormat();   //声明新的指令格式框

            /*   全局用变量声明   */
            HexWriteText = "00000000";      //16进制写地址值
            DecWriteText = "0";                 //10进制写地址值
            HexReadText = "00000000";       //16进制读地址值
            DecReadText = "0";                  //10进制读地址值
            WriteDiffDataText = "31 32 33 3A 3B 3C";    //默认写数据内容
            WriteSameDataText = "31";           //默认相同写数据内容

            //控件设置
            HexadecimalRadioButton.Checked = true;
            StartAddressTextBox.Text = HexWriteText;
            StartAddressTextBox.MaxLength = 8;
            // The data box's TextChanged handler is wired in the designer, so this assignment
            // already formats the text and builds a write command; that is why mInstruction and
            // the address text are set before it.
            WriteDataTextBox.Text = WriteDiffDataText;
            BytesCountTextBox.Text = "10";
            BytesCountTextBox.MaxLength = 10;
            // Hidden because the same-byte check box starts unchecked;
            // SameDataCheckBox_CheckedChanged shows it.
            ByteCountPanel.Visible = false;

            StartTextBox.Text = HexReadText;
            StartTextBox.MaxLength = 8;
            LengthTextBox.Text = "10";
            LengthTextBox.MaxLength = 10;

            //RadioButton事件
            HexadecimalRadioButton.CheckedChanged += RadioButton_CheckedChanged;
            // These handlers are attached only after the defaults above, so setting those defaults
            // runs none of them; the read command box stays empty until a read field is edited.
            DecimalRadioButton.CheckedChanged += RadioButton_CheckedChanged;

            //按键事件
            StartTextBox.KeyPress += AddressTextBox_KeyPress;
            StartAddressTextBox.KeyPress += AddressTextBox_KeyPress;
            // BytesCountTextBox and LengthTextBox share the digits-only filter.
            BytesCountTextBox.KeyPress += LengthTextBox_KeyPress;
            LengthTextBox.KeyPress += LengthTextBox_KeyPress;

            //TextChanged事件
            StartAddressTextBox.TextChanged += WriteFlash_TextChanged;
            BytesCountTextBox.TextChanged += WriteFlash_TextChanged;
            StartTextBox.TextChanged += ReadFlash_TextChanged;
            LengthTextBox.TextChanged += ReadFlash_TextChanged;
        }
        /* RadioButton */
        private void RadioButton_CheckedChanged(object sender, EventArgs e)  //进制设置
        {
            // Decides by HexadecimalRadioButton.Checked rather than by sender, so the result is
            // the same whichever of the two buttons raised the event; assigning the address texts
            // raises their TextChanged handlers, which can rebuild both commands.
            if (HexadecimalRadioButton.Checked)     //16进制
            {
                StartAddressTextBox.Text = HexWriteText;
                StartAddressTextBox.MaxLength = 8;
                WriteAddressLabel.Text = "(0x00000000-0x0001FFFF)";

                StartTextBox.Text = HexReadText;
                StartTextBox.MaxLength = 8;
                ReadAddressLabel.Text = "(0x00000000-0x0001FFFF)";
            }
            else                                    //10进制
            {
                StartAddressTextBox.Text = DecWriteText;
                // Ten digits cover the decimal form of any UInt32, e.g. 131071 or 4294967295.
                StartAddressTextBox.MaxLength = 10;
                WriteAddressLabel.Text = "(0-131071)";

                StartTextBox.Text = DecReadText;
                StartTextBox.MaxLength = 10;
                ReadAddressLabel.Text = "(0-131071)";
            }
        }

        private void AddressTextBox_KeyPress(object sender, KeyPressEventArgs e) //写数据起始地址只能输入计算进制要求的值
        {
            if (DecimalRadioButton.Checked) //如果是10进制
            {
                if ((e.KeyChar < '0' || e.KeyChar > '9') && e.KeyChar != 8)//8是退格
                {
                    e.Handled = true;
                }
            }
            else //如果是16进制
            {
                // Hex addresses share the data filter: digits, A–F in either case and backspace.
                WriteDataTextBox_KeyPress(sender, e);
            }
        }

        private void WriteFlash(object sender, EventArgs e)
        {
            // Split on single spaces: "31 32" gives ["31","32"], and an empty box gives one empty
            // string, which later becomes a 0x00 byte.
            string[] WriteDataArray = WriteDataTextBox.Text.Split(' ');
            // Starts the write command with code 135 in the shared mInstruction; the address and
            // then the data bytes follow.
            mInstruction.AppendInstruction(135);
            //获取地址值
            if (StartAddressTextBox.Text != string.Empty)
            {
                if (HexadecimalRadioButton.Checked)         //16进制输入
                {
                    // Eight hex digits always fit a UInt32; a character outside 0-9/A-F, e.g. from
                    // a paste, throws FormatException, which the callers catch, and HexWriteText
                    // is then not updated.
                    mInstruction.AppendUintByte(Convert.ToUInt32(StartAddressTextBox.Text, 16));
                    HexWriteText = StartAddressTextBox.Text;    //保存当前地址状态
                }
                else                            //10进制输入
                {
                    // Ten decimal digits can exceed UInt32, so the text is parsed as UInt64 and
                    // then cast down to the 32-bit address.
                    mInstruction.AppendUintByte((UInt32)Convert.ToUInt64(StartAddressTextBox.Text, 10));
                    DecWriteText = StartAddressTextBox.Text;    //保存当前地址状态
                }
            }
            else
            {
                // An empty address box gives address 0.
                mInstruction.AppendUintByte(0);
            }

            //获取写入数据
            if (SameDataCheckBox.Checked)   //写多个相同数据
            {
                UInt32 WriteCount;
                //获取写入数量
                UInt32.TryParse(BytesCountTextBox.Text, out WriteCount);   //获取要写的字节数量
                // TryParse leaves WriteCount at 0 on empty or unparsable text, so no data bytes
                // are appended; counts above 1014 are clamped, e.g. 2000 becomes 1014.
                if (WriteCount >= 1014)            //判断数量值是否超出最大数量
                {
                    WriteCount = 1014;
                }
                //获取写入某一个数据
                byte WriteByte;
                // Only the first pair is used: with "31 32" and a count of 3, the bytes 0x31 0x31
                // 0x31 are appended; an empty box repeats 0x00.
                if (WriteDataArray[0] == string.Empty)
                {
                    WriteByte = 0;
                }
                else
                {
                    WriteByte = Convert.ToByte(WriteDataArray[0], 16);
                }
                //循环添加指令
                for (int i = 0; i < WriteCount; i++)
                {
                    mInstruction.AppendOneByte(WriteByte);
                }

                // Saved only after the byte converted, so switching modes later restores the last
                // text that built a command.
                WriteSameDataText = WriteDataTextBox.Text;  //保存当前相同写数据文本
            }
            else    //写与不同字节数据
            {
                //判断写入数据
                foreach (string data in WriteDataArray)
                {
                    // Each token becomes one byte: the default "31 32 33 3A 3B 3C" gives six bytes
                    // 0x31 to 0x3C, and an empty token gives 0x00.
                    if (data != string.Empty)
                    {
                        mInstruction.AppendOneByte(Convert.ToByte(data, 16));
                    }
                    else
                    {
                        mInstruction.AppendOneByte(0);
                    }
                }

                WriteDiffDataText = WriteDataTextBox.Text;  //保存当前写数据文本

            }

            //最后工作
            WriteFlashInstructionTextBox.Clear();        //清空上一次数据
            // showTextBoxStr renders the finished command held in mInstruction for display.
            WriteFlashInstructionTextBox.Text = mInstruction.showTextBoxStr();   //显示
        }

        #region 写数据到FLASH事件
        private void WriteDataTextBox_KeyPress(object sender, KeyPressEventArgs e) //写数据只能输入数字和a~f 数据，不输入g等值
        {
            if ((e.KeyChar >= '0' && e.KeyChar <= '9')
                || e.KeyChar == 8                               //8是退格
                || (e.KeyChar >= 'a' && e.KeyChar <= 'f')       //判断小写字母a~f
                || (e.KeyChar >= 'A' && e.KeyChar <= 'F'))      //判断大写字母A~F
            {
                e.Handled = false; //接受输入
            }
            else
            {
                e.Handled = true;  //拒绝输入
            }
        }

        /// <summary>
        /// 将TextBox的输入内容设置为输入要求的格式
        /// </summary>
        /// <param name="sender">TextBox本身</param>
        /// <param name="e">传来的参数</param>
        public static void Input(object sender, System.EventArgs e)
        {
            // Works only from sender, so it can reformat any TextBox it is attached to.
            TextBox textBox = (TextBox)sender;
            StringBuilder DataStr = new StringBuilder();      //新建字符缓存输入之后的字符串
            int CurrentPosition = textBox.SelectionStart;     //每次调用记录光标位置

            string orgDataString = textBox.Text;
            char c = ' ';

            // For example, "3132 3" becomes "31323".
            string m_text = orgDataString.Replace(c.ToString(), "").ToUpper();  //去掉所有空格，并将所有字符转换成大写
            for (int i = 1; i <= m_text.Length; i++)                            //循环获取字符
            {
                DataStr.Append(m_text[i - 1]);              //逐个添加字符
                // A space follows every second character except the last, e.g. "31323" becomes "31
                // 32 3".
                if (i != 0 && i % 2 == 0 && i != m_text.Length)
                {
                    DataStr.Append(c);                      //每两位添加一个分割符
                    // CurrentPosition counts every space inserted, including those after the
                    // caret.
                    CurrentPosition++;                      //每添加一次光标位置向后一个
                }
            }
            //最后制作
            CurrentPosition = CurrentPosition - textBox.Text.Split(c).Length + 1;   //修正光标位置
            // When the text changes, this assignment raises TextChanged again; that pass finds the
            // text already in two-character groups and produces the same string.
            textBox.Text = DataStr.ToString();                  //输出结果
            textBox.SelectionStart = CurrentPosition < 0 ? 0 : CurrentPosition;     //修正光标位置后再定位
        }

        private void WriteDataTextBox_TextChanged(object sender, EventArgs e)
        {
            // Formatting comes first so that WriteFlash splits the text into two-character tokens.
            Input(sender, e);
            WriteFlash_TextChanged(sender, e);
        }

        private void WriteFlash_TextChanged(object sender, EventArgs e)
        {
            // Pasted data or address text may hold characters the key filters stop: no command is
            // shown for it.
            try
            {
                // Runs for edits of the write address, byte count and data, so the write command
                // box follows those fields.
                WriteFlash(sender, e);
            }
            catch (FormatException)
            {
                WriteFlashInstructionTextBox.Clear();
            }
        }

        #endregion

        /*选择写相同字节值 */
        private void SameDataCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Changing the data text raises its TextChanged, so the write command is rebuilt for
            // the new mode; each mode keeps its own saved text.
            if (SameDataCheckBox.Checked)       //写入一位数
            {
                ByteCountPanel.Visible = true;  //显示写入字节数
                WriteDataTextBox.Text = WriteSameDataText;  //更改到存储的输入框
            }
            else                                //写入多位数
            {
                WriteDataTextBox.Text = WriteDiffDataText;  //更改到存储的输入框
                ByteCountPanel.Visible = false; //隐藏写入字节数
            }
        }


        private void ReadFlash(object sender, EventArgs e)
        {
            // Starts the read command with code 136 in the same shared mInstruction; the address
            // and a length follow.
            mInstruction.AppendInstruction(136);
            //获取地址值
            if (StartTextBox.Text != string.Empty)
            {
                if (HexadecimalRadioButton.Checked)         //16进制输入
                {
                    mInstruction.AppendUintByte(Convert.ToUInt32(StartTextBox.Text, 16));
                    HexReadText = StartTextBox.Text;
                }
                else                            //10进制输入
                {
                    mInstruction.AppendUintByte((UInt32)Convert.ToUInt64(StartTextBox.Text, 10));
                    DecReadText = StartTextBox.Text;    //保存当前地址状态
                }
            }
            else
            {
                mInstruction.AppendUintByte(0);
            }

            //长度值
            UInt64 ReadLength;
            UInt64.TryParse(LengthTextBox.Text, out ReadLength);   //获取要读的字节数量
            // Empty or unparsable text leaves ReadLength at 0; values above 65535 are clamped,
            // e.g. 70000 becomes 65535.
            if (ReadLength > 65535) //限制最大长度
            {
                ReadLength = 65535;
            }
            mInstruction.AppendUshortByte(ReadLength);

            //最后工作
            ReadFlashTextBox.Clear();        //清空上一次数据
            ReadFlashTextBox.Text = mInstruction.showTextBoxStr();   //显示
        }

        private void ReadFlash_TextChanged(object sender, EventArgs e)
        {
            // Pasted address text may hold characters the key filter stops: no command is shown for it.
            try
            {
                ReadFlash(sender, e);
            }
            catch (FormatException)
            {
                ReadFlashTextBox.Clear();
            }
        }
        #region 读Flash长度
        private void LengthTextBox_KeyPress(object sender, KeyPressEventArgs e) //读数据只能输入数字
        {
            // Only digits and backspace (8) pass, so the counts in BytesCountTextBox and
            // LengthTextBox never take a sign or a hex digit from the keyboard.
            if ((e.KeyChar < '0' || e.KeyChar > '9') && e.KeyChar != 8) //8是退格
            {
                e.Handled = true;
            }
        }

        #endregion
        private void WriteFlashInstructionButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Rebuilds the write command even if a TextChanged handler just did, since
                // mInstruction may hold a read command built since then.
                WriteFlash(sender, e);
            }
            catch (FormatException ex)
            {
                MessageBox.Show("指令格式错误：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // On a format error nothing is sent.
                return;
            }
            SerialCommand.SendByteData(mInstruction);
        }


        private void ReadFlashInstructionButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Rebuilds the read command for the same reason, because an edit of a write field
                // may have replaced it in mInstruction.
                ReadFlash(sender, e);
            }
            catch (FormatException ex)
            {
                MessageBox.Show("指令格式错误：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            SerialCommand.SendByteData(mInstruction);
        }

    }
}
