/*
 * Exposes the object's properties to a property grid through ICustomTypeDescriptor. Every
 * descriptor query except the property lists goes straight to TypeDescriptor with noCustomTypeDesc
 * set to true, so TypeDescriptor reads the type's own metadata instead of calling back into this
 * object. The property lists are built once, with each descriptor wrapped in
 * GlobalizedPropertyDescriptor, and kept together with the attribute filter they were built for.
 * UpdateProperty is an empty virtual hook that subclasses override to change which properties are
 * visible.
 */
using System;
using System.ComponentModel;

namespace ScriptEditor
{
    [Serializable]
    public class BaseWidget : ICustomTypeDescriptor, IDisposable, IWidget
    {
        /// <summary>
        /// Cached wrapped descriptors. Null until the first GetProperties call.
        /// </summary>
        private PropertyDescriptorCollection globalizedProps;
        /// <summary>
        /// The filter the cache was built with. The parameterless overload stores null here.
        /// </summary>
        private Attribute[] globalizedPropsFilter;
        #region override methods
        public BaseWidget()
        {
        }


        #region IDisposable Members

        public void Dispose()
        {
            // Only suppresses finalization. Dispose releases no fields.
            GC.SuppressFinalize(this);
        }
        #endregion

        public virtual void UpdateProperty()
        {
        }
        #endregion
        #region ICustomTypeDescriptor explicit interface definitions
        // Most of the members of this interface are handled by the 
        // base TypeDescriptor class.  The property collections are wrapped
        // in globalized property descriptors.
        public String GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }
        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }
        public String GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }
        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }
        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }
        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }
        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }
        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }
        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }
        /// <summary>
        /// Cached with the attribute filter it was built for, and built again for another filter,
        /// including the other overload's none.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The filter is compared by reference. Passing the same array instance again reuses
            // the cache, but a new array with identical contents rebuilds it.
            if (globalizedProps == null || globalizedPropsFilter != attributes)
            {
                globalizedPropsFilter = attributes;
                // Passing true makes TypeDescriptor ignore this class's ICustomTypeDescriptor
                // members, so this call does not recurse into GetProperties.
                PropertyDescriptorCollection baseProps = TypeDescriptor.GetProperties(this, attributes, true);
                // Starts an empty, writable collection that the loop fills with one wrapper per
                // base descriptor.
                globalizedProps = new PropertyDescriptorCollection(null);
                foreach (PropertyDescriptor oProp in baseProps)
                {
                    globalizedProps.Add(new GlobalizedPropertyDescriptor(oProp));
                }
            }
            return globalizedProps;
        }
        public PropertyDescriptorCollection GetProperties()
        {
            // A call to the filtered overload with a null array also leaves the filter null, so
            // the two calls share this cache.
            if (globalizedProps == null || globalizedPropsFilter != null)
            {
                globalizedPropsFilter = null;
                PropertyDescriptorCollection baseProps = TypeDescriptor.GetProperties(this, true);
                globalizedProps = new PropertyDescriptorCollection(null);
                foreach (PropertyDescriptor oProp in baseProps)
                {
                    globalizedProps.Add(new GlobalizedPropertyDescriptor(oProp));
                }
            }
            return globalizedProps;
        }
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // The grid reads and writes every property on this same instance.
            return this;
        }
        #endregion ICustomTypeDescriptor explicit interface definitions
    }
}
