/*
 * Designer that removes the Locked entry from a control's property set before handing the set to
 * the base post-filtering.
 */
using System;
using System.Collections;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace ScriptEditor
{
    /// <summary>
    /// 自定义Designer
    /// </summary>
    [Serializable]
    public class CustomControlDesigner : ControlDesigner
    {
        protected override void PostFilterProperties(IDictionary properties)
        {
            properties.Remove("Locked");
            base.PostFilterProperties(properties);
        }
    }
}
