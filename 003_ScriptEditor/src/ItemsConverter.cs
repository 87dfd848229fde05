/*
 * Type converters that offer a fixed drop-down list in a property grid, drawn from a public list
 * that callers fill. One converter is for strings and one is for integers. Both report their
 * standard values as exclusive, so the grid lets the user pick only from the list and not type
 * other text. The integer converter also accepts values that are already an int and passes them
 * through without parsing. Other inputs, such as strings, still go through Int32Converter's normal
 * conversion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace ScriptEditor
{
    public class ItemsConverter : StringConverter
    {
        /// <summary>
        /// Public so that callers can fill the choices; the grid reads it each time it asks for
        /// standard values.
        /// </summary>
        public List<string> itemList = new List<string>();

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            try
            {
                // Wraps the list as it is; if building the collection throws, the method returns
                // null.
                return new StandardValuesCollection(itemList);
            }
            catch
            {

            }
            return null;
        }
    }

    public class NumeralItemsConverter : Int32Converter
    {
        public List<int> itemList = new List<int>();

        /// <summary>
        /// Replaces the list reference, so later changes to the caller's list show up in the
        /// drop-down.
        /// </summary>
        public virtual void SetItemList(List<int> list)
        {
            itemList = list;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        { return true; }

        /// <summary>
        /// An int source is accepted directly; any other source type is left to Int32Converter to
        /// decide.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {

            if (sourceType == typeof(int))
            { return true; }
            return base.CanConvertFrom(context, sourceType);
        }
        public override bool CanConvertTo(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(int))
            { return true; }
            return base.CanConvertTo(context, sourceType);
        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // An int value is returned unchanged; anything else, such as the string picked in the
            // grid, is parsed by the base converter.
            if (value is int)
            { return value; }
            return base.ConvertFrom(context, culture, value);
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(itemList);
        }

    }
}
