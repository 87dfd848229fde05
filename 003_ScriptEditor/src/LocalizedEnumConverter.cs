/*
 * Enum converters for the property grid. EnumItemConverter shows each value by its member name and
 * parses a name back with an exact match. LocalizedEnumConverter shows each member through
 * GetGlobalizeString.GetLocalizedString_enum instead. To convert back, it compares the chosen text
 * against that text for each member name in turn, and falls back to parsing the raw string. Both
 * converters accept only strings in either direction.
 */
using ScriptEditor.Resource;
using System;
using System.ComponentModel;
using System.Globalization;

namespace ScriptEditor
{
    public class EnumItemConverter : EnumConverter
    {
        /// <summary>
        /// The enum type whose member names are listed and parsed; it is set by the constructor.
        /// </summary>
        public Type enumType;

        public EnumItemConverter(Type type) : base(type)
        {
            enumType = type;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            return destType == typeof(string);
        }

        /// <summary>
        /// Convert to Enum item from Selected Index.IndexToValueConverter
        /// </summary>
        /// <returns>Value of Enumerated member</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
        {
            // Ignores destType and culture and returns the member name, or for values with no
            // named member, the number as text.
            return value.ToString();
        }
        /// <summary>
        /// determine if can convert given type
        /// </summary>
        /// <returns>Value of Enumerated member</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
        {
            return srcType == typeof(string);
        }
        /// <summary>
        /// Convert From Enum item to Selected Index.
        /// </summary>
        /// <returns>Index</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // An exact name match returns at once. Otherwise Enum.Parse is tried on the raw
            // string, which also accepts numeric text and throws ArgumentException for unknown
            // names.
            foreach (string name in Enum.GetNames(enumType))
            {
                if (name == value.ToString())
                {
                    return Enum.Parse(enumType, name);
                }
            }
            return Enum.Parse(enumType, (string)value);
        }
    }
    public class LocalizedEnumConverter : EnumItemConverter
    {
        public LocalizedEnumConverter(Type type) : base(type)
        {
            enumType = type;
        }
        /// <summary>
        /// Convert to Enum item from Selected Index.IndexToValueConverter
        /// </summary>
        /// <returns>Value of Enumerated member</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
        {
            if (value == null)
                return null;
            else
                return GetGlobalizeString.GetLocalizedString_enum(value.ToString());
        }
        /// <summary>
        /// Convert From Enum item to Selected Index.
        /// </summary>
        /// <returns>Index</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Each member's localized text is compared with the incoming text. For example, if the
            // text shown for Always is picked in the grid, the loop finds the name "Always" and
            // parses it.
            foreach (string name in Enum.GetNames(enumType))
            {
                if (GetGlobalizeString.GetLocalizedString_enum(name) == value.ToString())
                {
                    return Enum.Parse(enumType, name);
                }
            }
            // An empty string is returned as a string, not as an enum value. Any other unmatched
            // text goes to Enum.Parse, which throws if it names no member.
            if ((string)value != "")
                return Enum.Parse(enumType, (string)value);
            return value.ToString();

        }
        /// <summary>
        /// Looks the name up in EnumItemResource and returns the name itself when the entry is
        /// missing or empty. The converter methods above call GetGlobalizeString instead of this
        /// method.
        /// </summary>
        public string GetLocalizedString_enum(string name)
        {
            string strResult = EnumItemResource.ResourceManager.GetString(name);
            if (string.IsNullOrEmpty(strResult))
                return name;
            else
                return strResult;
        }
    }
}
