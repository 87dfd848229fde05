namespace ScriptEditor.Resource {
    /// <summary>
    ///   A strongly-typed resource class for looking up localized strings: Property descriptions. The table has no entries yet: lookups fall back to the property name.
    /// </summary>
    internal class PropertyDescriptionResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal PropertyDescriptionResource() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ScriptEditor.Resource.PropertyDescriptionResource", typeof(PropertyDescriptionResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
    }
}
