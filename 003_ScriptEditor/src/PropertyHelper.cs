/*
 * Changes at runtime whether named properties are browsable or read-only, for tools that read
 * these attributes through TypeDescriptor, such as a PropertyGrid. Each public method gets the
 * property descriptors of obj, reads the current state from each named descriptor and skips those
 * already as wanted. It then writes the attribute's private flag by reflection through
 * SetOwnAttribute. A name that matches no property gives a null descriptor. The resulting
 * exception is caught and printed, which abandons the rest of the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics.Eventing.Reader;

namespace ScriptEditor
{
    public class PropertyHelper
    {
        /// <summary>
        /// Writes the attribute's private field. A property that carries no such attribute of its
        /// own gets a shared static instance from the lookup; writing that would change every
        /// property of every type, so it is left as it is.
        /// </summary>
        private static void SetOwnAttribute(FieldInfo fld, Attribute att, object value)
        {
            // Attribute does not overload !=, so these are reference comparisons against the
            // framework's static instances.
            if (att != BrowsableAttribute.Yes && att != BrowsableAttribute.No && att != ReadOnlyAttribute.Yes && att != ReadOnlyAttribute.No)
                fld.SetValue(att, value);
        }

        /// <summary>
        /// 设置属性visible
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="propertyList"></param>
        /// <param name="visible"></param>
        public static void SetPropertiesBrowsable(object obj, List<string> propertyList, bool visible)
        {
            try
            {
                Type attributes = typeof(BrowsableAttribute);
                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(obj);
                // GetField returns null if no private field of this name exists. SetValue on that
                // null then throws, and the exception is logged by the catch below.
                FieldInfo fld = attributes.GetField("browsable", BindingFlags.Instance | BindingFlags.NonPublic);

                foreach (string name in propertyList)
                {
                    if (props[name].IsBrowsable == visible)
                        continue;

                    // The attribute object is shared by every instance of the type, so the change
                    // shows on all of them.
                    SetOwnAttribute(fld, props[name].Attributes[attributes], visible);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: SetPropertiesBrowsable - " + e.Message);
            }
        }
        /// <summary>
        /// Names in exceptList are driven to the opposite of visible and all other names to
        /// visible. For example, with visible false, allList {A,B,C} and exceptList {B}, A and C
        /// are hidden and B is shown.
        /// </summary>
        public static void SetPropertiesBrowsable_except(object obj, List<string> allList, List<string> exceptList, bool visible)
        {
            try
            {
                Type attributes = typeof(BrowsableAttribute);
                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(obj);
                FieldInfo fld = attributes.GetField("browsable", BindingFlags.Instance | BindingFlags.NonPublic);

                foreach (string name in allList)
                { 
                    if(exceptList.Contains(name))
                    {
                        // An excluded name is written only when it currently matches visible, that
                        // is, when it is not yet in the opposite state.
                        if (props[name].IsBrowsable == visible)
                            SetOwnAttribute(fld, props[name].Attributes[attributes], !visible);
                    }
                    else
                    {
                        if (props[name].IsBrowsable == visible)
                            continue;
                        SetOwnAttribute(fld, props[name].Attributes[attributes], visible);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: SetPropertiesBrowsable_except - " + e.Message);
            }
        }
        /// <summary>
        /// set property visible state，except
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="allList"></param>
        /// <param name="except"></param>
        /// <param name="visible"></param>
        public static void SetPropertiesBrowsable_except(object obj, List<string> allList, string except, bool visible)
        {
            // In this overload the setup runs outside the try, so an exception thrown here reaches
            // the caller instead of being logged.
            Type attributes = typeof(BrowsableAttribute);
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(obj);
            FieldInfo fld = attributes.GetField("browsable", BindingFlags.Instance | BindingFlags.NonPublic);

            try
            {
                foreach (string name in allList)
                {
                    // Only one name is excluded, compared by ordinal string equality.
                    if (except == name)
                    {
                        if (props[name].IsBrowsable == visible)
                            SetOwnAttribute(fld, props[name].Attributes[attributes], !visible);
                    }
                    else
                    {
                        if (props[name].IsBrowsable == visible)
                            continue;

                        SetOwnAttribute(fld, props[name].Attributes[attributes], visible);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: SetPropertiesBrowsable_except - " + e.Message);
            }
        }
        /// <summary>
        /// 只读
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="propertyList"></param>
        /// <param name="readOnly"></param>
        public static void SetPropertiesReadOnly(object obj, List<string> propertyList, bool readOnly)
        {
            try
            {
                Type attributes = typeof(ReadOnlyAttribute);
                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(obj);
                // ReadOnlyAttribute keeps its flag in the private field isReadOnly, the
                // counterpart of browsable above.
                FieldInfo fld = attributes.GetField("isReadOnly", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance);

                foreach (string name in propertyList)
                {
                    // IsReadOnly is the descriptor's current state, so properties already as
                    // requested are left untouched.
                    if (props[name].IsReadOnly == readOnly)
                        continue;
                    SetOwnAttribute(fld, props[name].Attributes[attributes], readOnly);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: SetPropertyReadOnly - " + e.Message);
            }
            
        }
        /// <summary>
        /// Unlike the list versions, this does not compare with the current state first. It always
        /// attempts the write, which SetOwnAttribute still skips for the shared instances.
        /// </summary>
        public static void SetPropertyBrowsable(object obj, string propertyName, bool visible)
        {
            try
            {
                Type attributes = typeof(BrowsableAttribute);
                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(obj);
                AttributeCollection att = props[propertyName].Attributes;
                FieldInfo fld = attributes.GetField("browsable", BindingFlags.Instance | BindingFlags.NonPublic);

                SetOwnAttribute(fld, att[attributes], visible);
            }
            catch (Exception e)
            {
                // The message includes the property name, so an unknown name can be identified in
                // the console output.
                Console.WriteLine("Error: SetPropertiesBrowsable - " + propertyName + "  " + e.Message);
            }
        }
    }
}
