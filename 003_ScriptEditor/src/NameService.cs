/*
 * Keeps a registry of names already in use and hands out new unique variable and field names. It
 * also checks whether a proposed name may be used. The HashSet is the only state, and HashSet.Add
 * both tests and reserves a name in one step. Every generated name is therefore registered before
 * it is returned. NameValid only checks a name, so a caller that accepts a name must still
 * register it with AddName or AddGivenName.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScriptEditor
{
    public class NameService
    {
        /// <summary>
        /// 变量名管理
        /// </summary>
        protected HashSet<string> varNames;
        /// <summary>
        /// max id for variable、devices or datapoints
        /// </summary>
        protected readonly ushort maxID = 65535;
        public NameService()
        {
            varNames = new HashSet<string>();
        }
        public void Reset()
        {
            if(varNames == null)
                varNames = new HashSet<string>();
            else
                varNames.Clear();
        }
        /// <summary>
        /// Rejects null, empty and already registered names. Otherwise it accepts letters and
        /// digits (Unicode ones included, per char.IsLetterOrDigit) plus '_', '.', '-' and '/'. For
        /// example, "ab-1/x" passes and "a b" fails on the space.
        /// </summary>
        public bool NameValid(string name)
        {
            if (string.IsNullOrEmpty(name) || varNames.Contains(name))
                return false;

            foreach (char letter in name)
            {
                if (!char.IsLetterOrDigit(letter) && letter != '_' && letter != '.' && letter != '-' && letter != '/')
                    return false;
            }

            return true;
        }
        /// <summary>
        /// 返回新的变量名
        /// 如：Variable0、Variable1···
        /// </summary>
        /// <returns></returns>
        public string GetVarNewName()
        {
            string name = "";
            // Candidates run from Variable0 to Variable65534. If all of them are taken, the loop
            // ends and the last candidate is returned even though Add refused it.
            for (int i = 0; i < maxID; i++)
            {
                name = "Variable" + i.ToString();

                // Add returns false for a taken name, so the first free suffix wins. With
                // Variable0 and Variable1 registered, the result is Variable2, now registered as
                // well.
                if (varNames.Add(name))
                    break;
            }    
            return name;
        }
        public string GetNewSubVarName()
        {
            string name = "";
            for (int i = 0; i < maxID; i++)
            {
                name = "Field" + i.ToString();
                // Same search as GetVarNewName, with the Field prefix. This draws from the same
                // set, so a field name never collides with any registered variable name.
                if (varNames.Add(name))
                    break;
            }
            return name;
        }
        public bool AddName(string varName)
        {
            return varNames.Add(varName);
        }
        public bool RemoveName(string name)
        {
            return varNames.Remove(name);
        }
        /// <summary>
        /// 删除指定变量名，返回是否成功
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool RemoveGivenName(string name)
        {
            return varNames.Remove(name);
        }
        /// <summary>
        /// 添加指定变量名，返回是否成功
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool AddGivenName(string name)
        {
            return varNames.Add(name);
        }
        /// <summary>
        /// 子节点的名称：取预定义名称中未被注册的前32个
        /// 如果预定义的名称已经被注册，则需要创建新的名称
        /// </summary>
        /// <param name="parentName"></param>
        /// <returns></returns>
        public List<string> CreateKeyCodeSubNodeNames(ref string parentName)
        {
            // Always yields 32 names. It first takes, in list order, up to 32 predefined key-code
            // names that are not yet registered, then tops up with generated FieldN names. For
            // example, with 40 predefined names of which 10 are taken, it takes 30 predefined
            // names and adds Field0 and Field1 if those are free.
            List<string> newNames = new List<string>();
            int i = 0;
            foreach (var str in CommonFunctions.keyCodeSubNodeNames)
            {
                // The i < 32 test comes first, so once 32 names are taken the && short-circuits
                // and later predefined names are not registered.
                if(i < 32 && varNames.Add(str))
                {
                    newNames.Add(str);
                    i++;
                }
                
            }

            if(i < 32)
            {
                // i equals newNames.Count at this point, so this is simply the shortfall from 32.
                i = 32 - newNames.Count;
                for(int j=0; j < i; j++)
                {
                    newNames.Add(GetNewSubVarName());
                }
            }

            return newNames;
        }
    }
}
