/*
 * Keeps per-port communication settings for serial and CAN ports, binds them to settings panels
 * placed in a WinForms GroupBox, and describes variables by name, sub-name, port and slave.
 * ComPortItem parses a label such as "2-CAN" into an ID and a port type. It then creates either a
 * SerialPortInfo with a PortItems_RS panel or a CanBusInfo with a PortItems_CAN panel, and passes
 * the info object to the panel by reference. TryConvertToPorts parses saved comma-separated lines
 * and copies them by position onto the existing ports' info objects, and each port writes itself
 * back to an INI file or to a text line. VarInfo converts between its fields, the "Name/Sub
 * [port,slave]" display text and a five-field comma text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace Extension
{
    /// <summary>
    /// Settings of one CAN port; ComPortItem passes the same instance by ref to its PortItems_CAN
    /// panel.
    /// </summary>
    public class CanBusInfo
    {
        public int frameType;
        public int frameFormat;
        public uint IDValue;
        public int baudrate;
        public int filterType;
        public uint acceptanceCode;
        public uint maskCode;
        public int protocolType = 1;
        public bool select;

        /// <summary>
        /// Baudrate is 1000 and protocol 1 unless given. Every other number starts at zero, except
        /// the mask, which starts with all 32 bits set.
        /// </summary>
        public CanBusInfo(int baudrate_in = 1000, int protocol = 1)
        {
            this.frameType = 0;
            this.frameFormat = 0;
            this.IDValue = 0;
            this.baudrate = baudrate_in;
            this.filterType = 0;
            this.acceptanceCode = 0;
            this.maskCode = 0xffffffff;
            this.protocolType = protocol;
            this.select = false;
        }

        /// <summary>
        /// Copies every field from cbi into this instance, so any holder of this reference sees the
        /// new values without a new object being handed out.
        /// </summary>
        public void SetCanBusInfo(CanBusInfo cbi)
        {
            this.select = cbi.select;
            this.frameType = cbi.frameType;
            this.frameFormat = cbi.frameFormat;
            this.IDValue = cbi.IDValue;
            this.baudrate = cbi.baudrate;
            this.filterType = cbi.filterType;
            this.acceptanceCode = cbi.acceptanceCode;
            this.maskCode = cbi.maskCode;
            this.protocolType = cbi.protocolType;
            this.select = cbi.select;
        }

        /// <summary>
        /// Does not read the instance; 500 gives "500kbps".
        /// </summary>
        public string ToBaudrateText(int baudrate_in)
        {
            return baudrate_in.ToString() + "kbps";
        }
        /// <summary>
        /// Eight comma-separated fields in the order frame type, frame format, ID, baudrate, filter
        /// type, acceptance code, mask, protocol, with the select flag left out; this is the text
        /// WriteToIni stores.
        /// </summary>
        public string GetParamText()
        {
            return this.frameType.ToString() + "," + this.frameFormat.ToString() + ","
            + this.IDValue.ToString() + "," + this.baudrate.ToString() + ","
            + this.filterType.ToString() + "," + this.acceptanceCode.ToString() + ","
            + this.maskCode.ToString() + "," + this.protocolType.ToString();
        }
        /// <summary>
        /// Same layout as GetParamText with the select flag first as "1" or "0", giving the nine
        /// fields TryConvertToCanInfo reads back in the same order; defaults give
        /// "0,0,0,0,1000,0,0,4294967295,1".
        /// </summary>
        public string GetParamText2()
        {
            return (this.select ? "1" : "0") + "," + this.frameType.ToString() + "," + this.frameFormat.ToString() + ","
           + this.IDValue.ToString() + "," + this.baudrate.ToString() + ","
           + this.filterType.ToString() + "," + this.acceptanceCode.ToString() + ","
           + this.maskCode.ToString() + "," + this.protocolType.ToString();
        }

        /// <summary>
        /// Reads the nine-field layout of GetParamText2. A field that fails to parse leaves that
        /// member unchanged, and with fewer than nine fields nothing changes. The result is true in
        /// either case, so TrySplitSerialInfo keeps a CanBusInfo for any comma line that
        /// SerialPortInfo rejects.
        /// </summary>
        public bool TryConvertToCanInfo(string str)
        {
            string[] strVarInfoArray = str.Split(new[] { ',' });
            if (strVarInfoArray.Length >= 9)
            {
                int flag;
                if (int.TryParse(strVarInfoArray[0], out flag))
                {
                    // Only exactly 1 selects; 0, 2 or any other number clears the flag.
                    this.select = flag == 1;
                }
                int frameTypeInput;
                if (int.TryParse(strVarInfoArray[1], out frameTypeInput))
                {
                    this.frameType = frameTypeInput;
                }
                int frameFormatInput;
                if (int.TryParse(strVarInfoArray[2], out frameFormatInput))
                {
                    this.frameFormat = frameFormatInput;
                }
                UInt32 IDValueInput;
                if (UInt32.TryParse(strVarInfoArray[3], out IDValueInput))
                {
                    this.IDValue = IDValueInput;
                }
                int baudrateInput;
                if (int.TryParse(strVarInfoArray[4], out baudrateInput))
                {
                    this.baudrate = baudrateInput;
                }
                int filterTypeInput;
                if (int.TryParse(strVarInfoArray[5], out filterTypeInput))
                {
                    this.filterType = filterTypeInput;
                }
                UInt32 acceptanceCodeInput;
                if (UInt32.TryParse(strVarInfoArray[6], out acceptanceCodeInput))
                {
                    this.acceptanceCode = acceptanceCodeInput;
                }
                UInt32 maskCodeInput;
                if (UInt32.TryParse(strVarInfoArray[7], out maskCodeInput))
                {
                    this.maskCode = maskCodeInput;
                }
                int protocolTypeInput;
                if (int.TryParse(strVarInfoArray[8], out protocolTypeInput))
                {
                    this.protocolType = protocolTypeInput;
                }
            }
            return true;
        }
        /// <summary>
        /// Parses into a fresh default instance, so fields that fail to parse keep the constructor
        /// defaults: baudrate 1000, protocol 1 and an all-ones mask.
        /// </summary>
        public static bool TryConvertToCanInfo(string str, out CanBusInfo cbi)
        {
            cbi = new CanBusInfo();
            return cbi.TryConvertToCanInfo(str);
        }

        public SerialPortType PortType
        {
            get { return SerialPortType.CAN; }
        }

        /// <summary>
        /// The key is "CAN" plus the id, so id 2 writes key "CAN2_CommParams" under the given
        /// section with the eight-field text.
        /// </summary>
        public void WriteToIni(string category, string path, int id)
        {
            INIHelper.Write(category, "CAN" + id.ToString() + "_CommParams", this.GetParamText(), path);
        }
    }

    /// <summary>
    /// One port entry holding a label, an ID, a type, the matching settings object and its panel.
    /// Only the pair matching PortType is created and the other pair stays null, so members that
    /// touch canInfo or serInfo choose the side by PortType first.
    /// </summary>
    public class ComPortItem
    {
        // variables
        // GroupBox 每个Item需要的大小
        public static Size groupBoxSize = new Size(284, 267);

        // variables
        protected CanBusInfo canInfo;
        protected SerialPortInfo serInfo;
        protected PortItems_RS items_RS;
        protected PortItems_CAN items_CAN;

        private string mPortLabel = "";


        /// <summary>
        /// Parses typeStr as "&lt;id&gt;-&lt;type&gt;"; "3-RS485" gives PortID 3, PortType RS485, a
        /// SerialPortInfo built from portName and protocalIndex, and an RS panel. The text after
        /// the first dash must equal an enum name exactly. When it doesn't, or there is no valid
        /// number before a dash, no info or panel is created and PortType keeps its default value.
        /// </summary>
        public ComPortItem(string typeStr, string portName = "", bool selectFlag = false,int protocalIndex = 1)
        {
            if (String.IsNullOrEmpty(typeStr))
            {
                // Null or empty type text falls back to the first RS232 port.
                this.PortLabel = "1-RS232";
            }
            else
            {
                this.PortLabel = typeStr;
            }
            // The PortLabel setter ignores labels it cannot parse and leaves the empty initial
            // label, so this check then fails and the constructor does nothing more.
            if (this.PortLabel.Contains('-'))
            {
                string[] strArray = this.PortLabel.Split(new[] { '-' });
                if (strArray.Count() >= 2)
                {
                    if (strArray[1].Length > 0)
                    {
                        foreach (SerialPortType type in Enum.GetValues(typeof(SerialPortType)))
                        {
                            if (type.ToString() == strArray[1])
                            {
                                this.PortType = type;
                                switch (type)
                                {
                                    case SerialPortType.RS232:
                                    case SerialPortType.RS485:
                                        this.serInfo = new SerialPortInfo(type, (portName.Length > 0 ? portName : ""), protocalIndex);
                                        this.items_RS = new PortItems_RS(this.PortLabel, ref this.serInfo);
                                        break;
                                    case SerialPortType.CAN:
                                        this.canInfo = new CanBusInfo(1000, 1);
                                        this.items_CAN = new PortItems_CAN(this.PortLabel, ref this.canInfo);
                                        break;
                                }
                                // Stops at the first matching type name.
                                return;
                            }
                        }
                    }
                }
            }
        }
        // 端口序号ID
        public UInt16 PortID { get; set; }
        // 端口类型
        public SerialPortType PortType { get; set; }

        //变量ID编号和描述字符串
        public string PortLabel
        {
            get { return this.mPortLabel; }
            // Accepts only text with a dash and a UInt16 before the first dash; other text is
            // ignored, and both the label and PortID keep their previous values. Null or empty
            // resets to "1-RS232" with PortID 1.
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    this.mPortLabel = "1-RS232";
                    this.PortID = 1;
                }
                else
                {
                    UInt16 tmpId;
                    if (value.Contains('-') && UInt16.TryParse(value.Split(new[] { '-' })[0], out tmpId))
                    {
                        this.mPortLabel = value;
                        // ID 0 is raised to 1, so "0-CAN" keeps its label but gets PortID 1.
                        this.PortID = ((tmpId <= 0) ? (UInt16)1 : tmpId);
                    }
                }

            }
        }
        public bool Checked
        {
            // Reads and writes the select flag of whichever settings object PortType names; a set
            // also updates the matching panel's Checked state.
            get { return (this.PortType == SerialPortType.CAN) ? this.canInfo.select : this.serInfo.select; }
            set
            {
                if (this.PortType == SerialPortType.CAN)
                {
                    this.canInfo.select = value;
                    this.items_CAN.Checked = value;
                }
                else
                {
                    this.serInfo.select = value;
                    this.items_RS.Checked = value;
                }
            }
        }
        /// <summary>
        /// Only serial ports take the protocol change; for a CAN port serInfo is null and the call
        /// does nothing.
        /// </summary>
        public void UpdateProtocalType(int type_id)
        {
            if (this.serInfo != null)
                this.serInfo.UpdatePortProtocalType(type_id);
        }

        /// <summary>
        /// Other ports may not use the same port name as this one; the comparison against this
        /// port's own info, or a CAN port, always passes.
        /// </summary>
        public bool PortValid(ref SerialPortInfo spi, string portName)
        {
            // The == operator compares references here, so only the very same SerialPortInfo
            // object counts as this port's own.
            if (this.serInfo == spi || this.serInfo == null)
            {
                return true;
            }
            return (this.serInfo.portName != portName);
        }
        // 获取串口选择位置
        public Point GetItemBoxPos(int boxID, Size boxSize)
        {
            // Places two items per row: boxID gives row boxID / 2 and column boxID % 2. Columns
            // step by the box width, with a 10-pixel gap before each, so boxID 3 lands in column 1
            // at x = 284 + 2 * 10 = 304.
            int lineH = (boxID / 2);
            int lineW = (boxID % 2);
            lineH = lineH * boxSize.Width + (lineH + 1) * 15;
            lineW = lineW * boxSize.Width + (lineW + 1) * 10;
            return new Point(lineW, lineH);
        }

        /// <summary>
        /// Pushes the current settings into the panel, adds the panel to gb and places it by
        /// portNum using the fixed groupBoxSize; portNum is a zero-based slot and does not depend
        /// on PortID.
        /// </summary>
        public void UpdateLocationAndInfo(int portNum, ref GroupBox gb)
        {
            if (this.PortType == SerialPortType.CAN)
            {
                this.items_CAN.SetPortInfo(ref this.canInfo);
                // 添加到界面
                gb.Controls.Add(this.items_CAN);
                this.items_CAN.Location = this.GetItemBoxPos(portNum, groupBoxSize);
            }
            else
            {
                this.items_RS.SetPortInfo(ref this.serInfo);
                // 添加到界面
                gb.Controls.Add(this.items_RS);
                this.items_RS.Location = this.GetItemBoxPos(portNum, groupBoxSize);
            }
        }

        /// <summary>
        /// Protocol type 0 is the value treated as Modbus, both here and in IsMbPort.
        /// </summary>
        public bool UseModbusProtocol()
        {
            if (PortType == SerialPortType.CAN)
            {
                return canInfo.protocolType == 0;
            }
            else
            {
                return serInfo.protocolType == 0;
            }
           
        }
        /// <summary>
        /// True only for a checked port of a known type whose settings object exists and uses
        /// protocol 0; any other PortType gives false.
        /// </summary>
        public bool IsMbPort()
        {
            switch (this.PortType)
            {
                case SerialPortType.RS232:
                    return this.serInfo != null && this.Checked && this.serInfo.protocolType == 0;
                case SerialPortType.RS485:
                    return this.serInfo != null && this.Checked && this.serInfo.protocolType == 0;
                case SerialPortType.CAN:
                    return this.canInfo != null && this.Checked && this.canInfo.protocolType == 0;
            }
            return false;
        }

        // 转换串口字符串
        public static void TrySplitSerialInfo(string str, ref List<SerialPortInfo> spis,ref List<CanBusInfo> cbis)
        {
            // Lines without a comma are skipped. A line that SerialPortInfo accepts goes to spis;
            // any other line is parsed as CAN settings into cbis.
            if (str.Contains(","))
            {
                SerialPortInfo spi;
                if (SerialPortInfo.TryConvertToPortInfo(str, out spi))
                {
                    spis.Add(spi);
                }
                else
                {
                    CanBusInfo cbi;
                    if(CanBusInfo.TryConvertToCanInfo(str,out cbi))
                    {
                        cbis.Add(cbi);
                    }
                }
            }
        }
        // 将字符数组转为端口列表
        public static void TryConvertToPorts(string[] array, ref List<ComPortItem> portLib)
        {
            // Settings are applied by position, not by port ID: the n-th parsed serial line goes
            // to the n-th serial port in portLib order, and the same holds for CAN. Extra lines or
            // extra ports are left over, so three serial lines and two serial ports update two
            // ports and drop the third line. No ports are created or removed.
            List<SerialPortInfo> infoLib = new List<SerialPortInfo>();
            List<CanBusInfo> can_infoLib = new List<CanBusInfo>();
            foreach (string str in array)
            {
                TrySplitSerialInfo(str, ref infoLib, ref can_infoLib);
            }
            List<SerialPortInfo> spiFromPi = new List<SerialPortInfo>();
            List<CanBusInfo> cbiFromPi = new List<CanBusInfo>();
            for (int i = 0; i < portLib.Count; i++)
            {
                if (portLib[i].PortType == SerialPortType.CAN)
                {
                    cbiFromPi.Add(portLib[i].canInfo);
                }
                else
                {
                    // Any port whose type is not CAN is treated as serial here.
                    spiFromPi.Add(portLib[i].serInfo);
                }
                   
            }
            for (int i = 0; i < (infoLib.Count <= spiFromPi.Count ? infoLib.Count : spiFromPi.Count); i++)
            {
                // Copies into the existing info objects, so every holder of those references sees
                // the loaded values.
                spiFromPi[i].SetPortInfo(infoLib[i]);
            }
            for (int i = 0; i < (can_infoLib.Count <= cbiFromPi.Count ? can_infoLib.Count : cbiFromPi.Count); i++)
            {
                cbiFromPi[i].SetCanBusInfo(can_infoLib[i]);
            }
        }

        // 写入文件
        public void WriteToIni(string category, string path, int id, string portIniStr, bool endFlag)
        {
            // A CAN port writes its CAN settings; the protocol text and end flag are serial only.
            if (this.PortType == SerialPortType.CAN)
            {
                this.canInfo.WriteToIni(category, path, id);
                return;
            }
            this.serInfo.WriteToIni(category, path, id, portIniStr, endFlag);
        }

        public string GetPortInfoStr()
        {
            // Returns GetParamText2 of whichever settings object PortType names; for CAN this is
            // the nine-field layout that TryConvertToPorts can read back.
            if (this.PortType == SerialPortType.CAN)
            {
                return this.canInfo.GetParamText2();
            }
            else return this.serInfo.GetParamText2();
        }
    }

    /// <summary>
    /// 变量信息
    /// </summary>
    [Serializable]
    public class VarInfo
    {
        /// <summary>
        /// ToString shows a Port below 1 as " [Local]"; SetMemoryVarInfo sets both Port and Slave
        /// to 0.
        /// </summary>
        public UInt16 Port = 0, Slave = 0;
        /// <summary>
        /// When true, the variable is addressed as VarName/SubVarName.
        /// </summary>
        public bool IsSubVar = false;
        private string mVarName;    //Saved
        private string mSubVarName;    //Saved;

        #region 属性
        /// <summary>
        /// 变量名称
        /// </summary>
        [Browsable(false)]
        public string VarName
        {
            // Null reads as empty, so callers can use Length without a null check.
            get { return this.mVarName ?? ""; }
            set { this.mVarName = value ?? ""; }
        }

        /// <summary>
        /// 子变量名称
        /// </summary>
        [Browsable(false)]
        public string SubVarName
        {
            get { return this.mSubVarName ?? ""; }
            set { this.mSubVarName = value ?? ""; }
        }

        /// <summary>
        /// 变量为空
        /// </summary>
        [Browsable(false)]
        public bool IsEmpty
        {
            get
            {
                // A sub-variable counts as empty when either part is empty.
                if (this.IsSubVar)
                {
                    return (this.VarName.Length == 0 || this.SubVarName.Length == 0);
                }
                return (this.VarName.Length == 0);
            }
        }
        #endregion 属性

        #region 构造
        /// <summary>
        /// 构造
        /// </summary>
        public VarInfo()
        {
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="varNameIn"></param>
        /// <param name="port_id"></param>
        /// <param name="slave_id"></param>
        public VarInfo(string varNameIn, UInt16 port_id = 1, UInt16 slave_id = 1)
        {
            this.Port = port_id;
            this.Slave = slave_id;
            // Text with '/' is split into a name and a sub-name, so "Motor/Speed" gives VarName
            // "Motor" and SubVarName "Speed"; anything after a second slash is dropped.
            if (varNameIn.Contains('/'))
            {
                string[] vars = varNameIn.Split(new[] { '/' });
                this.mVarName = vars[0];
                this.mSubVarName = vars[1];
                this.IsSubVar = true;
                return;
            }
            this.mVarName = varNameIn ?? "";
            this.mSubVarName = "";
            this.IsSubVar = false;
        }

        /// <summary>
        /// 复制
        /// </summary>
        /// <param name="val"></param>
        public VarInfo(VarInfo val)
        {
            this.mVarName = val.VarName ?? "";
            this.Port = val.Port;
            this.Slave = val.Slave;
            this.mSubVarName = val.SubVarName;
            this.IsSubVar = val.IsSubVar;
        }

        public void CopyFrom(VarInfo val)
        {
            this.mVarName = val.VarName ?? "";
            this.mSubVarName = val.SubVarName ?? "";
            this.Port = val.Port;
            this.Slave = val.Slave;
            this.IsSubVar = val.IsSubVar;
        }
        #endregion 构造

        // 通过 Slave 批量更新
        public void ChangeSlave(UInt16 oldSlave, UInt16 newSlave)
        {
            // Only variables on oldSlave move, so calling this on each variable moves a whole
            // slave's set at once.
            if (this.Slave == oldSlave)
            {
                this.Slave = newSlave;
            }
        }
        // 获取字符串
        public string GetVarStr()
        {
            // Returns the stored form "Name" or "Name/Sub" and also normalizes the state: an empty
            // name clears everything, and an empty sub-name turns IsSubVar off.
            if (string.IsNullOrEmpty(this.VarName))
            {
                this.VarName = "";
                this.SubVarName = "";
                this.IsSubVar = false;
                return "";
            }
            else if (this.IsSubVar)
            {
                if (string.IsNullOrEmpty(this.SubVarName))
                {
                    this.SubVarName = "";
                    this.IsSubVar = false;
                    return this.VarName;
                }
                return this.VarName + '/' + this.SubVarName;
            }
            return this.VarName;
        }

        /// <summary>
        /// 复位
        /// </summary>
        public void Reset()
        {
            // Port keeps its value; only Slave is zeroed.
            this.VarName = "";
            this.SubVarName = "";
            this.IsSubVar = false;
            this.Slave = 0;
        }
        // 设置内存变量
        public void SetMemoryVarInfo(string varName)
        {
            // Port and Slave 0 make the variable local, so ToString shows it with " [Local]".
            this.VarName = varName;
            this.SubVarName = "";
            this.Port = 0;
            this.Slave = 0;
            this.IsSubVar = false;
        }
        /// <summary>
        /// 更新变量名称
        /// </summary>
        /// <param name="new_var_name"></param>
        public void ResetVarName(string new_var_name)
        {
            // Uses the same split rule as the string constructor, but Port and Slave are kept.
            if (new_var_name.Contains('/'))
            {
                string[] vars = new_var_name.Split(new[] { '/' });
                this.mVarName = vars[0];
                this.mSubVarName = vars[1];
                this.IsSubVar = true;
                return;
            }
            this.mVarName = new_var_name ?? "";
            this.mSubVarName = "";
            this.IsSubVar = false;
        }

        //获取变量信息
        public static VarInfo GetVarInfo(string varStr)
        {
            // Null or empty text gives an empty VarInfo with Port and Slave 0.
            VarInfo vi = new VarInfo();
            if (!string.IsNullOrEmpty(varStr))
            {
                if (varStr.Contains('/'))
                {
                    string[] vars = varStr.Split(new[] { '/' });
                    vi.VarName = vars[0];
                    vi.SubVarName = vars[1];
                    vi.IsSubVar = true;
                }
                else
                {
                    vi.VarName = varStr;
                    vi.IsSubVar = false;
                }
            }
            return vi;
        }

        #region 重载
        /// <summary>
        /// 文本
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Builds the display text: the name, "/sub" when there is a sub-name, then " [Local]"
            // for Port 0 or " [port,slave]", e.g. "Motor/Speed [2,5]". An empty sub-name clears
            // IsSubVar as a side effect.
            if (this.VarName == null)
            {
                this.VarName = "";
                return "";
            }
            else if (this.VarName.Length == 0) return "";
            else if (this.IsSubVar)
            {
                if (this.SubVarName == null)
                {
                    this.SubVarName = "";
                    this.IsSubVar = false;
                    return (this.VarName + (this.Port < 1 ? " [Local]" : " [" + this.Port.ToString() + "," + this.Slave.ToString() + "]"));
                }
                else if (this.SubVarName.Length == 0)
                {
                    this.IsSubVar = false;
                    return (this.VarName + (this.Port < 1 ? " [Local]" : " [" + this.Port.ToString() + "," + this.Slave.ToString() + "]"));
                }
                else return (this.VarName + '/' + this.SubVarName + (this.Port < 1 ? " [Local]" : " [" + this.Port.ToString() + "," + this.Slave.ToString() + "]"));
            }
            return (this.VarName + (this.Port < 1 ? " [Local]" : " [" + this.Port.ToString() + "," + this.Slave.ToString() + "]"));
        }
        #endregion 重载

        // 转换存储格式
        public static VarInfo ConvertFromString(string var_info_str)
        {
            // Parses the " [port,slave]" form of ToString. For "Motor/Speed [2,5]" the part before
            // '[' is "Motor/Speed " and loses its one trailing space, while pos stays 12, the
            // length before that removal. outStr then becomes "[2,5]", and its numbers give Port 2
            // and Slave 5. Text with no '[', an empty name, or a bracket without two UInt16
            // values, such as " [Local]", gives null.
            if (String.IsNullOrEmpty(var_info_str))
            {
                return null;
            }
            string[] strArray = var_info_str.Split(new[] { '[' });
            if (strArray.Length >= 2)
            {
                string ids = strArray[0];
                if (!String.IsNullOrEmpty(ids))
                {
                    int pos = ids.Length;
                    if (ids[pos - 1] == ' ') ids = ids.Remove(pos - 1, 1);
                    VarInfo vi = new VarInfo();
                    if (ids.Contains('/'))
                    {
                        string[] vars = ids.Split(new[] { '/' });
                        vi.VarName = vars[0];
                        vi.SubVarName = vars[1];
                        vi.IsSubVar = true;
                    }
                    else
                    {
                        vi.VarName = ids;
                        vi.IsSubVar = false;
                    }
                    string outStr = var_info_str.Remove(0, pos);
                    if (outStr.Contains('[') && outStr.Contains(']'))
                    {
                        string[] vars1 = outStr.Replace("[", "").Replace("]", "").Replace(" ", "").Split(new[] { ',' });
                        UInt16 d0, d1;
                        if (vars1.Length >= 2 && UInt16.TryParse(vars1[0], out d0) && UInt16.TryParse(vars1[1], out d1))
                        {
                            vi.Port = d0;
                            vi.Slave = d1;
                            return vi;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Writes five comma fields, name, sub-name, port, slave and IsSubVar as "True" or "False",
        /// e.g. "Motor,Speed,2,5,True"; ConvertFormXml reads this layout.
        /// </summary>
        public static string ConvertToStr(VarInfo vi)
        {
            return vi.VarName + "," + vi.SubVarName + "," + vi.Port.ToString() + "," + vi.Slave.ToString() + "," + vi.IsSubVar.ToString();
        }

        /// <summary>
        /// Needs at least five comma fields, else it returns false with an empty VarInfo. Port,
        /// slave and the flag use Parse, so non-numeric or non-boolean text throws instead of
        /// returning false. A non-empty sub-name sets IsSubVar even when the flag field says False.
        /// </summary>
        public static bool ConvertFormXml(string str, out VarInfo vi)
        {
            vi = new VarInfo();

            string[] xmlItem = str.Split(new[] { ',' });
            if (xmlItem.Length >= 5)
            {
                vi.VarName = xmlItem[0];
                vi.SubVarName = xmlItem[1];
                vi.Port = UInt16.Parse(xmlItem[2]);
                vi.Slave = UInt16.Parse(xmlItem[3]);
                vi.IsSubVar = (xmlItem[1].Length > 0 || bool.Parse(xmlItem[4]));

                return true;
            }
            return false;
        }

        /// <summary>
        /// 是否与参数相等
        /// </summary>
        /// <param name="vi"></param>
        /// <returns></returns>
        public bool IsEqualTo(VarInfo vi)
        {
            // Name, port and slave must match. The sub-name is compared only when this instance is
            // a sub-variable, so two plain variables are equal whatever their sub-name fields
            // hold.
            if (this.VarName == vi.VarName && this.Port == vi.Port && this.Slave == vi.Slave)
            {
                if (this.IsSubVar)
                {
                    if (this.IsSubVar == vi.IsSubVar && this.SubVarName == vi.SubVarName)
                    {
                        return true;
                    }
                }
                else if (!vi.IsSubVar) return true;
            }
            return false;
        }
    }

    // 绑定纯画面变量
    [Serializable]
    public class BindScrVarInfo
    {
        public string varName = "";
        public UInt16 Port = 1, Slave = 0;
        public int screen = 0;
        /// <summary>
        /// Copies the name, port and slave from vi; the sub-name and IsSubVar are not kept.
        /// </summary>
        public BindScrVarInfo(ref VarInfo vi, int scr)
        {
            this.varName = vi.VarName;
            this.Port = vi.Port;
            this.Slave = vi.Slave;
            this.screen = scr;
        }
    }
}
