using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ScriptEditor
{
    public static class CommonFunctions
    {
        /// <summary>
        /// Predefined names for a key-code variable's 32 sub-variables; the Field names fill in
        /// for any that are missing or taken.
        /// </summary>
        public static List<string> keyCodeSubNodeNames = new List<string>();

        /// <summary>
        /// A colour as its ARGB value, the form StringToColor reads back.
        /// </summary>
        public static string ColorToString(Color color)
        {
            return color.ToArgb().ToString();
        }

        public static Color StringToColor(string str)
        {
            return Color.FromArgb(int.Parse(str));
        }

        /// <summary>
        /// Fits a value entered for a logic step to the format of the variable it is compared with
        /// or written to: integer formats take the nearest whole number within their signed or
        /// unsigned range; Float and String values are kept. Without checkFormat the value is kept.
        /// </summary>
        public static double SetLpVal(double value, ref ValueFormat format, ref bool checkFormat)
        {
            if (!checkFormat)
                return value;
            bool signed = format.sign == SignedType.Signed;
            double min, max;
            switch (format.format)
            {
                case FormatType.Short:
                    min = signed ? short.MinValue : ushort.MinValue;
                    max = signed ? short.MaxValue : ushort.MaxValue;
                    break;
                case FormatType.Long:
                    min = signed ? int.MinValue : uint.MinValue;
                    max = signed ? int.MaxValue : uint.MaxValue;
                    break;
                default:
                    return value;
            }
            value = Math.Round(value);
            return value < min ? min : (value > max ? max : value);
        }

        public static void CheckAndDeleteFile(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        /// <summary>
        /// Deep copy of a [Serializable] object graph.
        /// </summary>
        public static object Clone(object obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, obj);
                ms.Seek(0, SeekOrigin.Begin);
                return bf.Deserialize(ms);
            }
        }

        /// <summary>
        /// A register address as shown in node texts, e.g. 10 gives " 0x000A".
        /// </summary>
        public static string Int2Address(int address)
        {
            return " 0x" + address.ToString("X4");
        }

        /// <summary>
        /// True when value is the item itself or its localized text; value is then set to the
        /// item.
        /// </summary>
        public static bool IsValidEnumItem(ref string value, string item)
        {
            if (value == item || value == GetGlobalizeString.GetLocalizedString_enum(item))
            {
                value = item;
                return true;
            }
            return false;
        }
    }
}
