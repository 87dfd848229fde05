/*
 * Wraps another property descriptor and forwards value reads, writes, resets and type queries to
 * it unchanged. It replaces the category, display name and description with text looked up in
 * resource tables. The keys come from a GlobalizedCategoryAttribute or a
 * GlobalizedDescriptionAttribute on the wrapped property, falling back to its display name. Every
 * localized getter repeats its lookup on each access. Each getter returns a raw key or a fallback
 * instead of failing when a resource lookup throws.
 */
using ScriptEditor.Resource;
using System;
using System.ComponentModel;

namespace ScriptEditor
{
    [SerializableAttribute]
    public class GlobalizedPropertyDescriptor : PropertyDescriptor
    {
        System.ComponentModel.PropertyDescriptor basePropertyDescriptor;
        /// <summary>
        /// Hold the last text computed by DisplayName and Description; the getters overwrite them
        /// on each call and never read them back.
        /// </summary>
        String localizedName = "";
        string localizedDescription = "";

        public GlobalizedPropertyDescriptor(System.ComponentModel.PropertyDescriptor
            basePropertyDescriptor) : base(basePropertyDescriptor)
        {
            this.basePropertyDescriptor = basePropertyDescriptor;
        }

        /// <summary>
        /// Returns the wrapped descriptor's attribute collection as it is.
        /// </summary>
        public override AttributeCollection Attributes
        {
            get
            {
                AttributeCollection attributeCollection =
                    basePropertyDescriptor.Attributes;
                foreach (Attribute tmpAttribute in attributeCollection)
                {
                    if (tmpAttribute is GlobalizedCategoryAttribute)
                    {
                        GlobalizedCategoryAttribute tempAttribute = (GlobalizedCategoryAttribute)tmpAttribute;
                    }
                }
                return attributeCollection;
            }
        }

        /// <summary>
        /// Starts from the category that the base constructor took from the wrapped descriptor. The
        /// AttributeCollection indexer also finds subclasses of CategoryAttribute, so a
        /// GlobalizedCategoryAttribute is picked up and its LocalizedCategory replaces that text.
        /// </summary>
        public override String Category
        {
            get
            {
                String localizedCategory = base.Category;
                AttributeCollection attributeCollection =
                    basePropertyDescriptor.Attributes;
                CategoryAttribute attribute =
                    (CategoryAttribute)attributeCollection[typeof(CategoryAttribute)];
                if (attribute is GlobalizedCategoryAttribute)
                {
                    localizedCategory =
                        ((GlobalizedCategoryAttribute)attribute).LocalizedCategory();
                }
                return localizedCategory;
            }
        }

        public override bool CanResetValue(object component)
        {
            return basePropertyDescriptor.CanResetValue(component);
        }

        public override Type ComponentType
        {
            get
            {
                return basePropertyDescriptor.ComponentType;
            }
        }

        /// <summary>
        /// Only attributes whose exact type is GlobalizedDescriptionAttribute count. If more than
        /// one is present, the last one's Name is used as the key.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                string name = "";

                try
                {

                    foreach (Attribute attribute in basePropertyDescriptor.Attributes)
                    {
                        if (attribute.GetType().Equals(
                            typeof(GlobalizedDescriptionAttribute)))
                        {
                            name = ((GlobalizedDescriptionAttribute)attribute).Name;
                        }
                    }

                    // With no key from an attribute, the wrapped display name itself becomes the
                    // lookup key.
                    if (name.Length == 0)
                        name = basePropertyDescriptor.DisplayName;

                    string stringRes =
                        PropertyNameResource.ResourceManager.GetString(name);
                    // A missing entry falls back to the wrapped display name, not to the key. For
                    // example, a Name of "Speed" with no entry in PropertyNameResource shows the
                    // base display name.
                    localizedName = stringRes ?? basePropertyDescriptor.DisplayName;
                    return localizedName;
                }
                catch (Exception)
                {
                    // If the lookup throws, the key found so far is returned, which may still be
                    // empty.
                    return name;
                }
            }
        }

        /// <summary>
        /// Follows the same steps as DisplayName, but reads the attribute's Description key and
        /// looks it up in PropertyDescriptionResource.
        /// </summary>
        public override string Description
        {
            get
            {
                string description = "";

                try
                {

                    foreach (System.Attribute attribute in basePropertyDescriptor.Attributes)
                    {
                        if (attribute.GetType().Equals(
                            typeof(GlobalizedDescriptionAttribute)))
                        {
                            description =
                                ((GlobalizedDescriptionAttribute)attribute).Description;
                        }
                    }
                    if (description.Length == 0)
                        description = basePropertyDescriptor.DisplayName;

                    string stringRes =
                        PropertyDescriptionResource.ResourceManager.GetString(description);

                    // A missing description entry yields an empty string, so the grid shows no
                    // help text rather than the key.
                    localizedDescription = stringRes ?? "";
                    return localizedDescription;
                }
                catch (Exception)
                {
                    return description;
                }
            }
        }

        /// <summary>
        /// From here on, every member delegates straight to the wrapped descriptor, so values are
        /// read and stored exactly as the original property does it.
        /// </summary>
        public override object GetValue(object component)
        {
            return basePropertyDescriptor.GetValue(component);
        }

        public override bool IsReadOnly
        {
            get
            {
                return basePropertyDescriptor.IsReadOnly;
            }
        }

        public override string Name
        {
            get
            {
                return basePropertyDescriptor.Name;
            }
        }

        public override Type PropertyType
        {
            get
            {
                return basePropertyDescriptor.PropertyType;
            }
        }

        public override void ResetValue(object component)
        {
            basePropertyDescriptor.ResetValue(component);
        }

        public override bool ShouldSerializeValue(object component)
        {
            return basePropertyDescriptor.ShouldSerializeValue(component);
        }

        public override void SetValue(object component, object value)
        {
            basePropertyDescriptor.SetValue(component, value);
        }
    }

}
