/*
 * Base data of a variable that records which screen controls and LP ids are bound to it and writes
 * those bindings into a binary stream. Controls are kept per screen id without duplicates.
 * WriteBinds writes the bind tables and records their offsets. CheckAndWriteCtrBind then writes
 * either the single bind inline or the recorded offset, so WriteBinds must run first for that
 * offset to be set. CreateVarLocateInfo packs a variable's location into one int.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ScriptEditor
{
    [Serializable]
    public class VariableBase : DataBase
    {
        public UInt32 lpOffset = 0;
        public UInt32 bindCtrOffset = 0;

        //只关心控件ID, 方便运行时增量删除控件协议
        protected Dictionary<int, List<int>> bindCtrs = new Dictionary<int, List<int>>();
        //保留绑定LPID, 方便更新
        protected List<int> bindLps = new List<int>();

        public bool relatedToScreenControl = false;
        protected string mVarName = "";
        public int var_loc_info = -1;

        public VariableBase() { }

        public void BindReset() {
            bindCtrs.Clear();
            bindLps.Clear();
        }

        /// <summary>
        /// 获取绑定控件信息
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, List<int>> GetBindCtrs() { return bindCtrs; }

        // For 1->1 copy
        public void AddBindCtrs(Dictionary<int, List<int>> dic) {
            // Merges screen by screen; controls already listed under a screen are not added twice.
            foreach (var kp in dic) {
                if (bindCtrs.ContainsKey(kp.Key)) { 
                    foreach (var v in kp.Value) {
                        if(!bindCtrs[kp.Key].Contains(v)) bindCtrs[kp.Key].Add(v);
                    }
                } else {
                    // A copy of the caller's list, so later changes on either object stay apart.
                    bindCtrs.Add(kp.Key, new List<int>(kp.Value));
                }
            }
        }

        protected void BindSort() {
            // Sorts LP ids, screen keys and each screen's control ids in ascending order,
            // rebuilding the dictionary in key order.
            if (bindLps.Count > 0) bindLps.Sort();
            if (bindCtrs.Count > 0) {
                bindCtrs = bindCtrs.OrderBy(k => k.Key).ToDictionary(k => k.Key, v => v.Value);
                foreach (var v in bindCtrs) {
                    v.Value.Sort();
                }
            } 
        }

        /// <summary>
        /// CreateVarLocateInfo
        /// </summary>
        public int CreateVarLocateInfo(int port, int type, int slaveId, int operTag, int childTag, int child, int index)
        {
            // Fields are packed from low to high: port - 1 in bits 0-2, type in 3-5, slaveId in
            // 6-13, operTag in 14, childTag in 15, child in 16-20 and index in 21-31. The masks
            // keep fields apart, so the sums act as bitwise OR. Example: port 1, type 2, slaveId 1
            // and the rest 0 give 0 + 16 + 64 = 80. Port 0 gives 7 in bits 0-2, and an index of
            // 1024 or more sets bit 31, making the result negative.
            var_loc_info = 0;
            var_loc_info += (port - 1) & 7;
            var_loc_info += (type & 7) << 3;
            var_loc_info += (slaveId & 0xFF) << 6;
            var_loc_info += (operTag & 0x1) << 14;
            var_loc_info += (childTag & 0x1) << 15;
            var_loc_info += (child & 0x1F) << 16;
            var_loc_info += (index & 0x7FF) << 21;

            return var_loc_info;
        }

        /// <summary>
        /// SetVarLocateTriggerFlag
        /// </summary>
        public int SetVarLocateTriggerFlag(int flag)
        {
            // Sets bit 14 only, and only once CreateVarLocateInfo has run; it never clears the
            // bit.
            if (flag == 1 && var_loc_info != -1) var_loc_info |= (flag & 0x1) << 14;

            return var_loc_info;
        }

        public void AddCtrBind(int scr, int ctr)
        {
            try {
                // Creates the screen's list on first use and ignores a control that is already
                // present.
                if (!bindCtrs.ContainsKey(scr)) {
                    bindCtrs.Add(scr, new List<int>());
                }

                if (bindCtrs[scr].Contains(ctr))
                    return;

                bindCtrs[scr].Add(ctr);
            } catch (Exception) { }
        }

        public void RemoveCtrBind(int scr)
        {
            if (bindCtrs.ContainsKey(scr)) {
                bindCtrs.Remove(scr);
            }
        }

        public void RemoveCtrBind(int scr, int ctr)
        {
            if (bindCtrs.ContainsKey(scr)) {
                if (bindCtrs[scr].Contains(ctr)) {
                    bindCtrs[scr].Remove(ctr);
                    // A screen whose list becomes empty is removed.
                    if (bindCtrs[scr].Count == 0) {
                        bindCtrs.Remove(scr);
                    }
                }
            }
        }

        public int GetBindCtrCount()
        {
            int count = 0;
            foreach (var v in bindCtrs)
            {
                count += v.Value.Count;
            }

            return count;
        }

        protected void WriteFirstCtrBind(ref BinaryWriter bw)
        {
            // Takes the first screen key and its first control.
            int scr_id = bindCtrs.Keys.First();
            bw.Write((UInt16)scr_id);
            bw.Write((UInt16)bindCtrs[scr_id][0]);  // 只存首个ctrId
        }

        public int CheckAndWriteCtrBind(ref BinaryWriter bw)
        {
            int count = GetBindCtrCount();
            // Each case writes 4 bytes: -1 as an Int32 when there is no bind, screen and control
            // as two UInt16 values for exactly one, or the UInt32 bindCtrOffset set earlier by
            // WriteBinds for more.
            if (count < 1) bw.Write(-1);
            if (count == 1) {
                WriteFirstCtrBind(ref bw);
            }else if(count > 1) bw.Write(bindCtrOffset);

            return count;
        }

        /// <summary>
        /// Returns the field itself, so changes made by the caller change this object's list.
        /// </summary>
        public List<int> GetLpBinds()
        {
            return bindLps;
        }

        public void GetLpBinds(ref HashSet<int> list)
        {
            for (int i = 0; i < bindLps.Count; i++) {
                list.Add(bindLps[i]);
            }
        }

        public void AddLpBind(ref LogicProcessDataStruct lpds)
        {
            if (bindLps.Contains(lpds.ID)) return;

            bindLps.Add(lpds.ID);
        }

        public void AddLpBind(int lpId)
        {
            if (bindLps.Contains(lpId)) return;

            bindLps.Add(lpId);
        }

        public void RemoveLpBind(int lpId)
        {
            if (bindLps.Contains(lpId)) bindLps.Remove(lpId);
        }

        public int GetLpBindCount()
        {
            return bindLps.Count();
        }

        public void WriteBinds(ref BinaryWriter bw, ref uint offset, ref uint totalSize)
        {
            // Each control bind takes 4 bytes (screen and control as UInt16); offset and totalSize
            // advance by the same amount, and bindCtrOffset records where the table starts.
            if (bindCtrs.Count > 0) {
                bindCtrOffset = offset;
                foreach (var kp in bindCtrs)
                {
                    foreach (var v in kp.Value)
                    {
                        bw.Write((UInt16)kp.Key);
                        bw.Write((UInt16)v);
                        offset += 4;
                        totalSize += 4;
                    }
                }
            }

            int lpCount = bindLps.Count();
            // Each LP id gets a 4-byte zero Int32 here, and lpOffset records where this block
            // starts.
            if (lpCount > 0) {
                lpOffset = offset;
                for (int i = 0; i < lpCount; i++)
                {
                    bw.Write(0);
                    offset += 4;
                    totalSize += 4;
                }
            }
        }
    }
}
