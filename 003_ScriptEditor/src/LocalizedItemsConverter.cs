/*
 * Supplies a closed list of choices for a property grid entry: first the strList keys, each turned
 * into its localized text, then the whole numbers from start to end as text. For example, a
 * strList of "Default" with start 1 and end 3 gives the localized Default text followed by "1",
 * "2" and "3". If end is less than start, no numbers are added. Because the list is exclusive, the
 * grid offers only these items.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ScriptEditor
{
    /// <summary>
    /// Drop-down of the localized strList entries followed by the numbers start..end.
    /// </summary>
    public class LocalizedItemsConverter_stringNumeral : StringConverter
    {
        protected List<string> strList = new List<string>();
        protected int start;
        protected int end;

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<string> items = new List<string>();
            foreach (string str in strList)
            {
                items.Add(GetGlobalizeString.GetLocalizedString_enum(str));
            }
            for (int i = start; i <= end; i++)
            {
                items.Add(i.ToString());
            }
            return new StandardValuesCollection(items);
        }
    }
}
