/*
 * Category attribute whose text comes from GetGlobalizeString.GetLocalizedString_propertyName,
 * using the key given to the constructor.
 */
using ScriptEditor.Resource;

namespace ScriptEditor
{
    public class LocalizedCategoryAttribute : System.ComponentModel.CategoryAttribute
    {
        private string key = null;

        public LocalizedCategoryAttribute(string resourceKey)
        {
            key = resourceKey;
        }

        /// <summary>
        /// Ignores its argument and always looks up the key stored by the constructor.
        /// </summary>
        protected override string GetLocalizedString(string resourceKey)
        {
            return GetGlobalizeString.GetLocalizedString_propertyName(key);
        }

        /// <summary>
        /// Repeats the lookup on every read instead of returning a cached value.
        /// </summary>
        public string Category
        {
            get
            {
                return GetGlobalizeString.GetLocalizedString_propertyName(key);
            }
        }
    }

}
