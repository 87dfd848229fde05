/*
 * Designer that drops Locked from the property dictionary and then calls the base
 * PostFilterProperties.
 */
using System.Collections;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace ScriptEditor
{
    public class CustomDesigner : ControlDesigner
    {
        protected override void PostFilterProperties(IDictionary properties)
        {
            properties.Remove("Locked");
            base.PostFilterProperties(properties);
        }
    }
}
