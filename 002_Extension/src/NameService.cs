/*
 * Generates and tracks unique names in one HashSet and serves as the designer's
 * INameCreationService. Each method that creates or checks a name and succeeds also adds that name
 * to the set, so the name stays reserved until RemoveName, Rename or Reset frees it. Generated
 * names are a tag plus a counter: "tag_n" for single names and "tagn" for batches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;

namespace Extension
{
    public class NameService : INameCreationService, IDisposable
    {
        // variable
        protected const int numMax = 65535;
        protected string nameTag = "";
        protected HashSet<string> nameSet = new HashSet<string>();

        public NameService(string initNameFlag = "")
        {
            this.nameTag = initNameFlag;
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            this.nameSet.Clear();
        }

        /// <summary>
        ///释放
        /// </summary>
        public void Dispose()
        {
            this.Reset();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 添加全名称
        /// </summary>
        /// <param name="name">全名</param>
        /// <returns></returns>
        public bool AddName(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            return this.nameSet.Add(name);
        }

        // 创建唯一名
        public string CreateName(string name_tag)
        {
            // Tries tag_1, tag_2 and so on and reserves the first unused one, so with "Button_1"
            // taken, "Button" gives "Button_2". Returns "" if every number below 65535 is in use.
            for (int n = 1; n < numMax; ++n)
            {
                string name = name_tag + "_" + n.ToString();
                if (this.nameSet.Add(name))
                {
                    return name;
                }
            }
            return "";
        }

        /// <summary>
        /// 创建唯一名切计入列表
        /// </summary>
        /// <returns></returns>
        public string CreateName()
        {
            return CreateName(this.nameTag);
        }

        /// <summary>
        /// 计入名字
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool PushName(string name)
        {
            // Same effect as AddName.
            if (string.IsNullOrEmpty(name)) return false;
            return this.nameSet.Add(name);
        }

        /// <summary>
        /// 名字更新
        /// </summary>
        /// <param name="old_name"></param>
        /// <param name="new_name"></param>
        /// <returns></returns>
        public bool Rename(string old_name, string new_name)
        {
            // The old name is freed before the new one is tried, so if new_name is already taken
            // the result is false and old_name stays freed.
            this.RemoveName(old_name);
            return this.AddName(new_name);
        }
        // 检测名字是否存在、合法、有效，否则返回一个新合法名字
        /// <summary>
        /// 根据名字输出有效名字，如果不合规则，输出新分配名字
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string CheckAndGetName(string name)
        {
            // A valid, unused name is reserved and returned as it is; anything else gets a
            // generated name built from the instance tag.
            if (this.IsValidName(name) && this.nameSet.Add(name))
            {
                return name;
            }
            return this.CreateName();
        }
        // 批量创建唯一名
        /// <summary>
        /// 批量创建唯一名
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public List<string> CreateName(int count = 1)
        {
            string name;
            List<string> rs = new List<string>();
            // Unlike the single form, the number follows the tag with no underscore; with tag
            // "Var" and "Var1" taken, count 2 gives "Var2" and "Var3".
            for (int n = 1, l = 0; n < numMax && l < count; ++n)
            {
                name = this.nameTag + n.ToString();
                if (this.nameSet.Add(name))
                {
                    rs.Add(name);
                    ++l;
                }
            }
            return rs;
        }
        // 删除名
        public bool RemoveName(string name)
        {
            if (String.IsNullOrEmpty(name)) return false;
            return this.nameSet.Remove(name);
        }
        // 名称生成接口
        public string CreateName(IContainer container, Type dataType)
        {
            // A type name such as "ButtonWidget" gives "Button_1"; container is not used.
            if (dataType.Name.Contains("Widget"))
            {
                return this.CreateName(dataType.Name.Replace("Widget", ""));
            }
            return this.CreateName();
        }
        /// <summary>
        /// 检测名字是否合法可用
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool IsValidName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            // Names already taken count as invalid, so this also checks uniqueness. Allowed
            // characters are letters, digits, '_', '.', '-' and '/'.
            if (this.nameSet.Contains(name))
                return false;
            foreach (char c in name)
            {
                if (false==char.IsLetterOrDigit(c) && c != '_' && c != '.' && c!='-' && c!= '/')
                {
                    return false;
                }
            }
            return true;
        }
        // 等于 IsValidName
        public void ValidateName(string name)
        {
            // Throws ArgumentException wherever IsValidName gives false, and adds nothing to the
            // set.
            if (!this.IsValidName(name))
                throw new ArgumentException("Invalid or duplicate name: " + name, "name");
        }
        /// <summary>
        /// 检测名字是否存在
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool Contains(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            return this.nameSet.Contains(name);
        }
    }
}
