/*
 * Hides from the property grid every property that is not browsable, and always hides the Locked
 * entry, after letting any earlier filter service run first. Properties are checked in two passes.
 * The first pass collects the keys to keep as they are. The second pass replaces every other
 * descriptor with a copy that carries Browsable(false), and then removes Locked entirely. Events
 * pass through with only the earlier filter applied.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace ScriptEditor
{
    /// <summary>
    /// 自定义属性过滤器
    /// </summary>
    internal class ControlTypeDescriptorFilter : ITypeDescriptorFilterService
    {
        /// <summary>
        /// The filter service this one wraps. It may be null, in which case only this class's own
        /// filtering is applied.
        /// </summary>
        private readonly ITypeDescriptorFilterService oldService;

        public ControlTypeDescriptorFilter(ITypeDescriptorFilterService oldService)
        {
            this.oldService = oldService;
        }

        /// <summary>
        /// Lets the earlier filter run first and then drops the Locked attribute key. Returning
        /// true tells the designer host that the filtered result may be cached.
        /// </summary>
        public bool FilterAttributes(System.ComponentModel.IComponent component, IDictionary attributes)
        {
            if (oldService != null)
            {
                oldService.FilterAttributes(component, attributes);
            }
            attributes.Remove("Locked");

            return true;
        }

        public bool FilterEvents(System.ComponentModel.IComponent component, IDictionary events)
        {
            if (oldService != null)
            {
                oldService.FilterEvents(component, events);
            }
            return true;
        }

        //过滤属性
        public bool FilterProperties(System.ComponentModel.IComponent component, IDictionary properties)
        {
            if (oldService != null)
            {
                oldService.FilterProperties(component, properties);
            }

            // Keys that keep their original descriptor; a key is added only if its value is a
            // PropertyDescriptor that is browsable and is not Locked.
            List<string> keep = new List<string>();

            foreach (string key in properties.Keys)
            {
                System.ComponentModel.PropertyDescriptor prop = properties[key] as System.ComponentModel.PropertyDescriptor;
                if (prop == null)
                {
                    continue;
                }

                if (!prop.IsBrowsable)
                {
                    continue;
                }
                // Locked is left out of the keep list even when it is browsable, so the second
                // pass wraps it and the final Remove deletes it.
                if (key == "Locked")
                {
                    continue;
                }

                // Browsable properties other than Locked are kept as they are.
                keep.Add(key);
            }

            // The keys are copied into an ArrayList first because the loop assigns into the same
            // dictionary, and changing a dictionary while enumerating its live Keys collection
            // throws.
            foreach (string key in new ArrayList(properties.Keys))
            {
                if (keep.Contains(key))
                {
                    continue;
                }
                System.ComponentModel.PropertyDescriptor prop = properties[key] as System.ComponentModel.PropertyDescriptor;
                if (prop == null)
                {
                    continue;
                }

                // Any other property gets a copy that carries Browsable(false) on top of the
                // original attributes, and this overrides the original setting.
                properties[key] = System.ComponentModel.TypeDescriptor.CreateProperty(
                    prop.ComponentType, prop, new BrowsableAttribute(false));
            }
            // The Locked key is removed after both passes, whatever descriptor it held.
            properties.Remove("Locked");

            return true;
        }
    }
}
