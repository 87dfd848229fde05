/*
 * Keeps one process-wide list of port items (portLib) and shows it as a dialog in which the user
 * checks the ports to use. The list is built from a label group read out of port.sys, paired with
 * the serial port names the machine reports. The constructor loads port.sys, builds portLib for
 * the selected label group and lays out the items. UpdatePorts and TryConvertToPorts set check
 * states from a label string joined by '_'. Almost all state is static, so every instance and the
 * static helpers share portLib, selectedPortLabels and the label groups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Extension {
    public class ComPortManager : Form {
        /// <summary>
        /// True when more than one item is checked; UpdatePortSlectorFlag and CheckSelectedPortNum
        /// recompute it from portLib.
        /// </summary>
        public bool showPortSelector;
        /// <summary>
        /// Set by UpdatePortSlectorFlag when at least one checked item reports UseModbusProtocol.
        /// </summary>
        public bool modbusEnable;

        // 窗体不联动的项，如果串口名不需要变化，在此处设置：
        public static bool port_check_enable = false;
        /// <summary>
        /// Starting point for GetPorts when port names are handed to new items; SetInitPortName may
        /// replace it with another reported port name.
        /// </summary>
        public static string defaultPortName = "COM1";
        public static int defaultBaudrate = 115200;

        // 串口名称的可选择范围
        public string initPortsText = "1-RS232";

        public static readonly int[] baudrates = {
            110,
            300,
            600,
            1200,
            2400,
            4800,
            9600,
            19200,
            38400,
            57600,
            115200,
            230400,
            460800,
            921600
        };

        /// <summary>
        /// Labels of the checked items, rebuilt by UpdateItems and UpdatePortSlectorFlag;
        /// GetSelectedPortLabels and GetSelectedPortIds filter the active group against it.
        /// </summary>
        protected static List<string> selectedPortLabels = new List<string>();
        /// <summary>
        /// One label list per group key read from port.sys; the constructor indexes it with
        /// selectedPortLabelType, so port.sys must hold a valid line for that group or the lookup
        /// throws KeyNotFoundException.
        /// </summary>
        protected static Dictionary<ComPortLabelType, List<string>> portLabelTypes = new Dictionary<ComPortLabelType, List<string>>();
        /// <summary>
        /// Static, so a group chosen through InitPortLabels stays chosen for later instances of the
        /// dialog.
        /// </summary>
        protected static ComPortLabelType selectedPortLabelType = ComPortLabelType.multiPortCan;

        protected Label comPortTip = new Label();

        //正在使用的通讯端口列表，原始数据来于port.sys
        protected static List<ComPortItem> portLib = new List<ComPortItem>();

        /// <summary>
        /// InitializeComponent must run before UpdateItems, which moves portSelectGroup and the
        /// buttons. port_check_enable goes back to false here and is set to true again only by
        /// UpdatePorts.
        /// </summary>
        public ComPortManager() {
            port_check_enable = false;
            InitializeComponent();

            this.comPortTip.Text = "提示：RS232/RS485为屏上物理端口；串口号用于仿真调试！";

            LoadPortFile();
            var portLabels = portLabelTypes[selectedPortLabelType];
            AddPort(portLabels, GetPorts(defaultPortName, portLabels.Count));
            UpdateItems();
        }

        /// <summary>
        /// Each non-empty line is split on '_'; the first field must name a group and the later
        /// fields are its labels. For example, "common_1-RS232_2-RS485" maps common to [1-RS232,
        /// 2-RS485]. A second line for the same group makes Dictionary.Add throw ArgumentException.
        /// </summary>
        protected void LoadPortFile(string fileName = "port.sys") {
            portLabelTypes.Clear();

            var lines = File.ReadAllLines(Application.StartupPath + @"\Resources\SystemFiles\" + fileName);
            foreach (string l in lines) {
                if (!string.IsNullOrEmpty(l)) {
                    string[] strs = l.Split('_');
                    if (strs.Length > 1) {
                        if (strs[0] == "common" || strs[0] == "multiPort" || strs[0] == "multiPortCan") {
                            if (CheckPortLabel(ref strs, out List<string> list)) {
                                var portType = (ComPortLabelType)Enum.Parse(typeof(ComPortLabelType), strs[0]);
                                portLabelTypes.Add(portType, list);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps each field from startPos onward whose text contains RS232, RS485 or CAN. It
        /// returns false when none remain, so LoadPortFile skips that line.
        /// </summary>
        private bool CheckPortLabel(ref string[] strs, out List<string> list, int startPos = 1) {
            list = new List<string>();
            for (int i = startPos; i < strs.Length; i++) {
                if (strs[i].Contains("RS232") || strs[i].Contains("RS485") || strs[i].Contains("CAN")) {
                    list.Add(strs[i]);
                }
            }
            return list.Count > 0;
        }

        /// <summary>
        /// Acts only on a different group that port.sys defined. AddPort rebuilds portLib with
        /// unchecked items, so all earlier check states are lost.
        /// </summary>
        public void InitPortLabels(ComPortLabelType cplt) {
            if (selectedPortLabelType != cplt) {
                if (portLabelTypes.ContainsKey(cplt)) {
                    selectedPortLabelType = cplt;
                    var portLabels = portLabelTypes[selectedPortLabelType];
                    AddPort(portLabels, GetPorts(defaultPortName, portLabels.Count));
                    UpdateItems();
                }
            }
        }

        /// <summary>
        /// Lays out the items and re-syncs selectedPortLabels; with an empty portLib nothing
        /// changes. Null items are skipped without using up a layout slot, so num counts only the
        /// items that were placed.
        /// </summary>
        public void UpdateItems() {
            int N = portLib.Count;
            if (N > 0) {
                int num = 0;
                portSelectGroup.Controls.Clear();
                for (int i = 0; i < N; i++) {
                    ComPortItem cpi = portLib[i];
                    if (cpi != null) {
                        cpi.UpdateLocationAndInfo(num++, ref portSelectGroup);
                    }
                }

                // 刷新备用的串口号列表
                selectedPortLabels.Clear();
                foreach (ComPortItem cpi in portLib) {
                    if (cpi != null && cpi.Checked) {
                        selectedPortLabels.Add(cpi.PortLabel);
                    }
                }

                // After this step at least one port is always selected: if nothing was checked,
                // the first item is checked.
                if (selectedPortLabels.Count == 0 && portLib.Count > 0) {
                    portLib[0].Checked = true;
                    selectedPortLabels.Add(portLib[0].PortLabel);
                }

                // The tip label goes back in after Controls.Clear and sits below the first row of
                // items.
                portSelectGroup.Controls.Add(comPortTip);
                comPortTip.Location = new Point(20, ComPortItem.groupBoxSize.Height + 20);
                comPortTip.Size = new Size(2 * ComPortItem.groupBoxSize.Width, 20);

                // Items go two per row. With 3 items: w = 2 columns, giving 2*groupBoxSize.Width +
                // 45; h = (3-1)/2+1 = 2 rows, giving 2*groupBoxSize.Width + 45, because the row
                // count is also scaled by groupBoxSize.Width.
                int w = num >= 2 ? 2 : num;
                w = w * ComPortItem.groupBoxSize.Width + (w + 1) * 15;
                int h = (num - 1) / 2 + 1;
                h = h * ComPortItem.groupBoxSize.Width + (h + 1) * 15;

                portSelectGroup.Size = new Size(w, h);
                Size = new Size(w + 40, h + okButton.Height + okButton.Height + 20);
                // OK goes one button width left of the form's centre and Cancel one button width
                // right of it.
                okButton.Location = new Point(this.Size.Width / 2 - okButton.Width, this.Height - okButton.Height - 40);
                cancelButton.Location = new Point(this.Size.Width / 2 + cancelButton.Width, this.Height - cancelButton.Height - 40);
            }
        }

        private void CancelButton_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Ids of the checked items whose IsMbPort is true; the set merges duplicate ids.
        /// </summary>
        public HashSet<ushort> GetMbPorts() {
            var modbusPorts = new HashSet<ushort>();
            foreach (var item in portLib) {
                if (item.Checked && item.IsMbPort()) {
                    modbusPorts.Add(item.PortID);
                }
            }
            return modbusPorts;
        }

        /// <summary>
        /// Compares the current checked set with oldPorts. With old {1,2} and current {2,3},
        /// removedPorts is {1} and newPorts is {3}. If the current set is empty, removedPorts
        /// becomes oldPorts itself, or null when oldPorts is also empty. If oldPorts is empty,
        /// newPorts becomes the current set. oldPorts must not be null, since the return reads its
        /// Count.
        /// </summary>
        public bool MbPortChanged(HashSet<ushort> oldPorts, out HashSet<ushort> removedPorts, out HashSet<ushort> newPorts) {
            var ports = this.GetMbPorts();
            newPorts = new HashSet<ushort>();
            removedPorts = new HashSet<ushort>();
            if (ports == null || ports.Count == 0) {
                removedPorts = (oldPorts.Count == 0) ? null : oldPorts;
            } else {
                if (oldPorts == null || oldPorts.Count == 0) {
                    newPorts = (ports.Count == 0) ? null : ports;
                } else {
                    //两个列表的差集，用HashSet类效率较高
                    HashSet<ushort> difference = new HashSet<ushort>(oldPorts);
                    difference.UnionWith(ports);
                    foreach (ushort id in difference) {
                        if (oldPorts.Contains(id)) {
                            if (!ports.Contains(id)) {
                                removedPorts.Add(id);
                            }
                        } else {
                            if (ports.Contains(id)) {
                                newPorts.Add(id);
                            }
                        }
                    }
                }
            }
            // True whenever oldPorts is non-empty, even without a change: old {1} with current {1}
            // gives empty difference sets and still returns true.
            return oldPorts.Count > 0 || newPorts.Count > 0;
        }

        /// <summary>
        /// The order matters: check states first, then the flags and selectedPortLabels, then the
        /// layout. An empty label leaves everything as it is.
        /// </summary>
        public void UpdatePorts(string portLabel) {
            if (!string.IsNullOrEmpty(portLabel)) {
                this.TryConvertToPorts(portLabel);
                this.UpdatePortSlectorFlag();
                this.UpdateItems();
                port_check_enable = true;
            }
        }

        /// <summary>
        /// Besides the flags, initPortsText becomes the label of the first checked item, or "" if
        /// none is checked.
        /// </summary>
        private void UpdatePortSlectorFlag() {
            int count = 0;
            int mbCount = 0;
            int ifCount = 0;
            initPortsText = "";
            selectedPortLabels.Clear();
            foreach (ComPortItem cpi in portLib) {
                if (cpi.Checked) {
                    selectedPortLabels.Add(cpi.PortLabel);
                    count++;
                    if (cpi.UseModbusProtocol()) {
                        mbCount++;
                    }
                    if (ifCount == 0) {
                        initPortsText = cpi.PortLabel;
                    }
                    ifCount++;
                }
            }
            showPortSelector = count > 1;
            modbusEnable = mbCount > 0;
        }

        /// <summary>
        /// The flags are recomputed before closing, so the caller can read them after ShowDialog
        /// returns OK.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e) {
            UpdatePortSlectorFlag();
            DialogResult = DialogResult.OK;
            Close();
        }

        // 配置改变后，刷新连接信息
        public void AdjustPortsText(ref IPort ip) {
            // Keeps ip.Ports if it names a checked item; otherwise uses the first checked label,
            // or "" if none is checked. UpdateBindInfo("") is called in every case.
            string str = "";
            // 当前地址信息不变
            foreach (ComPortItem pm in portLib) {
                if (pm.PortLabel == ip.Ports && pm.Checked) {
                    str = ip.Ports;
                    break;
                }
            }

            // 当前地址信息改变，则查找一个地址替换（串口控件、Mb客户端采用）
            if (str == "") {
                // 取一个新的项目
                foreach (ComPortItem pm in portLib) {
                    if (pm.Checked) {
                        str = pm.PortLabel;
                        break;
                    }
                }
            }
            ip.Ports = str;
            ip.UpdateBindInfo("");
        }

        /// <summary>
        /// Returns the label of the first item whose PortID equals vi.Port and whose IsMbPort is
        /// true, whether it is checked or not. Returns "" for an empty vi or when nothing matches.
        /// </summary>
        public string GetMbPortInfo(VarInfo vi) {
            if (!vi.IsEmpty) {
                foreach (ComPortItem pm in portLib) {
                    if (pm.PortID == vi.Port && pm.IsMbPort()) {
                        return pm.PortLabel;
                    }
                }
            }
            return "";
        }

        // 遍历查找索引值，若不存在，则返回-1
        public int GetPortInfo(string portsStr, VarInfo v) {
            // With an empty v, the result is the position of portsStr in portLib. Otherwise the
            // result is v.Port - 1 without any look-up, so v.Port = 2 gives 1. A v.Port of 0 and a
            // label that is not found both give -1.
            if (v.IsEmpty) {
                if (!string.IsNullOrEmpty(portsStr)) {
                    int i = 0;
                    foreach (ComPortItem pm in portLib) {
                        if (pm.PortLabel == portsStr) {
                            return i;
                        }
                        i++;
                    }
                }
            } else if (v.Port > 0) {
                return v.Port - 1;
            }
            return -1;
        }

        /// <summary>
        /// Keys are positions in portLib, so unchecked and CAN ports leave gaps. With RS232 checked
        /// at 0, CAN at 1 and RS485 checked at 2, entries 0 and 2 are written, and only 2 gets the
        /// last flag; the checked CAN port writes its own CAN1 entry.
        /// </summary>
        public void WriteToIni(string category, string path, Dictionary<ushort, string> portIniStrs) {
            // CAN ports are written right away with an empty string and a false flag. The other
            // checked ports are gathered first so the final one written can receive true.
            int i = 0;
            var select = new Dictionary<int, ComPortItem>();
            var miniStrs = new Dictionary<int, string>();
            foreach (ComPortItem pm in portLib) {
                if (pm.Checked && pm.PortType != SerialPortType.CAN) {
                    select.Add(i, pm);
                    // The extra string is used only when portIniStrs holds the port's id and the
                    // port's IsMbPort is true; otherwise "" is written.
                    miniStrs.Add(i, portIniStrs.ContainsKey(pm.PortID) && pm.IsMbPort() ? portIniStrs[pm.PortID] : "");
                } else if (pm.Checked) {
                    pm.WriteToIni(category, path, i, "", false);
                }
                i++;
            }
            var keyList = select.Keys.ToList<int>();
            int lastIndex = keyList.Count - 1;
            for (int j = 0; j <= lastIndex; j++) {
                i = keyList[j];
                select[i].WriteToIni(category, path, i, miniStrs[i], (j == lastIndex));
            }
        }

        /// <summary>
        /// Labels come back in the order of the active group, not in check order. Checked labels
        /// that are not in the active group are left out.
        /// </summary>
        public List<string> GetSelectedPortLabels() {
            var labels = new List<string>();
            var allSelectedPort = portLabelTypes[selectedPortLabelType];
            if (allSelectedPort.Count > 0) {
                for (int i = 0; i < allSelectedPort.Count; i++) {
                    if (selectedPortLabels.Contains(allSelectedPort[i])) {
                        labels.Add(allSelectedPort[i]);
                    }
                }
            }

            return labels;
        }

        /// <summary>
        /// Ids here are positions in the active group plus one, not PortID. With the group
        /// [1-RS232, 2-RS485, 3-CAN], a selected 2-RS485 whose IsMbPort is true yields id 2.
        /// </summary>
        public List<ushort> GetSelectedPortIds() {
            var ids = new List<ushort>();
            var allSelectedPort = portLabelTypes[selectedPortLabelType];
            if (allSelectedPort.Count > 0) {
                for (int i = 0; i < allSelectedPort.Count; i++) {
                    if (selectedPortLabels.Contains(allSelectedPort[i]) && IsMbPort(allSelectedPort[i])) {
                        ids.Add((ushort)(i + 1));
                    }
                }
            }
            return ids;
        }

        public void ApplyResource() {
        }

        // 默认串口串口号的选定，相邻的串口号
        public void SetInitPortName(string exceptName = "COM1") {
            // If defaultPortName is empty, nothing is changed. Otherwise it becomes the first
            // reported port name that differs from exceptName. With ports [COM1, COM3] and
            // exceptName COM1, it becomes COM3; if no other name is reported, it stays as it is.
            if (string.IsNullOrEmpty(defaultPortName)) {
                return;
            }

            var ports = SerialPort.GetPortNames();
            if (ports != null) {
                //赋值的原则是查找下其他串口名称，如果没有其他的可用，则就只能使用默认的串口了
                for (int i = 0; i < ports.Length; i++) {
                    if (ports[i] != exceptName) {
                        defaultPortName = ports[i];
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A string without '_' is treated as a single label. showPortSelector is refreshed even
        /// when str is empty.
        /// </summary>
        public void TryConvertToPorts(string str) {
            if (!string.IsNullOrEmpty(str)) {
                char ch = '_';
                var portLabelArray = str.Contains(ch.ToString()) ? str.Split(ch) : new string[] { str };
                TryConvertToPorts(portLabelArray);
            }
            CheckSelectedPortNum();
        }

        /// <summary>
        /// Refreshes only showPortSelector and leaves selectedPortLabels and modbusEnable alone.
        /// </summary>
        public void CheckSelectedPortNum() {
            int num = 0;
            foreach (ComPortItem cpi in portLib) {
                if (cpi.Checked) {
                    num++;
                }
            }
            showPortSelector = num > 1;
        }

        #region static ConvertToPorts

        // 获取新的串口配置符号，适应于精灵屏本身通讯口的配置修改
        // 从COMi开始，找出其他还空闲的j个串口，保存到一个串口配置符号行中
        // 用于COM1配置符号更改后在后续的配置符号行中查找第一行没有使用过的COMj可用的配置符号行
        public static List<string> GetPorts(string existPort, int count) {
            // Takes names in the order SerialPort.GetPortNames returns them, starting after
            // existPort, or from the start if existPort is absent. With [COM1, COM2, COM3],
            // existPort COM1 and count 3, the result is [COM2, COM3]: fewer than count when names
            // run out.
            var list = new List<string>();
            string[] ports = SerialPort.GetPortNames();
            if (ports != null && ports.Length > 0) {
                var lp = ports.ToList<string>();
                int index = lp.IndexOf(existPort);
                
                index = (index < 0) ? 0 : (index + 1);
                for (int i = index, j = 0; i < lp.Count && j < count; i++, j++) {
                    list.Add(lp[i]);
                }
            }
            return list;
        }

        /// <summary>
        /// 检查串口设备的设置是否正常
        /// </summary>
        /// <param name="spi">返回的端口属性信息</param>
        /// <param name="portName">串口号</param>
        /// <returns>true使能，false禁用</returns>
        public static bool PortValid(ref SerialPortInfo spi, string portName) {
            // Every checked item must accept portName, and the first refusal returns false. An
            // empty portLib, or one with nothing checked, returns true. spi is passed to each
            // checked item in turn.
            if (portLib.Count > 0) {
                foreach (ComPortItem item in portLib) {
                    if (item.Checked) {
                        if (!item.PortValid(ref spi, portName)) {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The first item with this label decides, whether it is checked or not; an unknown label
        /// gives false.
        /// </summary>
        public static bool IsMbPort(string portLabel) {
            for (int i = 0; i < portLib.Count; i++) {
                if (portLib[i].PortLabel == portLabel) {
                    return portLib[i].IsMbPort();
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike IsMbPort, the first item with this id must also be checked.
        /// </summary>
        public static bool IsValidMbPort(ushort port) {
            for (int i = 0; i < portLib.Count; i++) {
                if (portLib[i].PortID == port) {
                    return portLib[i].Checked && portLib[i].IsMbPort();
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces portLib with one unchecked item per label, pairing names by index. With 3
        /// labels and 2 names, the third item gets ""; names beyond the label count are dropped.
        /// </summary>
        public static void AddPort(List<string> portLabels, List<string> portNames) {
            portLib.Clear();
            int i = 0;
            int j = 0;
            while (i < portLabels.Count) {
                portLib.Add(new ComPortItem(portLabels[i], j < portNames.Count ? portNames[j] : "", false, 1));
                i++;
                j++;
            }
        }

        /// <summary>
        /// Removes only the first item with this id.
        /// </summary>
        public static void RemovePort(ushort portId) {
            for (int i = 0; i < portLib.Count; i++) {
                if (portLib[i].PortID == portId) {
                    portLib.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Labels in portLib order, joined by '_'. An empty portLib throws on portLib[-1].
        /// </summary>
        public static string GetPortsLabel() {
            var stringBuilder = new StringBuilder(60);
            int lastIndex = portLib.Count - 1;
            for (int j = 0; j < lastIndex; j++) {
                stringBuilder.Append(portLib[j].PortLabel).Append("_");
            }
            stringBuilder.Append(portLib[lastIndex].PortLabel);
            return stringBuilder.ToString();
        }

        public static string TryGetPortLabel(ushort id) {
            // Id 0 is reserved and returns fixed text without searching portLib.
            if (id == 0) { return "本地组"; }
            for (int i = 0; i < portLib.Count; i++) {
                if (portLib[i].PortID == id) {
                    return portLib[i].PortLabel;
                }
            }
            return "";
        }

        public static void InitDefaultMbPorts(List<ushort> portStrs) {
            // Acts only on an empty portLib. 1-RS232 is always added and checked; 2-RS485 is added
            // unchecked only when portStrs has two or more entries. Only the count of portStrs
            // matters.
            if (portLib.Count == 0) {
                var labels = new List<string>() { "1-RS232", "2-RS485" };
                portLib.Add(new ComPortItem(labels[0], "", true, 1));
                for (int i = 1; i < portStrs.Count && i < labels.Count; i++) {
                    portLib.Add(new ComPortItem(labels[i], "", false, 1));
                }
            }
        }

        /// <summary>
        /// Same selection as GetMbPorts, but as a list that keeps portLib order and any duplicate
        /// ids.
        /// </summary>
        public static List<ushort> GetMbPortIds() {
            var ids = new List<ushort>();
            foreach (ComPortItem item in portLib) {
                if (item.Checked && item.IsMbPort()) {
                    ids.Add(item.PortID);
                }
            }
            return ids;
        }

        /// <summary>
        /// Joins GetPortInfoStr of every item, checked or not, with '_'; an empty portLib gives "".
        /// </summary>
        public static string GetPortLabelStr() {
            var str = "";
            foreach (ComPortItem item in portLib) {
                if (str.Length > 0) {
                    str += "_" + item.GetPortInfoStr();
                } else {
                    str += item.GetPortInfoStr();
                }
            }
            return str;
        }

        public static void TryConvertToPorts(string[] array) {
            // portLib is passed by reference, so ComPortItem may replace the shared list itself.
            ComPortItem.TryConvertToPorts(array, ref portLib);
        }
        #endregion

        #region 控件代码
        private IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private BackgroundWorker backgroundWorker1;
        private Button okButton;
        private Button cancelButton;
        private GroupBox portSelectGroup;

        /// <summary>
        /// The sizes and positions set here are only starting values; UpdateItems resizes the form
        /// and moves both buttons. okButton carries DialogResult.Cancel, but its click handler sets
        /// OK.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ComPortManager));
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.portSelectGroup = new System.Windows.Forms.GroupBox();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.okButton.Location = new System.Drawing.Point(365, 401);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(80, 42);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "确定";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(178, 401);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(80, 42);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "取消";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // portSelectGroup
            // 
            this.portSelectGroup.Location = new System.Drawing.Point(12, 12);
            this.portSelectGroup.Name = "portSelectGroup";
            this.portSelectGroup.Size = new System.Drawing.Size(626, 360);
            this.portSelectGroup.TabIndex = 10;
            this.portSelectGroup.TabStop = false;
            this.portSelectGroup.Text = "通信端口选择";
            // 
            // ComPortManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(650, 455);
            this.Controls.Add(this.portSelectGroup);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ComPortManager";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "通信端口配置器";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
