/*
 * Wraps one static SerialPort that every instance shares. Outgoing bytes are either assembled from
 * an InstructionFormat frame or parsed from hex text, then written to the port; each write that
 * succeeds is reported through the static cmd_sended callback, using text from
 * CommandWindow.Cmd_bytes_to_str. Incoming bytes are read in the DataReceived handler, formatted
 * as hex and passed to the instance's cmd_received callback. A SerialCommand must be constructed
 * before the static send methods run, because the constructor creates the port; InitSerialInfo
 * then configures it and TryOpenPort opens it. Open, close and write errors are shown in message
 * boxes rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;


namespace serialport
{
    public class SerialCommand
    {
        /// <summary>
        /// Static, so every instance shares one port; constructing another SerialCommand closes
        /// it and replaces it for the static send methods as well.
        /// </summary>
        protected static SerialPort sp;
        public delegate void CommandDataHandler(string cmd_str);
        /// <summary>
        /// Raised from the port's DataReceived event, which runs on a worker thread rather than the
        /// UI thread; only the instance whose constructor created the current port receives data.
        /// </summary>
        public CommandDataHandler cmd_received;
        /// <summary>
        /// Must be assigned before any send, because TryUpdateSendLog invokes it with no null
        /// check.
        /// </summary>
        public static CommandDataHandler cmd_sended;

        public delegate void PortSendedDataHandler(string cmd_str);

        public SerialCommand()
        {
            // Closes the port made by an earlier instance so the device is released before the new
            // port replaces it.
            sp?.Close();
            sp = new SerialPort();
            sp.DataReceived += new SerialDataReceivedEventHandler(On_sp_data_received);
        }

        public bool PortOpened
        {
            // False until a SerialCommand has been constructed, as well as whenever the port is
            // closed.
            get { return sp != null && sp.IsOpen; }
        }


        protected void On_sp_data_received(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Waiting 50 ms lets more of a reply arrive before BytesToRead is sampled, so one
                // event tends to carry a whole frame instead of fragments.
                Thread.Sleep(50);

                byte[] buf = new byte[sp.BytesToRead];
                sp.Read(buf, 0, buf.Length);
                int length = buf.Length;
                if (length > 0)
                {
                    StringBuilder strBulider = new StringBuilder(length); 
                    for (int n = 0; n < length; n++)
                    {
                        // Produces uppercase, space-separated hex; bytes 0x01 and 0xAF become "01
                        // AF".
                        strBulider.Append((n > 0 ? " " : "") + buf[n].ToString("X2"));
                    }
                    string strRec = strBulider.ToString();

                    // Any exception here, including one thrown by the callback, is swallowed by
                    // the empty catch and that data is lost.
                    cmd_received(strRec);
                }

            }
            catch (Exception) { }
        }

        protected static void TryUpdateSendLog(byte[] bytes)
        {
            cmd_sended(CommandWindow.Cmd_bytes_to_str(bytes));
        }

        public bool TryOpenPort()
        {
            try
            {
                sp.Open();

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("打开串口失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

        }

        public bool TryClosePort()
        {
            try
            {
                sp.Close();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("关闭串口失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string when no port has been created yet.
        /// </summary>
        public static string GetPortName()
        {
            if(sp != null)
            {
                return sp.PortName;
            }

            return "";
        }

        public void InitSerialInfo(SerialPortTag sp_info)
        {
            if (sp != null)
            { 
                // An unknown port name keeps the previous PortName while the other settings below
                // still apply.
                if(SerialPort.GetPortNames().Contains(sp_info.port_name))
                {
                    sp.PortName = sp_info.port_name;
                }
                sp.BaudRate = sp_info.baudrate;
                sp.DataBits = sp_info.data_bits;
                sp.Parity = sp_info.parity;
                sp.StopBits = sp_info.stop_bits;
            }
        }

        public static void SendByteData(InstructionFormat instructionForm)
        {

            // Frame order is head, optional address, instruction, optional CRC, tail. With 3
            // instruction bytes, a 1-byte tail, a 1-byte address and CRC enabled, the length is
            // 1+1+3+2+1 = 8.
            int buf_len = 1 + instructionForm.Instruction.Count + instructionForm.FrameTail.Length;
            if (InstructionFormat.checkRs485Address)
            {
                buf_len += InstructionFormat.Rs485Address.Length;
            }
            if (InstructionFormat.checkCrc16Parity)
            {
                // Reserves two bytes, so Crc16Parity is expected to hold exactly two bytes.
                buf_len += 2;               
            }

            byte[] buf = new byte[buf_len];
            if (buf_len > 0)
            {
                int buf_num = 0;
                buf[buf_num++] = instructionForm.FrameHead;
                if (InstructionFormat.checkRs485Address)
                {
                    foreach (byte b in InstructionFormat.Rs485Address)
                    {
                        buf[buf_num++] = b;
                    }
                }
                foreach (byte b in instructionForm.Instruction)
                {
                    buf[buf_num++] = b;
                }
                if (InstructionFormat.checkCrc16Parity)
                {
                    foreach (byte b in instructionForm.Crc16Parity)
                    {
                        buf[buf_num++] = b;
                    }
                }
                foreach (byte b in instructionForm.FrameTail)
                {
                    buf[buf_num++] = b;
                }
            }

            try
            {
                sp.Write(buf, 0, buf_len);

                // Logged only after Write returns, so a failed write is never logged.
                TryUpdateSendLog(buf);

            }
            catch (Exception)
            {
                MessageBox.Show("串口数据写入错误", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        public static void SendInstruction(string instruction_str)
        {
            List<byte> cmd_bytes_list = new List<byte>();
            // "AA  01 ff" gives 0xAA, 0x01, 0xFF; the empty entry left by the double space is
            // skipped. Non-hex text or a value above FF throws here, outside the try block.
            string[] bytes_str = instruction_str.Split(' ');
            foreach (string str in bytes_str)
            {
                if (str != String.Empty)
                {
                    cmd_bytes_list.Add(Convert.ToByte(str, 16));
                }
            }


            int buf_len = cmd_bytes_list.Count;

            // Blank or space-only input writes and logs nothing.
            if (buf_len > 0)
            {
                byte[] buf = new byte[buf_len]; //确定长度，防止数据对发送数据长度的影响
                for (int i = 0; i < buf_len; i++)
                {
                    buf[i] = cmd_bytes_list.ElementAt(i);
                }
                try
                {
                    sp.Write(buf, 0, buf_len);

                    TryUpdateSendLog(buf);
                }
                catch (Exception)
                {
                    MessageBox.Show("串口数据写入错误", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
