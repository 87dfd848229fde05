/*
 * Carries the integer given as PropertyOrder(n), such as 1, 2, 3, 5 or 30, on the properties here.
 */
using System;

namespace ScriptEditor
{
    public class PropertyOrderAttribute : Attribute
    {
        private int _order;

        public PropertyOrderAttribute(int order)
        {
            _order = order;
        }

        public int Order
        {
            get { return _order; }
        }
    }
}
