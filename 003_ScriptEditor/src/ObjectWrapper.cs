/*
 * Wraps any object so that a property grid or other TypeDescriptor consumer sees its properties
 * minus a fixed list of hidden display names, with each remaining property wrapped in a
 * GlobalizedPropertyDescriptor. Every other descriptor query goes straight to TypeDescriptor for
 * the wrapped object, and each one returns null while no object is set. The object can be swapped
 * through SelectedObject, and since each query reads the current value, a consumer sees the change
 * on its next query.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ScriptEditor
{
    public class ObjectWrapper : ICustomTypeDescriptor
    {
        private object m_SelectedObject = null;

        /// <summary>
        /// These are matched against each property's DisplayName, not its Name, with ordinal
        /// case-sensitive comparison, so a property whose display name differs from these strings
        /// is still shown.
        /// </summary>
        public readonly string[] m_HiddenProperties = new string[]{
           "AutoScaleMode", "DoubleBuffered", "Locked","Name", "Size", "Width", "Height", "SnapToGrid", "GridSize", "ShowGrid", "UseSnapLines", "UseSmartTags", "DrawGrid"};

        public ObjectWrapper(object obj)
        {
            m_SelectedObject = obj;
        }

        public object SelectedObject
        {
            get
            {
                if (m_SelectedObject != null)
                    return this.m_SelectedObject;
                else
                    return null;
            }
            set
            {
                m_SelectedObject = value;
            }
        }

        public List<PropertyDescriptor> PropertyDescriptors { get; set; }

        #region ICustomTypeDescriptor 成员
        /// <summary>
        /// Reads the wrapped object's descriptors with the caller's attribute filter; the true
        /// argument makes TypeDescriptor ignore any custom description the object supplies itself.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            PropertyDescriptorCollection pdc = new PropertyDescriptorCollection(null);
            if (m_SelectedObject != null)
            {
                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(m_SelectedObject, attributes, true);
                foreach (PropertyDescriptor prop in props)
                {
                    if (m_HiddenProperties.Contains(prop.DisplayName))
                    {
                        continue;
                    }
                    else
                        pdc.Add(new GlobalizedPropertyDescriptor(prop));
                }
                return pdc;
            }
            // With no object this returns null through the parameterless overload, not the empty
            // collection built above.
            return GetProperties();

        }

        /// <summary>
        /// Unlike the filtered overload, this returns every property, hidden names included, and
        /// does not pass the noCustomTypeDesc flag.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            if (m_SelectedObject == null) return null;
            
            return TypeDescriptor.GetProperties(m_SelectedObject);
        }

        public AttributeCollection GetAttributes()
        {
            if (m_SelectedObject == null) return null;
            return TypeDescriptor.GetAttributes(m_SelectedObject, true);
        }

        public string GetClassName()
        {
            if (m_SelectedObject == null) return null;
            return TypeDescriptor.GetClassName(m_SelectedObject, true);
        }

        public string GetComponentName()
        {
            if (m_SelectedObject == null) return null;
            return TypeDescriptor.GetComponentName(m_SelectedObject, true);
        }

        public TypeConverter GetConverter()
        {
            if (m_SelectedObject == null) return null;
            return TypeDescriptor.GetConverter(m_SelectedObject, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            if (m_SelectedObject == null) return null;
            return TypeDescriptor.GetDefaultEvent(m_SelectedObject, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            if (m_SelectedObject == null) return null;
            return TypeDescriptor.GetDefaultProperty(m_SelectedObject, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            if (m_SelectedObject == null) return null;
            return TypeDescriptor.GetEditor(m_SelectedObject, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            if (m_SelectedObject == null) return null;
            return TypeDescriptor.GetEvents(m_SelectedObject, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            if (m_SelectedObject == null) return null;
            return TypeDescriptor.GetEvents(m_SelectedObject, true);
        }

        /// <summary>
        /// Returns the wrapped object for any descriptor, so consumers get and set values on that
        /// object rather than on the wrapper.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return m_SelectedObject;
        }
        #endregion
    }
}
