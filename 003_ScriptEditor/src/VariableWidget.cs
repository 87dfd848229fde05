/*
 * Lets the property grid edit one variable of the script tree. While Editing is true, the setters
 * route changes through scriptTree so they can be checked: renames go through Rename, addresses
 * through IdIsValid and format changes through SubNodeBitEnable. While a node is being created or
 * loaded these checks are skipped and values are stored as given. Setters that change what is
 * shown call Changed to update the tree node text, and setters that change which rows apply call
 * Refresh. Refresh runs UpdateProperty and then repaints the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using static ScriptEditor.CommonFunctions;

namespace ScriptEditor
{
    /// <summary>
    /// Property-grid object of a variable: every property reads and writes the VariableData in
    /// varBase, and the tree node text follows the edits. UpdateProperty shows only the properties
    /// that the variable's kind and format use.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(PropertySorter))]
    public class VariableWidget : BaseWidget
    {
        public VariableData varBase;

        /// <summary>
        /// Overwrites the name and address on the shared data object, not on a copy held by this
        /// widget.
        /// </summary>
        public VariableWidget(ref VariableData data, string newName, UInt16 newID)
        {
            // data is assigned to varBase first, so the name and address below are written through
            // it.
            varBase = data;
            varBase.VariableName = newName;
            varBase.VariableAddress = newID;
        }

        public VariableWidget(ref VariableData data)
        {
            varBase = data;
        }

        private bool Editing
        {
            // False while ModbusEditor is creating or loading a node, so values set during those
            // steps skip validation.
            get { return !ModbusEditor.creatingNode && !ModbusEditor.loadingNode; }
        }

        private void Changed()
        {
            // Passes varBase by ref so the tree can rebuild this variable's node text.
            ModbusEditor.scriptTree.UpdateNodeText(ref varBase);
        }

        private void Refresh()
        {
            // UpdateProperty must run before the repaint so the grid shows the new set of rows.
            UpdateProperty();
            ModbusEditor.propertyGrid.Refresh();
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(1)]
        public String VariableName
        {
            get { return varBase.VariableName; }
            set
            {
                // Only user edits go through Rename, which also renames the dictionaries.
                if (Editing)
                    ModbusEditor.scriptTree.Rename(ref varBase, value);
                else
                    varBase.VariableName = value;
                Changed();
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(2)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public VariableNodeType2 VariableType
        {
            // VariableType and LocalVariableType are two views of the same field with different
            // enum types; UpdateProperty shows only one of them.
            get { return (VariableNodeType2)varBase.VariableType; }
            set
            {
                varBase.VariableType = (VariableNodeType)value;
                Changed();
                // Refresh follows because the kind decides which rows UpdateProperty shows.
                Refresh();
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(2)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public VariableNodeType1 LocalVariableType
        {
            get { return (VariableNodeType1)varBase.VariableType; }
            set
            {
                varBase.VariableType = (VariableNodeType)value;
                Changed();
                Refresh();
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(3)]
        public UInt16 VariableAddress
        {
            get { return varBase.VariableAddress; }
            set
            {
                // A port variable's address must be free for its kind on the slave.
                if (!Editing || ModbusEditor.scriptTree.IdIsValid(ref varBase, value))
                {
                    // Outside Editing the address is stored without checking; a rejected address
                    // keeps the old value and leaves the node text unchanged.
                    varBase.VariableAddress = value;
                    Changed();
                }
                else
                    MessageBox.Show("地址已被同类变量使用！");
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(4)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public SystemVariantType SystemVariant
        {
            get { return varBase.SystemVariant; }
            set { varBase.SystemVariant = value; }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(5)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public FormatType Format
        {
            get { return varBase.Format; }
            set
            {
                // Kept so that a rejected format can be put back.
                FormatType old = varBase.Format;
                varBase.Format = value;
                // Recomputed before the check, so SubNodeBitEnable sees the bit width of the new
                // format.
                UpdateByteCount();
                // The sub-variable bits of a port variable must still end before the next
                // variable's address.
                if (Editing && ModbusEditor.scriptTree.SelectedNode is VariableNode vn && vn.Parent is SlaveNode sn
                    && !ModbusEditor.scriptTree.SubNodeBitEnable(vn, ((PortNode)sn.Parent).PortID, sn.SlaveID))
                {
                    varBase.Format = old;
                    // Recomputes the width again so ByteCount matches the format that was
                    // restored.
                    UpdateByteCount();
                }
                Changed();
                Refresh();
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(6)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public SignedType Sign
        {
            get { return varBase.Sign; }
            set { varBase.Sign = value; }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(7)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public LongByteOrderType ByteOrder
        {
            get { return (LongByteOrderType)varBase.ByteOrder; }
            set { varBase.ByteOrder = (int)value; }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(8)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public ReadWriteType ReadWriteStyle
        {
            get { return varBase.ReadWriteStyle; }
            set { varBase.ReadWriteStyle = value; }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(9)]
        public double DefaultValue
        {
            get { return varBase.DefaultValue; }
            set { varBase.DefaultValue = value; }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(10)]
        public int CharCount
        {
            get { return varBase.CharCount; }
            set
            {
                // Clamps to 1..255, the range of the record's one-byte field.
                varBase.CharCount = value < 1 ? 1 : (value > 255 ? 255 : value);
                UpdateByteCount();
                Changed();
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(11)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public CharSetType CharSet
        {
            get { return varBase.CharSet; }
            set
            {
                varBase.CharSet = value;
                // Unicode uses 16 bits per character and any other charset 8, so the width is
                // recomputed here.
                UpdateByteCount();
                Changed();
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(12)]
        public string DefaultString
        {
            get { return varBase.DefaultString; }
            // A null value is stored as the empty string.
            set { varBase.DefaultString = value ?? ""; }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(14)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public BoolType FactorEnable
        {
            get { return varBase.FactorEnable; }
            set
            {
                varBase.FactorEnable = value;
                Changed();
                Refresh();
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(15)]
        public float Factor
        {
            get { return varBase.Factor; }
            set
            {
                varBase.Factor = value;
                Changed();
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(16)]
        public float Offset
        {
            get { return varBase.Offset; }
            set
            {
                varBase.Offset = value;
                Changed();
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(17)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public DisplayFormateType TextFormat
        {
            get { return varBase.TextFormat; }
            set
            {
                varBase.TextFormat = value;
                Refresh();
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(18)]
        [TypeConverter(typeof(SubVariableWidget.IntegerDigitsConverter))]
        public String IntegerDigits
        {
            // A stored 0 means the default and is shown as the localized "Default" text rather
            // than "0".
            get { return varBase.IntegerDigits == 0 ? GetGlobalizeString.GetLocalizedString_enum("Default") : varBase.IntegerDigits.ToString(); }
            // If IsValidEnumItem accepts the text as the "Default" item, 0 is stored; otherwise
            // the text is converted to an integer.
            set { varBase.IntegerDigits = IsValidEnumItem(ref value, "Default") ? 0 : Convert.ToInt32(value); }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(19)]
        [TypeConverter(typeof(SubVariableWidget.DecimalDigitsConverter))]
        public String DecimalDigits
        {
            get { return varBase.DecimalDigits == 0 ? GetGlobalizeString.GetLocalizedString_enum("Default") : varBase.DecimalDigits.ToString(); }
            set { varBase.DecimalDigits = IsValidEnumItem(ref value, "Default") ? 0 : Convert.ToInt32(value); }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(21)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public BoolType ArrayEnale
        {
            get { return varBase.ArrayEnale; }
            set
            {
                varBase.ArrayEnale = value;
                Changed();
                Refresh();
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(22)]
        public int ArraySize
        {
            get { return varBase.ArraySize; }
            set
            {
                // Clamps to 1..128, as for sub-variables.
                varBase.ArraySize = value < 1 ? 1 : (value > 128 ? 128 : value);
                Changed();
            }
        }

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(23)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public BoolType ReadFailureRestore
        {
            get { return varBase.ReadFailureRestore; }
            set { varBase.ReadFailureRestore = value; }
        }

        /// <summary>
        /// The bit width shown in the node text: 1 for coils and discrete inputs, 16 or 32 by
        /// format, 8 or 16 per character for strings.
        /// </summary>
        private void UpdateByteCount()
        {
            // Index values 0 and 1 count as 1 bit; for example, a String of 10 Unicode characters
            // gives 160 and of 10 other characters gives 80; Short gives 16 and every other format
            // 32.
            if (varBase.VarTypeIndex < 2)
                varBase.ByteCount = 1;
            else if (varBase.Format == FormatType.String)
                varBase.ByteCount = varBase.CharCount * (varBase.CharSet == CharSetType.Unicode ? 16 : 8);
            else
                varBase.ByteCount = varBase.Format == FormatType.Short ? 16 : 32;
        }

        /// <summary>
        /// These lists hold property names as strings and must match the property names exactly, so
        /// renaming a property means updating its list entry here too.
        /// </summary>
        private readonly List<string> portProps = new List<string> { "VariableType", "ReadFailureRestore" };
        private readonly List<string> valueProps = new List<string> { "Format", "ReadWriteStyle", "FactorEnable", "TextFormat", "ArrayEnale" };
        private readonly List<string> numberProps = new List<string> { "Sign", "DefaultValue" };
        private readonly List<string> stringProps = new List<string> { "CharCount", "CharSet", "DefaultString" };
        private readonly List<string> factProps = new List<string> { "Factor", "Offset" };
        private readonly List<string> txtFmtProps = new List<string> { "DecimalDigits", "IntegerDigits" };

        /// <summary>
        /// Port variables show their register kind, local ones their memory kind; a system
        /// variable shows only what it reads; coils and discrete inputs have no format.
        /// </summary>
        public override void UpdateProperty()
        {
            base.UpdateProperty();
            bool local = varBase.IsLocalVar;
            bool system = varBase.VariableType == VariableNodeType.SystemVariable;
            // value is true only for non-system variables whose VarTypeIndex is above 1; when it
            // is false, every row group below stays hidden.
            bool value = !system && varBase.VarTypeIndex > 1;
            bool text = varBase.Format == FormatType.String;
            PropertyHelper.SetPropertiesBrowsable(this, portProps, !local);
            PropertyHelper.SetPropertyBrowsable(this, "LocalVariableType", local);
            PropertyHelper.SetPropertyBrowsable(this, "SystemVariant", system);
            PropertyHelper.SetPropertyBrowsable(this, "VariableAddress", !system);
            PropertyHelper.SetPropertiesBrowsable(this, valueProps, value);
            PropertyHelper.SetPropertiesBrowsable(this, numberProps, value && !text);
            // ByteOrder is shown only for the two 32-bit numeric formats, Long and Float.
            PropertyHelper.SetPropertyBrowsable(this, "ByteOrder", value && (varBase.Format == FormatType.Long || varBase.Format == FormatType.Float));
            PropertyHelper.SetPropertiesBrowsable(this, stringProps, value && text);
            PropertyHelper.SetPropertiesBrowsable(this, factProps, value && varBase.FactorEnable == BoolType.Yes);
            // For example, a String variable with TextFormat enabled shows CharCount, CharSet,
            // DefaultString and both digit rows, and hides Sign, DefaultValue and ByteOrder.
            PropertyHelper.SetPropertiesBrowsable(this, txtFmtProps, value && varBase.TextFormat == DisplayFormateType.Enable);
            PropertyHelper.SetPropertyBrowsable(this, "ArraySize", value && varBase.ArrayEnale == BoolType.Yes);
        }
    }
}
