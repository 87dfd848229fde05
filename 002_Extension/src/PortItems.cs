/*
 * Builds the WinForms panels that edit one serial or CAN port's settings, plus a check box that
 * remembers its port label. Each panel fills its controls from the info object in SetPortInfo and
 * then writes every later control change back into that object through the event handlers attached
 * at the end of its constructor. A private updating flag is raised while the code itself sets
 * control values, so those programmatic changes do not flow back into the info object. Both panels
 * lay out their labelled rows through PortItems_RS.AddRow, and they share its protocol name list.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO.Ports;
using System.Windows.Forms;

namespace Extension
{
    /// <summary>
    /// One port label with a check box; the dialogs lay these out by their width.
    /// </summary>
    public class PortCheckBox : CheckBox
    {
        /// <summary>
        /// AutoSize makes the control as wide as its label text needs.
        /// </summary>
        public PortCheckBox(string portLabel, Point location)
        {
            this.PortLabel = portLabel;
            this.Text = portLabel;
            this.Location = location;
            this.AutoSize = true;
        }

        /// <summary>
        /// Holds the label given at construction even if Text is changed later.
        /// </summary>
        public string PortLabel { get; private set; }
    }

    /// <summary>
    /// The panel of one RS232/RS485 port in ComPortManager: use it or not, port name, baud rate
    /// and protocol. Every edit is written back into the SerialPortInfo it shows.
    /// </summary>
    public class PortItems_RS : GroupBox
    {
        // Protocol names by protocolType; 0 is Modbus.
        public static readonly string[] protocols = { "Modbus RTU", "指令集" };

        /// <summary>
        /// The info object the handlers write into; SetPortInfo replaces it.
        /// </summary>
        protected SerialPortInfo info;
        protected CheckBox selectCheckBox = new CheckBox();
        protected ComboBox portNameComboBox = new ComboBox();
        protected ComboBox baudrateComboBox = new ComboBox();
        protected ComboBox protocolComboBox = new ComboBox();
        /// <summary>
        /// True while SetPortInfo or the name rollback sets controls; handlers return without
        /// writing while it is set.
        /// </summary>
        private bool updating;

        public PortItems_RS(string label, ref SerialPortInfo spi)
        {
            this.Text = label;
            this.Size = ComPortItem.groupBoxSize;
            this.selectCheckBox.Text = "使用";
            this.selectCheckBox.Location = new Point(15, 25);
            this.Controls.Add(this.selectCheckBox);
            // Rows 0 to 2 sit under the check box, which is at y 25.
            AddRow(this, "串口号", this.portNameComboBox, 0);
            AddRow(this, "波特率", this.baudrateComboBox, 1);
            AddRow(this, "协议", this.protocolComboBox, 2);
            // Lists the port names that SerialPort reports at construction; the combo keeps its
            // default editable style, so a name can also be typed.
            this.portNameComboBox.Items.AddRange(SerialPort.GetPortNames());
            foreach (int baud in ComPortManager.baudrates)
            {
                // Items are added in the same order as ComPortManager.baudrates, so the handler
                // below can map SelectedIndex straight back to a rate.
                this.baudrateComboBox.Items.Add(baud.ToString());
            }
            this.baudrateComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.protocolComboBox.Items.AddRange(protocols);
            this.protocolComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Runs before any handler is attached, so the first fill never writes back into spi.
            this.SetPortInfo(ref spi);

            this.selectCheckBox.CheckedChanged += (s, e) => { if (!updating) info.select = selectCheckBox.Checked; };
            this.portNameComboBox.TextChanged += (s, e) => OnPortNameChanged();
            // SelectedIndex indexes ComPortManager.baudrates; for example, index 2 is the third
            // rate in that list.
            this.baudrateComboBox.SelectedIndexChanged += (s, e) => { if (!updating) info.baudrate = ComPortManager.baudrates[baudrateComboBox.SelectedIndex]; };
            this.protocolComboBox.SelectedIndexChanged += (s, e) => { if (!updating) info.protocolType = protocolComboBox.SelectedIndex; };
        }

        /// <summary>
        /// A label and its edit box on row row of a port panel.
        /// </summary>
        public static void AddRow(GroupBox gb, string text, Control edit, int row)
        {
            // Each row is 26 px lower, and the label is 3 px below its edit box; for example, row
            // 2 puts the label at y 115 and the edit box at y 112.
            gb.Controls.Add(new Label { Text = text, AutoSize = true, Location = new Point(15, 63 + row * 26) });
            edit.Location = new Point(95, 60 + row * 26);
            edit.Width = 170;
            gb.Controls.Add(edit);
        }

        public bool Checked
        {
            // Goes through the check box's CheckedChanged handler, so the new value is also stored
            // in info.select.
            set { this.selectCheckBox.Checked = value; }
        }

        public void SetPortInfo(ref SerialPortInfo spi)
        {
            this.info = spi;
            this.updating = true;
            this.selectCheckBox.Checked = spi.select;
            this.portNameComboBox.Text = spi.portName;
            // On the drop-down list this selects the item whose text equals the stored rate.
            this.baudrateComboBox.Text = spi.baudrate.ToString();
            // A protocolType outside 0 to protocols.Length - 1 clears the selection instead of
            // picking an item.
            this.protocolComboBox.SelectedIndex = spi.protocolType >= 0 && spi.protocolType < protocols.Length ? spi.protocolType : -1;
            this.updating = false;
        }

        // A name that another ticked port already uses is refused and the old name comes back.
        private void OnPortNameChanged()
        {
            // TextChanged also fires when SetPortInfo or the rollback below sets the text.
            if (updating)
            {
                return;
            }
            string name = this.portNameComboBox.Text;
            // PortValid receives the current info by ref together with the proposed name, and the
            // name is stored only when it returns true.
            if (ComPortManager.PortValid(ref this.info, name))
            {
                this.info.portName = name;
            }
            else
            {
                // Raising updating keeps the rollback's own TextChanged from running this check
                // again.
                this.updating = true;
                this.portNameComboBox.Text = this.info.portName;
                this.updating = false;
                MessageBox.Show("串口号 " + name + " 已被其他端口使用", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }

    /// <summary>
    /// The panel of one CAN port in ComPortManager. Every edit is written back into the
    /// CanBusInfo it shows.
    /// </summary>
    public class PortItems_CAN : GroupBox
    {
        /// <summary>
        /// Item i of the baud rate combo stands for baudrates[i]; SetPortInfo and the handler below
        /// both depend on this order.
        /// </summary>
        public static readonly int[] baudrates = { 5, 10, 20, 50, 100, 125, 250, 500, 800, 1000 };

        protected CanBusInfo info;
        protected CheckBox selectCheckBox = new CheckBox();
        protected ComboBox baudrateComboBox = new ComboBox();
        protected ComboBox frameTypeComboBox = new ComboBox();
        protected ComboBox frameFormatComboBox = new ComboBox();
        protected TextBox idTextBox = new TextBox();
        protected ComboBox filterTypeComboBox = new ComboBox();
        protected TextBox acceptanceTextBox = new TextBox();
        protected TextBox maskTextBox = new TextBox();
        protected ComboBox protocolComboBox = new ComboBox();
        private bool updating;

        public PortItems_CAN(string label, ref CanBusInfo cbi)
        {
            this.Text = label;
            this.Size = ComPortItem.groupBoxSize;
            this.selectCheckBox.Text = "使用";
            this.selectCheckBox.Location = new Point(15, 25);
            this.Controls.Add(this.selectCheckBox);
            // edits and names are parallel arrays: entry i becomes row i, so a new field needs an
            // entry in both.
            Control[] edits = { baudrateComboBox, frameTypeComboBox, frameFormatComboBox, idTextBox, filterTypeComboBox, acceptanceTextBox, maskTextBox, protocolComboBox };
            string[] names = { "波特率", "帧类型", "帧格式", "ID(hex)", "滤波", "验收码(hex)", "屏蔽码(hex)", "协议" };
            for (int i = 0; i < edits.Length; i++)
            {
                PortItems_RS.AddRow(this, names[i], edits[i], i);
                // Only the combo boxes are made selection-only; the three text boxes still accept
                // typed hex.
                if (edits[i] is ComboBox cb)
                {
                    cb.DropDownStyle = ComboBoxStyle.DropDownList;
                }
            }
            foreach (int baud in baudrates)
            {
                // The item text comes from cbi.ToBaudrateText, while the index still maps to the
                // number in baudrates.
                this.baudrateComboBox.Items.Add(cbi.ToBaudrateText(baud));
            }
            this.frameTypeComboBox.Items.AddRange(new object[] { "标准帧", "扩展帧" });
            this.frameFormatComboBox.Items.AddRange(new object[] { "数据帧", "远程帧" });
            this.filterTypeComboBox.Items.AddRange(new object[] { "不滤波", "滤波" });
            this.protocolComboBox.Items.AddRange(PortItems_RS.protocols);
            this.SetPortInfo(ref cbi);

            this.selectCheckBox.CheckedChanged += (s, e) => { if (!updating) info.select = selectCheckBox.Checked; };
            // SelectedIndex indexes baudrates, the same order in which the items were added.
            this.baudrateComboBox.SelectedIndexChanged += (s, e) => { if (!updating) info.baudrate = baudrates[baudrateComboBox.SelectedIndex]; };
            this.frameTypeComboBox.SelectedIndexChanged += (s, e) => { if (!updating) info.frameType = frameTypeComboBox.SelectedIndex; };
            this.frameFormatComboBox.SelectedIndexChanged += (s, e) => { if (!updating) info.frameFormat = frameFormatComboBox.SelectedIndex; };
            this.filterTypeComboBox.SelectedIndexChanged += (s, e) => { if (!updating) info.filterType = filterTypeComboBox.SelectedIndex; };
            this.protocolComboBox.SelectedIndexChanged += (s, e) => { if (!updating) info.protocolType = protocolComboBox.SelectedIndex; };
            // Hex text that does not parse keeps the last value.
            this.idTextBox.TextChanged += (s, e) => { if (!updating && TryHex(idTextBox.Text, out uint v)) info.IDValue = v; };
            this.acceptanceTextBox.TextChanged += (s, e) => { if (!updating && TryHex(acceptanceTextBox.Text, out uint v)) info.acceptanceCode = v; };
            this.maskTextBox.TextChanged += (s, e) => { if (!updating && TryHex(maskTextBox.Text, out uint v)) info.maskCode = v; };
        }

        /// <summary>
        /// HexNumber accepts surrounding white space but no sign; empty text, text with a non-hex
        /// character and values above 32 bits all fail. For example, "1A" yields 26.
        /// </summary>
        private static bool TryHex(string text, out uint value)
        {
            return uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
        }

        public bool Checked
        {
            set { this.selectCheckBox.Checked = value; }
        }

        public void SetPortInfo(ref CanBusInfo cbi)
        {
            this.info = cbi;
            this.updating = true;
            this.selectCheckBox.Checked = cbi.select;
            // A baud rate missing from baudrates gives -1 from IndexOf, which leaves no item
            // selected.
            this.baudrateComboBox.SelectedIndex = Array.IndexOf(baudrates, cbi.baudrate);
            // Values of 2 or more clear the selection, because each of these combos has two items.
            this.frameTypeComboBox.SelectedIndex = cbi.frameType < 2 ? cbi.frameType : -1;
            this.frameFormatComboBox.SelectedIndex = cbi.frameFormat < 2 ? cbi.frameFormat : -1;
            // Upper-case hex with no padding or prefix, for example 26 becomes "1A", which TryHex
            // reads back as the same value.
            this.idTextBox.Text = cbi.IDValue.ToString("X");
            this.filterTypeComboBox.SelectedIndex = cbi.filterType < 2 ? cbi.filterType : -1;
            this.acceptanceTextBox.Text = cbi.acceptanceCode.ToString("X");
            this.maskTextBox.Text = cbi.maskCode.ToString("X");
            this.protocolComboBox.SelectedIndex = cbi.protocolType >= 0 && cbi.protocolType < PortItems_RS.protocols.Length ? cbi.protocolType : -1;
            this.updating = false;
        }
    }
}
