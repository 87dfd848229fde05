/*
 * Orders the property grid rows of any type that names it as its TypeConverter. Properties without
 * an order sort as int.MaxValue, so they come after the ordered ones. Properties with equal orders
 * fall back to sorting by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ScriptEditor
{
    /// <summary>
    /// Lists an object's properties in the order of their PropertyOrderAttribute; properties
    /// without one follow, by name.
    /// </summary>
    public class PropertySorter : ExpandableObjectConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(value, attributes);
            string[] names = pdc.Cast<PropertyDescriptor>()
                .OrderBy(pd => pd.Attributes[typeof(PropertyOrderAttribute)] is PropertyOrderAttribute poa ? poa.Order : int.MaxValue)
                .ThenBy(pd => pd.Name)
                .Select(pd => pd.Name).ToArray();
            // Sort arranges the descriptors in the order of the names array that was built above.
            return pdc.Sort(names);
        }
    }
}
