namespace ScriptEditor.Resource {
    /// <summary>
    ///   A strongly-typed resource class for looking up localized strings: Enum item texts. The table has no entries yet: lookups fall back to the member name.
    /// </summary>
    internal class EnumItemResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal EnumItemResource() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ScriptEditor.Resource.EnumItemResource", typeof(EnumItemResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
    }
}
