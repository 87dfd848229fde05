/*
 * Attribute holding a resource key (Name) and a description key for a property.
 * GlobalizedPropertyDescriptor reads both and uses them as lookup keys for the localized display
 * name and description.
 */
using System;

namespace ScriptEditor
{
    // 本地化属性说明
    [Serializable]
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class GlobalizedDescriptionAttribute : Attribute
    {
        private string resourceName = "";
        /// <summary>
        /// Stays empty unless it is set through the Description setter; the constructor only fills
        /// Name.
        /// </summary>
        private string resourceDescription = "";

        public GlobalizedDescriptionAttribute(string name)
        {
            resourceName = name;
        }

        public string Name
        {
            get
            {
                return resourceName;
            }
            set
            {
                resourceName = value;
            }
        }
        public string Description
        {
            get
            {
                return resourceDescription;
            }
            set
            {
                resourceDescription = value;
            }
        }
    }

}
