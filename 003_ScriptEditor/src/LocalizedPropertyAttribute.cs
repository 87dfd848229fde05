/*
 * Display name and description attributes that fetch their text through
 * GetGlobalizeString.GetLocalizedString_propertyName, using a stored key on every read.
 */
using ScriptEditor.Resource;
using System;

namespace ScriptEditor
{
    public class LocalizedPropertyAttribute : System.ComponentModel.DisplayNameAttribute
    {
        private string ResourceKey;

        public LocalizedPropertyAttribute(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        /// <summary>
        /// Recomputed on each read, so a change of language is picked up the next time the grid
        /// asks.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return GetGlobalizeString.GetLocalizedString_propertyName(ResourceKey);
            }
        }

    }
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class LocalizedDescriptionsAttribute : System.ComponentModel.DescriptionAttribute
    {
        private string mkey = null;

        public LocalizedDescriptionsAttribute(string key)
        {
            mkey = key;
        }

        /// <summary>
        /// Uses the same property-name lookup as the display name, not a separate description
        /// table.
        /// </summary>
        public override string Description
        {
            get
            {
                return GetGlobalizeString.GetLocalizedString_propertyName(mkey);
            }
        }
    }


}
