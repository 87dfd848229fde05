/*
 * Looks up display text by key in three resource tables (property names, form text and enum
 * items), using either the current UI culture or a fixed English or Chinese culture. Each method
 * wraps the lookup in a try/catch and returns the key itself when the lookup throws. A key missing
 * from an existing table is not an exception: ResourceManager.GetString returns null in that case.
 */
using System.Globalization;
using System.Resources;
using ScriptEditor.Resource;

namespace ScriptEditor
{
    public static class GetGlobalizeString
    {

        public static string GetLocalizedStringEN(string name)
        {
            try
            {
                // Passing an explicit culture ignores the thread's UI culture, so this always
                // resolves against the en-US satellite or the neutral resources.
                CultureInfo culture = new CultureInfo("en-US");
                return PropertyNameResource.ResourceManager.GetString(name, culture);
            }
            catch
            {
                return name;
            }
        }
        public static string GetLocalizedStringZH(string name)
        {
            try
            {
                CultureInfo culture = new CultureInfo("zh-CN");
                return PropertyNameResource.ResourceManager.GetString(name, culture);
            }
            catch
            {
                return name;
            }
        }
        public static string GetLocalizedString_propertyName(string name)
        {
            try
            {
                // With no culture argument, ResourceManager uses the thread's CurrentUICulture.
                return PropertyNameResource.ResourceManager.GetString(name);
            }
            catch
            {
                return name;
            }
        }
        public static string GetLocalizedString_form(string name)
        {
            try
            {
                return ScriptFormResource.ResourceManager.GetString(name);
            }
            catch
            {
                return name;
            }
        }
        public static string GetLocalizedString_enum(string name)
        {
            try
            {
                return EnumItemResource.ResourceManager.GetString(name);
            }
            catch
            {
                return name;
            }
        }
        public static string GetLocalizedString_enum_zh(string name)
        {
            try
            {
                CultureInfo culture = new CultureInfo("zh-CN");
                return EnumItemResource.ResourceManager.GetString(name, culture);
            }
            catch
            {
                return name;
            }
        }
    }
}
