/*
 * Description attribute that reads its text from a resource table on each access. The table is
 * either the one named by a supplied type or PropertyNameResource. A placeholder sentence naming
 * the key is returned when no text is found.
 */
using System;
using System.ComponentModel;
using System.Resources;

namespace ScriptEditor
{
    // 本地化属性说明
    [Serializable]
    internal class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        // 资源管理器
        private readonly ResourceManager ResourceManager;

        // 加载说明的资源键
        private readonly string ResourceKey;

        // 初始化资源管理器和说明的资源键
        //
        // 参数：
        //   resourceKey：
        //     说明关键字
        //
        //   resourceType:
        //     包含词条资源文件
        public LocalizedDescriptionAttribute(string resourceKey, Type resourceType)
        {
            // The ResourceManager is built from the resource type, so its lookups follow the
            // current UI culture.
            ResourceManager = new ResourceManager(resourceType);
            ResourceKey = resourceKey;
        }

        //包含词条资源文件为PropertyNameResource
        public LocalizedDescriptionAttribute(string resourceKey)
        {
            ResourceManager = new ResourceManager(typeof(ScriptEditor.Resource.PropertyNameResource));
            ResourceKey = resourceKey;
        }

        // 获取说明内容
        public override string Description
        {
            get
            {
                string description = ResourceManager.GetString(ResourceKey);
                // A null, empty or whitespace entry yields the placeholder; for example, key
                // "Speed" with no entry gives "No description for Speed".
                return string.IsNullOrWhiteSpace(description)
                    ? string.Format("No description for {0}", ResourceKey)
                    : description;
            }
        }
    }
}
