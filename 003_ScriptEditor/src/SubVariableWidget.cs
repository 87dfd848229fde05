/*
 * Exposes a SubVariableData record as ordered, localized property-grid properties. Every setter
 * writes into subVarBase, and most then ask ModbusEditor.scriptTree to refresh the node text. The
 * switch properties FactorEnable, TextFormat and ArrayEnale call UpdateProperty to show or hide
 * their dependent properties, then refresh ModbusEditor.propertyGrid. The digit properties store 0
 * for the localized "Default" item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using static ScriptEditor.CommonFunctions;
using System.Drawing.Design;
using System.Windows.Forms;

namespace ScriptEditor
{
    [Serializable]
    [TypeConverter(typeof(PropertySorter))]
    public class SubVariableWidget : BaseWidget
    {
        /// <summary>
        /// This is the backing record for every property. The constructors receive it by ref and
        /// store it here, and scriptTree calls are handed it by ref.
        /// </summary>
        public SubVariableData subVarBase;
        /// <summary>
        /// This is optional, and UpdateBindLpFormatInfo does nothing while it is null.
        /// </summary>
        public LogicProcess_Usage logicProcess_Usage;

        List<string> categorySort_US = new List<string>() { "Variable", "Parameter" };
        List<string> categorySort_CN = new List<string>() { "变量", "参数" };

        /// <summary>
        /// This constructor is for creating a node: it overwrites the record's name and ID before
        /// any property reads them.
        /// </summary>
        public SubVariableWidget(ref SubVariableData data, string newName, UInt16 newID)
        {
            subVarBase = data;
            subVarBase.VariableName = newName;
            subVarBase.ID = newID;
        }

        /// <summary>
        /// This constructor keeps the record's existing name and ID, for data that already carries
        /// them.
        /// </summary>
        public SubVariableWidget(ref SubVariableData data)
        {
            subVarBase = data;
        }

        public UInt16 childNodeOffset = 0;
        public UInt32 bindCtrOffset = 0;
        public UInt32 strValOffset = 0;
        public UInt32 posOffset = 0;
        public UInt32 lpOffset = 0;
        public UInt16 devAddr = 0;

        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(1)]
        public String VariableName
        {
            get
            {
                return subVarBase.VariableName;
            }
            set
            {
                // Outside node creation and loading, the rename goes through scriptTree.Rename
                // with the record by ref. During creation or loading the name is set directly. In
                // both cases the node text is refreshed afterwards.
                if (ModbusEditor.creatingNode == false &&
                    ModbusEditor.loadingNode == false)
                    ModbusEditor.scriptTree.Rename(ref subVarBase, value);
                else
                    subVarBase.VariableName = value;

                ModbusEditor.scriptTree.UpdateSubNodeText(ref subVarBase);
            }
        }

        [Browsable(true)]
        [DefaultValue(typeof(UInt16), "1")]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(2)]
        public UInt16 ByteCount
        {
            get
            {
                return subVarBase.ByteCount;
            }
            set
            {
                // The value is clamped to 1..16, so 0 becomes 1 and 20 becomes 16. While a node is
                // loading only the value is stored, and the node text is not refreshed.
                if (value < 1)
                    value = 1;
                else if (value > 16)
                    value = 16;

                if (ModbusEditor.loadingNode)
                    subVarBase.ByteCount = value;
                else
                {
                    UInt16 oldValue = subVarBase.ByteCount;
                    subVarBase.ByteCount = value;
                    ModbusEditor.scriptTree.UpdateSubNodeText(ref subVarBase);
                }
            }
        }
        [Browsable(true)]
        [DefaultValue(BoolType.No)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(14)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public BoolType FactorEnable
        {
            get
            {
                // The getter also re-applies visibility, so Factor and Offset match FactorEnable
                // whenever the grid reads this value.
                UpdateProperty();
                return subVarBase.FactorEnable;
            }
            set
            {
                // The order matters here: store the value first, let UpdateProperty show or hide
                // Factor and Offset, update the node text, then refresh the grid so the change
                // appears.
                subVarBase.FactorEnable = value;
                UpdateProperty();
                ModbusEditor.scriptTree.UpdateSubNodeText(ref subVarBase);

                ModbusEditor.propertyGrid.Refresh();
            }
        }
        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(15)]
        public float Factor
        {
            get
            {
                return subVarBase.Factor;
            }
            set
            {
                // Factor affects the node text, so the text is refreshed after each write.
                subVarBase.Factor = value;
                ModbusEditor.scriptTree.UpdateSubNodeText(ref subVarBase);
            }
        }
        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(16)]
        public float Offset
        {
            get
            {
                return subVarBase.Offset;
            }
            set
            {
                // Offset also affects the node text, so the text is refreshed after each write.
                subVarBase.Offset = value;
                ModbusEditor.scriptTree.UpdateSubNodeText(ref subVarBase);
            }
        }
        [Browsable(true)]
        [DefaultValue(DisplayFormateType.Default)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(17)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public DisplayFormateType TextFormat
        {
            get
            {
                UpdateProperty();
                return subVarBase.TextFormat;
            }
            set
            {
                // Only DisplayFormateType.Enable makes IntegerDigits and DecimalDigits browsable;
                // any other format hides them once the grid refreshes.
                subVarBase.TextFormat = value;
                UpdateProperty();
                ModbusEditor.propertyGrid.Refresh();
            }
        }
        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(18)]
        [TypeConverter(typeof(IntegerDigitsConverter))]
        public String IntegerDigits
        {
            get
            {
                // A stored 0 is shown as the localized "Default" item. For example, 0 displays as
                // Default and 4 displays as "4".
                if (subVarBase.IntegerDigits == 0)
                    return GetGlobalizeString.GetLocalizedString_enum("Default");
                else
                    return subVarBase.IntegerDigits.ToString();
            }
            set
            {
                // IsValidEnumItem receives the text by ref and checks it against the Default item,
                // which maps to 0. Any other text is parsed with Convert.ToInt32.
                if (IsValidEnumItem(ref value, "Default"))
                    subVarBase.IntegerDigits = 0;
                else
                    subVarBase.IntegerDigits = Convert.ToInt32(value);
            }
        }
        [Browsable(true)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(19)]
        [TypeConverter(typeof(DecimalDigitsConverter))]
        public String DecimalDigits
        {
            get
            {
                // This works the same way as IntegerDigits: 0 displays as the localized "Default"
                // item.
                if (subVarBase.DecimalDigits == 0)
                    return GetGlobalizeString.GetLocalizedString_enum("Default");
                else
                    return subVarBase.DecimalDigits.ToString();
            }
            set
            {
                // The Default item maps back to 0, and any other text is parsed as an integer.
                if (IsValidEnumItem(ref value, "Default"))
                    subVarBase.DecimalDigits = 0;
                else
                    subVarBase.DecimalDigits = Convert.ToInt32(value);
            }
        }
        [Browsable(true)]
        [DefaultValue(BoolType.No)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(21)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public BoolType ArrayEnale
        {
            get
            {
                UpdateProperty();
                return subVarBase.ArrayEnale;
            }
            set
            {
                // ArraySize is browsable only while ArrayEnale is Yes, so the grid is refreshed
                // after the visibility update.
                subVarBase.ArrayEnale = value;
                UpdateProperty();
                ModbusEditor.propertyGrid.Refresh();
            }
        }
        [Browsable(true)]
        [DefaultValue(10)]
        [GlobalizedCategory("Variable")]
        [PropertyOrder(22)]
        public int ArraySize
        {
            get
            {
                return subVarBase.ArraySize;
            }
            set
            {
                // The value is clamped to 1..128, so 200 stores 128. The previous size is kept so
                // it can be restored whenever GreaterThanMaxMultiRead returns true.
                int oldVal = subVarBase.ArraySize;
                if (value < 1)
                    subVarBase.ArraySize = 1;
                else if (value > 128)
                    subVarBase.ArraySize = 128;
                else
                    subVarBase.ArraySize = value;

                if (GreaterThanMaxMultiRead() == true)
                {
                    subVarBase.ArraySize = oldVal;
                }
            }
        }
        /// <summary>
        /// UpdateProperty toggles these property names together. They are passed to PropertyHelper
        /// as strings, so they must match the property names exactly.
        /// </summary>
        private readonly List<string> factProps = new List<string> { "Factor", "Offset" };
        private readonly List<string> txtFmtProps = new List<string> { "DecimalDigits", "IntegerDigits" };

        public override void UpdateProperty()
        {
            // Base visibility is applied first. The three switches then decide which dependent
            // properties are browsable.
            base.UpdateProperty();
            PropertyHelper.SetPropertiesBrowsable(this, factProps, subVarBase.FactorEnable == BoolType.Yes);
            PropertyHelper.SetPropertiesBrowsable(this, txtFmtProps, subVarBase.TextFormat == DisplayFormateType.Enable);
            PropertyHelper.SetPropertyBrowsable(this, "ArraySize", subVarBase.ArrayEnale == BoolType.Yes);
        }

        public bool GreaterThanMaxMultiRead()
        {
            return false;
        }

        /// <summary>
        /// This forwards a bound variable's format to the logic process, passing vw by ref.
        /// </summary>
        public void UpdateBindLpFormatInfo(string varName, ValueFormat vw)
        {
            if (logicProcess_Usage != null)
            {
                logicProcess_Usage.SetBindVarFormat(varName, ref vw);
            }
        }

        /// <summary>
        /// This supplies the IntegerDigits drop-down: the "Default" item plus numeric items bounded
        /// by start 1 and end 10.
        /// </summary>
        public class IntegerDigitsConverter : LocalizedItemsConverter_stringNumeral
        {
            public IntegerDigitsConverter()
            {
                strList = new List<string>() { "Default" };
                start = 1;
                end = 10;
            }
        }

        /// <summary>
        /// This supplies the DecimalDigits drop-down: the "Default" item plus numeric items bounded
        /// by start 1 and end 7.
        /// </summary>
        public class DecimalDigitsConverter : LocalizedItemsConverter_stringNumeral
        {
            public DecimalDigitsConverter()
            {
                strList = new List<string>() { "Default" };
                start = 1;
                end = 7;
            }
        }
    }
}
