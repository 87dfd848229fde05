/*
 * Describes one sub-variable field: its name, byte count, scaling factor and offset, text
 * formatting and array settings, plus position and device offsets set from outside. Write emits
 * these as a fixed sequence of binary values after the binding data written by the base class.
 * GetNodeText builds the tree label, and CheckRelated gathers the keys of the control bindings.
 * ValueFormat separately bundles five display-format settings.
 */
using Extension;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace ScriptEditor
{
    [Serializable]
    public class SubVariableData : VariableBase
    {
        public static uint WidgetSize = 40;
        public uint strValOffset = 0;
        public uint posOffset = 0;
        public ushort devAddr = 0;

        public ushort ByteCount
        {
            get;
            set;
        } = 1;

        public BoolType FactorEnable
        {
            get;
            set;
        } = BoolType.No;

        public float Factor
        {
            get;
            set;
        } = 1f;

        public float Offset
        {
            get;
            set;
        } = 0.0f;

        public DisplayFormateType TextFormat
        {
            get;
            set;
        } = DisplayFormateType.Default;

        public int DecimalDigits
        {
            get;
            set;
        } = 0;

        public int IntegerDigits
        {
            get;
            set;
        } = 0;

        public BoolType ArrayEnale
        {
            get;
            set;
        } = BoolType.No;

        public int ArraySize
        {
            get;
            set;
        } = 10;

        public ushort ID
        {
            get;
            set;
        } = 0;

        public SubVariableData()
        {
            VariableName = "Field 0";
        }

        public SubVariableData(string name, ushort id)
        {
            VariableName = name;
            ID = id;
        }

        public SubVariableData(XmlNode node)
        {
            XmlToWidget(ref node);
        }

        public string VariableName
        {
            get
            {
                return mVarName;
            }
            set
            {
                mVarName = value;
            }
        }

        /// <summary>
        /// Stores the offsets that Write emits later; devAddr is the last value in the record.
        /// </summary>
        public void SetPositionDeviceInfo(uint mPosOffset, ushort mDevAddr)
        {
            posOffset = mPosOffset;
            devAddr = mDevAddr;
        }

        /// <summary>
        /// Always returns 40, independent of the static WidgetSize field.
        /// </summary>
        public uint DataSize
        {
            get
            {
                return 40;
            }
        }

        /// <summary>
        /// bindLps.Count is read before any binding data is written. In the integer branch, Factor
        /// and Offset are cast to int, which truncates toward zero: Factor 2.5 is written as 2 and
        /// Offset -0.7 as 0.
        /// </summary>
        public void Write(ref BinaryWriter bw, bool isFloat)
        {
            int nums = bindLps.Count;
            bw.Write((int)0);//STRING位置处理
            int interval = CheckAndWriteCtrBind(ref bw);
            bw.Write(lpOffset);
            bw.Write((ushort)interval);//到达下一个需要更新的时间
            bw.Write((ushort)nums);//逻辑个数
            bw.Write(ByteCount);//这个字段的字节数
            bw.Write((ushort)0);//保持8字节对齐
            if (isFloat)
            {
                bw.Write((float)Factor);//浮点数缩放
                bw.Write((float)Offset);//偏置
            }
            else
            {
                bw.Write((int)Factor);//整数缩放
                bw.Write((int)Offset);//偏置
            }
            bw.Write((byte)FactorEnable);//缩放使能
            bw.Write((byte)(isFloat ? 1 : 0));//指定为浮点数
            bw.Write((ushort)TextFormat);//文本格式控制
            // The array length is written only when arrays are enabled and is 0 otherwise;
            // ArraySize is cast to ushort.
            bw.Write((ushort)(ArrayEnale == BoolType.Yes ? ArraySize : 0));
            bw.Write((ushort)IntegerDigits);//整数位数
            bw.Write((ushort)DecimalDigits);//小数位数
            bw.Write(devAddr);//写设备字符串位置偏移
        }

        public string GetNodeText()
        {
            // The conditional operator has the lowest precedence here, so when FactorEnable is not
            // Yes both the factor and the offset are left out. Factor 1 and Offset 0 are omitted,
            // and a negative factor is put in parentheses: name T, Factor -2, Offset 3 and
            // ByteCount 16 give T*(-2)+3[16 bit].
            string formula = FactorEnable != BoolType.Yes ? "" : ((Factor == 1) ? "" : ("*" + (Factor < 0 ? "(" + Factor.ToString() + ")" : Factor.ToString()))) + (Offset == 0 ? "" : (Offset > 0 ? ("+" + Offset.ToString()) : Offset.ToString()));
            return VariableName + formula + "[" + ByteCount.ToString() + " bit]";
        }

        /// <summary>
        /// Appends each key of bindCtrs to screens only once, so the same list can be passed
        /// through many variables to collect distinct keys.
        /// </summary>
        public void CheckRelated(ref List<int> screens)
        {
            if (bindCtrs.Count > 0)
            {
                foreach (KeyValuePair<int, List<int>> kvp in bindCtrs)
                {
                    if (!screens.Contains(kvp.Key))
                        screens.Add(kvp.Key);
                }
            }
        }
    }

    [Serializable]
    public struct ValueFormat
    {
        public FormatType format;
        public SignedType sign;
        public DisplayFormateType textFormatEnable;
        public int integerDigits;
        public int decimalDigits;
        public ValueFormat(FormatType ft, SignedType signed, DisplayFormateType tf, int intDig, int decDig)
        {
            format = ft;
            sign = signed;
            textFormatEnable = tf;
            integerDigits = intDig;
            decimalDigits = decDig;
        }

        /// <summary>
        /// Reads the five format settings from a VariableData; the ref parameter is only read here.
        /// </summary>
        public ValueFormat(ref VariableData dataStruct)
        {
            format = dataStruct.Format;
            sign = dataStruct.Sign;
            textFormatEnable = dataStruct.TextFormat;
            integerDigits = dataStruct.IntegerDigits;
            decimalDigits = dataStruct.DecimalDigits;
        }
    }
}
