/*
 * Category attribute that looks up its display text in PropertyNameResource. The category key
 * itself is the fallback whenever no entry exists or the lookup throws.
 */
using ScriptEditor.Resource;
using System;
using System.ComponentModel;

namespace ScriptEditor
{
    // 本地化属性分类
    [Serializable]
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class GlobalizedCategoryAttribute : CategoryAttribute
    {
        // 分类名称
        private string name;
        public GlobalizedCategoryAttribute() : base() { }

        public GlobalizedCategoryAttribute(string name) : base(name) { }

        // 获取本地化分类名称
        protected override string GetLocalizedString(string value)
        {
            try
            {
                // Remembers the key so that LocalizedCategory can repeat the lookup later; name
                // stays null until this method has run once.
                name = value;
                string stringRes = PropertyNameResource.ResourceManager.GetString(value);
                // No resource entry gives null, so the raw key is shown instead; for example,
                // "Usage" with no entry stays "Usage".
                return stringRes ?? value;
            }
            catch (Exception)
            {
                return value;
            }
        }

        // 获取本地化分类名称
        public string LocalizedCategory()
        {
            return GetLocalizedString(name);
        }
    }
}
