using System;

namespace Extension
{
    /// <summary>
    /// Port kinds; the names equal the text after '-' in a port label such as "3-RS485".
    /// </summary>
    public enum SerialPortType
    {
        RS232,
        RS485,
        CAN
    }

    /// <summary>
    /// Port layouts; the names equal the first token of a port.sys line.
    /// </summary>
    public enum ComPortLabelType
    {
        common,
        multiPort,
        multiPortCan
    }

    /// <summary>
    /// Ports that a designer control binds to.
    /// </summary>
    public interface IPort
    {
        string Ports { get; set; }
        void UpdateBindInfo(string str);
    }

    /// <summary>
    /// RS232/RS485 port settings. protocolType 0 is treated as Modbus by ComPortItem.
    /// </summary>
    public class SerialPortInfo
    {
        public SerialPortType portType;
        public string portName;
        public int baudrate;
        public int protocolType = 1;
        public bool select;

        public SerialPortInfo(SerialPortType type, string portName_in, int protocol)
        {
            this.portType = type;
            this.portName = portName_in ?? "";
            this.baudrate = ComPortManager.defaultBaudrate;
            this.protocolType = protocol;
            this.select = false;
        }

        public void UpdatePortProtocalType(int type_id)
        {
            this.protocolType = type_id;
        }

        public void SetPortInfo(SerialPortInfo spi)
        {
            this.select = spi.select;
            this.portName = spi.portName;
            this.baudrate = spi.baudrate;
            this.protocolType = spi.protocolType;
        }

        public string GetParamText()
        {
            // Three fields without the select flag, the format WriteToIni stores.
            return this.portName + "," + this.baudrate.ToString() + "," + this.protocolType.ToString();
        }

        public string GetParamText2()
        {
            // Four fields with the select flag first, the format TryConvertToPortInfo reads back.
            return (this.select ? "1" : "0") + "," + this.GetParamText();
        }

        /// <summary>
        /// Reads GetParamText2's four fields. Any other field count, such as CanBusInfo's nine, or
        /// a field that does not parse gives false.
        /// </summary>
        public static bool TryConvertToPortInfo(string str, out SerialPortInfo spi)
        {
            spi = null;
            string[] strs = str.Split(new[] { ',' });
            int flag, baudrate, protocol;
            if (strs.Length != 4 || !int.TryParse(strs[0], out flag) || !int.TryParse(strs[2], out baudrate)
                || !int.TryParse(strs[3], out protocol))
            {
                return false;
            }
            spi = new SerialPortInfo(SerialPortType.RS232, strs[1], protocol);
            spi.select = flag == 1;
            spi.baudrate = baudrate;
            return true;
        }

        /// <summary>
        /// id is the port's position in the port list. The protocol settings are written only
        /// when given; the last port also writes how many positions a reader has to scan.
        /// </summary>
        public void WriteToIni(string category, string path, int id, string portIniStr, bool endFlag)
        {
            INIHelper.Write(category, "COM" + id.ToString() + "_CommParams", this.GetParamText(), path);
            if (!string.IsNullOrEmpty(portIniStr))
            {
                INIHelper.Write(category, "COM" + id.ToString() + "_Protocol", portIniStr, path);
            }
            if (endFlag)
            {
                INIHelper.Write(category, "COM_Count", (id + 1).ToString(), path);
            }
        }
    }
}
