namespace ScriptEditor.Resource {
    /// <summary>
    ///   A strongly-typed resource class for looking up localized strings: Property names, category names and the label words of node texts.
    /// </summary>
    internal class PropertyNameResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal PropertyNameResource() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ScriptEditor.Resource.PropertyNameResource", typeof(PropertyNameResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
    }
}
