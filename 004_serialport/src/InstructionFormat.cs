/*
 * Builds a serial command frame and renders it as a space-separated hex string for display.
 * Callers load the payload into Instruction with fillInstructionData or AppendInstruction, which
 * clear it first, then add fields with the Append methods, which write multi-byte values high byte
 * first. showTextBoxStr then joins the head byte, the optional RS485 address, the payload, the
 * optional CRC16 and the fixed tail. The address and both option flags are static, so every
 * instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;

namespace serialport
{
    public class InstructionFormat
    {
        /// <summary>
        /// Every frame starts with this byte and ends with FrameTail, and neither of them is
        /// covered by the CRC.
        /// </summary>
        public byte FrameHead = 0xEE;
        /// <summary>
        /// Because this is static, one address serves all frames; it is written out and included in
        /// the CRC only when checkRs485Address is set.
        /// </summary>
        public static byte[] Rs485Address = new byte[2];
        public List<byte> Instruction = new List<byte>();
        /// <summary>
        /// showTextBoxStr fills this on each call with the high byte at index 0, so its contents
        /// are stale until that call.
        /// </summary>
        public byte[] Crc16Parity = new byte[2];
        public byte[] FrameTail = new byte[4] { 0xFF, 0xFC, 0xFF, 0xFF };

        public static bool checkRs485Address = false;
        public static bool checkCrc16Parity= false;

        /// <summary>
        /// Each byte becomes two uppercase hex digits plus a space, so the string ends in a space;
        /// for example, payload 01 0A with both flags off gives "EE 01 0A FF FC FF FF ".
        /// </summary>
        public string showTextBoxStr()
        {
            string ReturnStr = "";
            ReturnStr = FrameHead.ToString("X") + " ";
            if (checkRs485Address)
            {
                ReturnStr += byteToString(Rs485Address);
            }
            foreach (byte TempByte in Instruction)
            {
                string tempS = TempByte.ToString("X");
                if (tempS.Length < 2)
                    ReturnStr += "0";
                ReturnStr += tempS + " ";
            }
            if (checkCrc16Parity)
            {
                // The CRC is recomputed here so it always matches the current address setting and
                // payload.
                ushort Crc16Result = countCRC16();
                Crc16Parity[1] = (byte)(Crc16Result % 256);
                Crc16Parity[0] = (byte)(Crc16Result / 256);
                ReturnStr += byteToString(Crc16Parity);
            }   
            ReturnStr += byteToString(FrameTail);
            return ReturnStr; 
        }

        /// <summary>
        /// Single-digit values get a leading zero, so 0x0A prints as 0A, the same as in the payload
        /// loop.
        /// </summary>
        private string byteToString(params byte[] args)
        {
            string str = "";
            foreach (byte TempByte in args)
            {
                string tempS = TempByte.ToString("X");
                if (tempS.Length < 2)
                    str += "0";
                str += tempS + " ";
            }
            return str;
        }

        /// <summary>
        /// CRC-16 with initial value 0xFFFF and reflected polynomial 0xA001, as used by Modbus RTU;
        /// an empty input returns 0xFFFF unchanged.
        /// </summary>
        private ushort countCRC16()
        {
            ushort Crc16 = 0xFFFF;//CRC寄存器 
            List<byte> Rs485CrcCheckData = new List<byte>();
            Rs485CrcCheckData.Clear();
            if (checkRs485Address)
            {
                foreach (byte TempByte in Rs485Address)
                {
                    Rs485CrcCheckData.Add(TempByte);
                }
            }

            foreach (byte TempByte in Instruction)
            {
                Rs485CrcCheckData.Add(TempByte);
            }
            
            for (int j = 0; j < Rs485CrcCheckData.Count; j++)
            {
                Crc16 = (ushort)(Rs485CrcCheckData.ElementAt(j) ^ Crc16);//把数值的每一位依次和寄存器中的数异或。
                for (int i = 0; i < 8; i++)//再判断寄存器是奇数还是偶数，奇数时先右移再和上述的异或值异或，偶数时只右移。直到右移8次完了在进行下一个数值和寄存器异或。
                {
                    if ((Crc16 & 0x0001) == 1)//判断是否为奇数
                        Crc16 = (ushort)((Crc16 >> 1) ^ 0xA001);//右移后于A001h异或,A001h是反射的8005h
                    else
                        Crc16 = (ushort)(Crc16 >> 1);//再次判断右移。奇数右移后异或，偶数直接右移
                }
            }
            return Crc16;
        }
        /// <summary>  
        /// 数据中填充byte类型指令 
        /// </summary>  
        public void fillInstructionData(params byte[] args)
        {
            // Replaces any previous payload instead of appending to it.
            Instruction.Clear();
            foreach (byte TempByte in args)
            {
                Instruction.Add(TempByte);
            }
        }
        #region 设置指令码 
        /// <summary>  
        /// 清空后写入指令码，高字节为0时只写低字节 
        /// </summary>  
        public void AppendInstruction(UInt16 InStruction)
        {            
            // Because this clears the payload, call it first and append the other fields only
            // after it.
            Instruction.Clear();

            // BitConverter uses host byte order, so on a little-endian host temp[1] is the high
            // byte: 0x12B1 gives 12 B1, while 0x00B1 gives just B1.
            byte[] temp = BitConverter.GetBytes(InStruction);
            if (temp[1] != 0x00)
            {
                Instruction.Add(temp[1]);
            }
            Instruction.Add(temp[0]);
        }
        #endregion
        /// <summary>  
        /// 追加一个字节 
        /// </summary>  
        public void AppendOneByte(byte Byte)
        {
            Instruction.Add(Byte);
        }
        /// <summary>  
        /// 追加UTF-8编码的文本 
        /// </summary>  
        public void AppendUTF8Bytes(string text)
        {
            // Null or empty text adds nothing; other text adds its UTF-8 bytes with no length
            // prefix or terminator.
            if (!string.IsNullOrEmpty(text))
            {
                foreach (byte TempByte in Encoding.UTF8.GetBytes(text))
                {
                    Instruction.Add(TempByte);
                }
            }
        }

        #region 追加单字数据 
        /// <summary>  
        /// 追加无符号数 
        /// </summary>  
        public void AppendUshortByte(decimal DecimalData)
        {
            // The decimal-to-ushort cast drops any fraction and throws OverflowException outside
            // 0..65535; for example, 300 is appended as 01 2C.
            byte[] temp = BitConverter.GetBytes((ushort)DecimalData);
            Instruction.Add(temp[1]);
            Instruction.Add(temp[0]);
        }
        /// <summary>  
        /// 追加有符号数 
        /// </summary>  
        public void AppendShortByte(decimal DecimalData)
        {
            // Uses the same high-byte-first order in two's complement, so -2 is appended as FF FE.
            byte[] temp = BitConverter.GetBytes((Int16)DecimalData);
            Instruction.Add(temp[1]);
            Instruction.Add(temp[0]);
        }
        #endregion
        #region 追加双字数据 
        /// <summary>  
        /// 追加无符号双字数  
        /// </summary>  
        public void AppendUintByte(uint IntData)
        {
            // The four bytes go out high byte first, so 0x01020304 becomes 01 02 03 04.
            byte[] temp = BitConverter.GetBytes(IntData);
            Instruction.Add(temp[3]);
            Instruction.Add(temp[2]);
            Instruction.Add(temp[1]);
            Instruction.Add(temp[0]);
        }
        /// <summary>  
        /// 追加有符号双字数 
        /// </summary>  
        public void AppendIntByte(int IntData)
        {
            byte[] temp = BitConverter.GetBytes(IntData);
            Instruction.Add(temp[3]);
            Instruction.Add(temp[2]);
            Instruction.Add(temp[1]);
            Instruction.Add(temp[0]);
        }
        /// <summary>  
        /// 追加有符号单精度浮点数
        /// </summary>  
        public void AppendFloatByte(float FloatData)
        {
            // The IEEE 754 single-precision bit pattern goes out high byte first, so 1.0f is
            // appended as 3F 80 00 00.
            byte[] temp = BitConverter.GetBytes(FloatData);
            Instruction.Add(temp[3]);
            Instruction.Add(temp[2]);
            Instruction.Add(temp[1]);
            Instruction.Add(temp[0]);
        }
        #endregion
        /// <summary>  
        /// 追加日期时间  
        /// </summary>
        public void AppendDateTimeByte(DateTime SpecifedTime)
        {
            byte DateTimeSecond, DateTimeMinute, DateTimeHour, DateTimeDay, DateTimeOfWeek, DateTimeMonth, DateTimeYear;

            // Only the last two digits of the year are kept.
            int TempYear = SpecifedTime.Year % 100;

            // Each field is packed BCD, with tens in the high nibble and units in the low nibble,
            // so 37 seconds becomes 0x37.
            DateTimeSecond = (byte)(SpecifedTime.Second / 10 * 16 + SpecifedTime.Second % 10);
            DateTimeMinute = (byte)(SpecifedTime.Minute / 10 * 16 + SpecifedTime.Minute % 10);
            DateTimeHour = (byte)(SpecifedTime.Hour / 10 * 16 + SpecifedTime.Hour % 10);
            DateTimeDay = (byte)(SpecifedTime.Day / 10 * 16 + SpecifedTime.Day % 10);
            // The weekday is the raw DayOfWeek number, from Sunday 0 to Saturday 6, and is not
            // converted to BCD.
            DateTimeOfWeek = (byte)SpecifedTime.DayOfWeek;
            DateTimeMonth = (byte)(SpecifedTime.Month / 10 * 16 + SpecifedTime.Month % 10);
            DateTimeYear = (byte)(TempYear / 10 * 16 + TempYear % 10);

            // The seven bytes are written as second, minute, hour, day, weekday, month, year.
            Instruction.Add(DateTimeSecond);
            Instruction.Add(DateTimeMinute);
            Instruction.Add(DateTimeHour);
            Instruction.Add(DateTimeDay);
            Instruction.Add(DateTimeOfWeek);
            Instruction.Add(DateTimeMonth);
            Instruction.Add(DateTimeYear);
        }
        /// <summary>  
        /// 追加色彩
        /// </summary>
        public void AppendColor(Color color)
        {
            // Packs the color as 16-bit RGB565 by dropping low bits; R 255, G 128, B 0 gives
            // 0xF800 | 0x0400 = 0xFC00, which is appended as FC 00.
            UInt16 temp_color = 0;
            temp_color |= (UInt16)(color.B / 8);
            temp_color |= (UInt16)(color.G/4 << 5);
            temp_color |= (UInt16)(color.R / 8 << 11);
            AppendUshortByte(temp_color);
        }
    }
}
