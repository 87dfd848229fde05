/*
 * Holds the settings of one communication port and its protocol, either read from an XML node or
 * created for a given port number.
 */
using System;
using System.Xml;

namespace ScriptEditor
{
    [Serializable()]
    public class ProtocolDataStruct:DataBase
    {
        public ushort PortID { get; set; } = 1;
        public string PortLabel { get; set; } = "";    //com1,com2..., only temporary
        public ProtocolType Protocol { get; set; } = ProtocolType.ModbusPoll;
        public ushort Slave { get; set; } = 1;
        public uint CycleTime { get; set; } = 200;
        public uint DelayTime { get; set; } = 10;
        public uint ResponseTimeout { get; set; } = 100;
        public uint MultiRead { get; set; } = 64;
        public DisableEnableType ScreenOptimize { get; set; } = DisableEnableType.Disable;
        public SaveDataType SaveData { get; set; } = SaveDataType.NotSave;
        public uint SaveDataFlag { get; set; } = 1;
        public ProtocolDataStruct(ushort label)
        {
            PortID = label;
        }
        public ProtocolDataStruct(ref XmlNode xn)
        {
            XmlToWidget(ref xn);
        }
        /// <summary>
        /// PortID given here replaces whatever XmlToWidget read from the node.
        /// </summary>
        public ProtocolDataStruct(ref XmlNode xn,ushort portId)
        {
            XmlToWidget(ref xn);
            PortID = portId;
        }
        public ProtocolDataStruct(XmlNode xn)
        {
            XmlToWidget(ref xn);
        }
        /// <summary>
        /// Joins the protocol settings as comma-separated numbers in a fixed order, with enums
        /// written as their integer values; PortID, PortLabel and SaveDataFlag are left out. With
        /// default settings, fields two to six read 1,200,10,100,64.
        /// </summary>
        public string GetProtocolInfo()
        {
            string str = ((int)Protocol).ToString();
            str += "," + Slave.ToString();
            str += "," + CycleTime.ToString();
            str += "," + DelayTime.ToString();
            str += "," + ResponseTimeout.ToString();
            str += "," + MultiRead.ToString();
            str += "," + ((int)ScreenOptimize).ToString();
            str += "," + ((int)SaveData).ToString();
            return str;
        }
    }
}
