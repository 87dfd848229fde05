/*
 * Hands out unique 16-bit IDs and tracks which ones are in use. IDs below 128 are flags in a fixed
 * array, with 1 meaning taken, and IDs from 128 up are kept in a list. Callers reserve the lowest
 * free ID, a given ID or a batch, and release IDs back. TryGetNewId also returns 0 when nothing is
 * free, and its search stops before 65535.
 */
using System;
using System.Collections.Generic;

namespace Extension
{
    public class IDService : IDisposable
    {
        // Variable
        // 查找表首个ID
        protected UInt16 min_id = 0;
        // 查找表长度
        const int id_lib_num = 128;
        // ID最大值,65536要做系统保留值
        const int limit_id_num = 65535;
        // ID查找表
        protected UInt16[] id_lib = new UInt16[id_lib_num];
        // ID额外查找表
        protected List<UInt16> id_lib_ex = new List<UInt16>();

        /// <summary>
        /// min_id only sets where GetNewID and GetNewTempID start searching; PopGivenID,
        /// ReAllocateByIdCount and GetNewIDArray do not check it.
        /// </summary>
        public IDService(UInt16 limit_min_id = 0)
        {
            this.min_id = limit_min_id;
            this.Reset();
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            Array.Clear(this.id_lib, 0, id_lib_num);
            this.id_lib_ex.Clear();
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
        /// 获得已经分配的ID列表
        /// </summary>
        /// <returns></returns>
        public List<UInt16> GetExistIds()
        {
            // Sorted list of every taken ID from both the array and the list.
            List<UInt16> getList = new List<ushort>();
            for (UInt16 id = 0; id < id_lib_num; ++id)
            {
                if (this.id_lib[id] == 1) getList.Add(id);
            }
            foreach (UInt16 id in this.id_lib_ex)
            {
                getList.Add(id);
            }
            getList.Sort();
            return getList;
        }

        // 获得指定ID
        protected UInt16 TryGetNewId(bool save_flag)
        {
            // Finds the lowest free ID at or above min_id; with save_flag false it only reports
            // the ID, which lets GetNewTempID look without reserving. With min_id 1 and IDs 1 to 3
            // taken, the result is 4.
            UInt16 id = this.min_id;
            for (; id < id_lib_num; ++id)
            {
                if (0 == this.id_lib[id])
                {
                    if (save_flag) this.id_lib[id] = 1;
                    return id;
                }
            }
            // From here on IDs come from the list range starting at 128, or at min_id when that
            // is higher. The loop stops before 65535, so that value is never handed out.
            this.id_lib_ex.Sort();
            id = Math.Max(this.min_id, (UInt16)id_lib_num);
            for (; id < limit_id_num; ++id)
            {
                if (false == this.id_lib_ex.Contains(id))
                {
                    if (save_flag) this.id_lib_ex.Add(id);
                    return id;
                }
            }
            return 0;
        }
        // 临时获得一个可用的ID
        public ushort GetNewTempID()
        {
            return this.TryGetNewId(false);
        }
        // 获得一个可用的ID
        public UInt16 GetNewID()
        {
            return this.TryGetNewId(true);
        }
        // 获得指定的ID
        public bool PopGivenID(UInt16 id)
        {
            // Reserves exactly id; returns false if it is already taken.
            if (id < id_lib_num)
            {
                if (0 == this.id_lib[id])
                {
                    this.id_lib[id] = 1;
                    return true;
                }
            }
            else
            {
                if (false == this.id_lib_ex.Contains(id))
                {
                    this.id_lib_ex.Add(id);
                    this.id_lib_ex.Sort();
                    return true;
                }
            }
            return false;
        }
        // 废弃指定的ID
        public bool PushID(UInt16 id)
        {
            // Releases id; returns false if it was not taken, so a second release changes nothing.
            if (id < id_lib_num)
            {
                if (1 == this.id_lib[id])
                {
                    this.id_lib[id] = 0;
                    return true;
                }
            }
            else
            {
                if (this.id_lib_ex.Contains(id))
                {
                    this.id_lib_ex.Remove(id);
                    return true;
                }
            }
            return false;
        }
        // 检测是否可用
        public bool ValidID(UInt16 id)
        {
            if (id < id_lib_num)
            {
                return 0 == this.id_lib[id];
            }
            else
            {
                return false == this.id_lib_ex.Contains(id);
            }
        }
        // 使用列表重置ID查找结构
        public void ResetIDArrayByList(ref List<int> list)
        {
            foreach (int id in list)
            {
                this.PushID((ushort)id);
            }
        }
        //  指定数量重分配ID查找结构
        public void ReAllocateByIdCount(int count)
        {
            // Marks the first count IDs from 0 as taken. Above 128 it continues into the list and
            // skips list IDs already taken, so count 130 takes 0 to 127 plus the next two free IDs
            // from 128 up.
            int n = 0;
            for (; n < Math.Min(count, id_lib_num); ++n)
            {
                this.id_lib[n] = 1;
            }
            if (count > id_lib_num)
            {
                n = count - id_lib_num;
                ushort id = id_lib_num;
                while (n > 0)
                {
                    if (this.PopGivenID(id)) --n;
                    ++id;
                }
            }
        }
        //批量更新ID分配,输入获得的新ID个数及需要push的ID列表
        public List<int> PushAndPopIDs(int idCount, List<int> pushId, int startId = 1)
        {
            // Releases pushId in reverse order, skipping negatives, then reserves idCount IDs by
            // scanning up from startId. With startId 1, idCount 2 and ID 2 taken, the result is
            // [1, 3]; IDs released in the first step can be handed straight back.
            int i = pushId.Count;
            ushort startOffsetId = (UInt16)startId;
            List<int> result = new List<int>();
            while (--i >= 0)
            {
                if (pushId[i] >= 0)
                {
                    this.PushID((UInt16)pushId[i]);
                }
            }
            i = 0;
            while (i < idCount)
            {
                if (this.PopGivenID(startOffsetId))
                {
                    result.Add(startOffsetId);
                    ++i;
                }
                else ++startOffsetId;
            }
            return result;
        }
        protected void FixId(ref int target_id)
        {
            // Clamps into 0..65534, so -5 becomes 0 and 70000 becomes 65534.
            if (target_id < 0)
            {
                target_id = 0;
            }
            else if (limit_id_num <= target_id)
            {
                target_id = limit_id_num - 1;
            }
        }
        public void SetControlID(ref int target_id, int new_id)
        {
            // Moves target_id to new_id. An unchanged ID is only re-reserved. Otherwise the old ID
            // is released if it is not negative and new_id is reserved, or the lowest free ID is
            // taken when new_id is in use; because the old ID is released first, it can come back
            // as that fallback.
            FixId(ref new_id);
            if (target_id == new_id)
            {
                PopGivenID((UInt16)new_id);
            }
            else
            {
                if (0 <= target_id)
                {
                    PushID((UInt16)target_id);
                }
                if (PopGivenID((UInt16)new_id) == false)
                {
                    new_id = GetNewID();
                }
            }
            target_id = new_id;
        }

        /// <summary>
        /// 指定个数获取新ID列表
        /// </summary>
        /// <param name="count">数量</param>
        /// <returns></returns>
        public UInt16[] GetNewIDArray(int count)
        {
            // Fills rs with count IDs: first the free IDs among 0..min(count,128)-1, where each
            // taken one adds to needMore, then needMore free IDs from 128 up. With count 3 and ID
            // 1 taken, the result is [0, 2, 128] when 128 is free.
            UInt16 id = 0, arrayId = 0;
            int needMore = (count > id_lib_num) ? (count - id_lib_num) : 0;
            UInt16[] rs = new UInt16[count];
            for (; id < Math.Min(count, id_lib_num); ++id)
            {
                if (0 == this.id_lib[id])
                {
                    this.id_lib[id] = 1;
                    rs[arrayId++] = id;
                }
                else ++needMore;
            }
            this.id_lib_ex.Sort();
            while (needMore > 0)
            {
                id = id_lib_num;
                for (; id < limit_id_num && needMore > 0; ++id)
                {
                    if (false == this.id_lib_ex.Contains(id))
                    {
                        this.id_lib_ex.Add(id);
                        rs[arrayId++] = id;
                        --needMore;
                    }
                }
            }
            return rs;
        }
    }
}
