/*
 * Turns lists of variables into address ranges, added as VarMapItem entries to the VarTypeMapItem
 * passed by ref, by grouping variables whose addresses lie close together. GetVariableContinuity
 * and its _bk and _bk2 variants each walk the list once. They close a group when the next variable
 * lies more than 4 past the tracked end, or when the group would pass a limit of 2000
 * (varTypeIndex below 2) or 125. GetVarAddrContinuity instead collects runs through
 * GetVarAddrContinuity2 and CheckVarAndSubVarContinuity into ContinuityPair ranges, cuts each
 * range to at most maxCount with TrySpiltPart, merges close neighbours with TryJoinPart2, and then
 * emits the result. UpdateVarAddrContinuity2 applies the same run, split and join steps to plain
 * integers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScriptEditor
{
    /// <summary>
    /// Every member is static and keeps no state between calls.
    /// </summary>
    public class Continuity
    {
        /// <summary>
        /// CreateVariableMapItem
        /// </summary>
        /// <param name="vtmi"></param>
        /// <param name="pre_addr"></param>
        /// <param name="cur_addr"></param>
        /// <param name="cur_addr_end"></param>
        private static void CreateVarMapItem(ref VarTypeMapItem vtmi, int pre_addr, int cur_addr, int cur_addr_end)
        {
            // The range ends at whichever of cur_addr and cur_addr_end is larger. For example,
            // pre_addr 0, cur_addr 2 and cur_addr_end 3 give length 3. A result below 1 is raised
            // to 1 by the VarMapItem constructor.
            int length = (cur_addr_end >= cur_addr ? cur_addr_end : cur_addr) - pre_addr;
            vtmi.AddItem(new VarMapItem(length, pre_addr));
        }

        /// <summary>
        /// GetVariableContinuity
        /// </summary>
        /// <param name="list"></param>
        /// <param name="vtmi"></param>
        /// <param name="varTypeIndex"></param>
        public static void GetVariableContinuity(List<VariableData> list, ref VarTypeMapItem vtmi, int varTypeIndex)
        {
            // Null or empty input adds nothing to vtmi.
            if (list == null || list.Count == 0) return;

            int count = list.Count;

            if (count == 1) {  //one
                VariableData vd = list[0];
                int startIndex = vd.GetVarEndAddr();
                // A single variable gives one range from its address to its end address. For
                // varTypeIndex below 2 with Long format and an end above 1, that end is moved 16
                // further.
                if (vd.VarTypeIndex < 2 && vd.Format == FormatType.Long &&  startIndex > 1)
                    startIndex += 16;

                CreateVarMapItem(ref vtmi, vd.VariableAddress, startIndex, startIndex);
            } else {  //more

                // Sorting builds a new list, so the caller's list keeps its order; the walk below
                // relies on ascending addresses.
                list = list.OrderBy(k => k.VariableAddress).ToList();
                // This is how far a variable's end may lie from the group start: 2000 for
                // varTypeIndex below 2, else 125.
                int maxCount = varTypeIndex < 2 ? 2000 : 125;
                // pre_varAddr is the start of the open group and cur_varAddr is the previous
                // variable's address. cur_varEndAddr is the largest end seen over the whole walk
                // and is not reset when a group closes, while cur_maxVarEndAddr is the largest end
                // inside the open group.
                int pre_varAddr = list[0].VariableAddress;
                int pre_varEndAddr = list[0].GetVarEndAddr();
                int cur_varAddr = pre_varAddr;
                int cur_varEndAddr = pre_varEndAddr;
                int cur_maxVarEndAddr = cur_varEndAddr;
                int curAddr, curEndAddr;
                int i = 1;
                while (i < count) {
                    curAddr = list[i].VariableAddress;
                    curEndAddr = list[i].GetVarEndAddr();

                    // A group closes when the next variable starts more than 4 past
                    // cur_varEndAddr, or when its end lies more than maxCount past the group
                    // start. Example with maxCount 2000: addresses 0, 2, 10 with ends 1, 3, 11. At
                    // address 10 the gap is 10 - 3 = 7, so range (start 0, length 3) is emitted
                    // and a new group starts at 10.
                    if ((curAddr - cur_varEndAddr) > 4 || (curEndAddr - pre_varAddr) > maxCount) {
                        CreateVarMapItem(ref vtmi, pre_varAddr, cur_varAddr, cur_varEndAddr);
                        pre_varAddr = curAddr;
                        cur_maxVarEndAddr = curEndAddr;
                    } else {
                        if (cur_maxVarEndAddr < curEndAddr)
                            cur_maxVarEndAddr = curEndAddr;
                    }

                    // The last variable always closes the open group itself, using the larger of
                    // the group maximum and its own end. In the example above this adds (start 10,
                    // length 1).
                    if (i < count - 1) {
                        cur_varAddr = curAddr;
                        if (cur_varEndAddr < curEndAddr)
                            cur_varEndAddr = curEndAddr;
                        i++;
                    } else {  //add last
                        CreateVarMapItem(ref vtmi, pre_varAddr, curAddr, (cur_maxVarEndAddr >= curEndAddr ? cur_maxVarEndAddr : curEndAddr));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Works on the list in the caller's order, without sorting. ppvd is the head of the open
        /// group and pvd the previous variable. firstVarEndAddr starts as the first variable's end
        /// but is set to the new head's address after each break.
        /// </summary>
        public static void GetVariableContinuity_bk2(List<VariableData> list, ref VarTypeMapItem vtmi, int varTypeIndex)
        {
            if (list == null || list.Count == 0) return;
            int startIndex;
            int count = list.Count;

            if (count == 1) {  //one
                VariableData vd = list[0];
                startIndex = vd.GetVarEndAddr();
                if (vd.VarTypeIndex < 2 && vd.Format == FormatType.Long && startIndex > 1)
                    startIndex += 16;

                vtmi.AddItem(new VarMapItem(startIndex - vd.VariableAddress, vd.VariableAddress));
            } else {  //more
                int firstVarEndAddr = 0;
                int currVarEndAddr = 0;
                int curi = 1;
                int maxCount = varTypeIndex < 2 ? 2000 : 125;
                VariableData ppvd = list[0];
                VariableData pvd = list[0];
                firstVarEndAddr = ppvd.GetVarEndAddr();
                while (curi < count) {
                    startIndex = pvd.GetVarEndAddr();
                    VariableData cvd = list[curi];
                    currVarEndAddr = cvd.GetVarEndAddr();
                    // A group closes when the current end is maxCount or more past
                    // firstVarEndAddr, or more than 4 past the previous variable's end. The
                    // emitted range runs from the head's address to the previous variable's end.
                    if (!(currVarEndAddr - firstVarEndAddr < maxCount)) {
                        vtmi.AddItem(new VarMapItem(startIndex - ppvd.VariableAddress, ppvd.VariableAddress));
                        ppvd = cvd;
                        firstVarEndAddr = ppvd.VariableAddress;
                    } else {
                        if (currVarEndAddr - startIndex > 4) {  //add
                            vtmi.AddItem(new VarMapItem(startIndex - ppvd.VariableAddress, ppvd.VariableAddress));
                            ppvd = cvd;
                            firstVarEndAddr = ppvd.VariableAddress;
                        } else {
                            // On the last variable with no break, the range is stretched to its
                            // end and the loop stops with curi still count - 1, so the check after
                            // the loop adds nothing.
                            if (curi == count - 1) {   //add
                                vtmi.AddItem(new VarMapItem(currVarEndAddr - ppvd.VariableAddress, ppvd.VariableAddress));
                                break;
                            }
                        }
                    }

                    pvd = cvd;
                    ++curi;
                }

                // curi reaches count only when the last step closed a group; the last variable
                // then forms its own range from its address to its end.
                if (curi == count) {
                    vtmi.AddItem(new VarMapItem(currVarEndAddr - ppvd.VariableAddress, ppvd.VariableAddress));
                }
            }
        }

        /// <summary>
        /// Works in the caller's order, and pvd stays the head of the open group, so each next
        /// variable is measured against the head's end rather than the previous variable's.
        /// </summary>
        public static void GetVariableContinuity_bk(List<VariableData> list, ref VarTypeMapItem vtmi, int varTypeIndex)
        {
            if (list == null || list.Count == 0) return;
            int startIndex;
            int count = list.Count;

            if (count == 1) {  //one
                VariableData vd = list[0];
                startIndex = vd.GetVarEndAddr();
                if (vd.VarTypeIndex < 2 && vd.Format == FormatType.Long && startIndex > 1)
                    startIndex += 16;

                vtmi.AddItem(new VarMapItem(startIndex - vd.VariableAddress, vd.VariableAddress));
            } else {  //more
                int currVarEndAddr = 0;
                int i = 1;
                int maxCount = varTypeIndex < 2 ? 2000 : 125;
                VariableData pvd = list[0];

                for (; i < count; i++) {
                    startIndex = pvd.GetVarEndAddr();

                    VariableData cvd = list[i];
                    currVarEndAddr = cvd.GetVarEndAddr();
                    // A break happens when the next address is more than 4 past the head's end, or
                    // when the next end plus 4 reaches maxCount counted from the head's address.
                    // The range emitted at a break covers only the head, from its address to its
                    // end, which may be moved 16 further.
                    if (cvd.VariableAddress - startIndex > 4 || (currVarEndAddr - pvd.VariableAddress + 4) >= maxCount) { //add
                        //非字(446、447、448、450-475)
                        if (pvd.VarTypeIndex < 2 && pvd.Format == FormatType.Long && startIndex > 1)
                            startIndex += 16;

                        vtmi.AddItem(new VarMapItem(startIndex - pvd.VariableAddress, pvd.VariableAddress));

                        pvd = cvd;
                    }

                    // 判断是否是最后一个, 并添加
                    if (i == count - 1) {
                        // The last variable closes the open group with a range from the current
                        // head's address to the last end; if the last step was a break, the head
                        // is that last variable.
                        vtmi.AddItem(new VarMapItem(currVarEndAddr - pvd.VariableAddress, pvd.VariableAddress));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// GetVarAddrContinuity
        /// </summary>
        /// <param name="list"></param>
        /// <param name="vtmi"></param>
        /// <param name="varTypeIndex"></param>
        public static void GetVarAddrContinuity(List<VariableData> list, ref VarTypeMapItem vtmi, int varTypeIndex)
        {
            // Null or empty input adds nothing; the sort below works on a copy.
            if (list == null || list.Count == 0) return;

            list = list.OrderBy(o => o.VariableAddress).ToList();

            // Both pieces and merged pieces are kept within maxCount: 2000 for varTypeIndex below
            // 2, else 125.
            int maxCount = varTypeIndex < 2 ? 2000 : 125;
            int maxCount2 = varTypeIndex < 2 ? 2000 : 1000;

            // In this branch, extents come from GetSubVarBitLength(false), counted one unit per
            // address, and runs are checked with byteNum 1.
            if (varTypeIndex < 2) {  //单个寄存器类型(按地址添加, 组合寄存器按位添加)
                int i = 0;
                int startAddr;
                int endAddr;
                int end, endIndex = 0;

                List<ContinuityPair> tempList = new List<ContinuityPair>();
                while (i < list.Count) {
                    startAddr = list[i].VariableAddress;

                    //bit寄存器可能subVar变量按照位地址计算(v.b.c...)
                    endAddr = list[i].GetSubVarBitLength(false);
                    // endAddr becomes the last address covered by this variable alone: a length of
                    // 3 at address 10 gives 12. A length of zero or less leaves it non-positive,
                    // which later falls back to startAddr.
                    if (endAddr > 0) endAddr += startAddr - 1;

                    int preIndex = i;
                    // Moves i past the whole run that starts at i and returns the number of links
                    // in it, so 0 means the variable stands alone.
                    end = GetVarAddrContinuity2(ref list, ref i, 1);

                    if (end > 0) {  //end != 0
                        // GetVarAddrContinuity2 always advances i by at least one, so preIndex
                        // becomes i - 1, the last variable of the run, and that variable's own
                        // extent gives the run's end.
                        preIndex = i > preIndex ? i - 1 : i;
                        endIndex = list[preIndex].GetSubVarBitLength(false);
                        endIndex = list[preIndex].VariableAddress + (endIndex > 0 ? endIndex - 1 : endIndex);
                    }

                    // singleFlag is set for runs of one or two variables (zero or one link), which
                    // keeps them out of joining. Example: addresses 10, 11 and 12, each with
                    // length 1, give 2 links and end 12 + 0 = 12, so the pair is (10, 12, false).
                    tempList.Add(new ContinuityPair(startAddr, end <= 0 ? (endAddr <= 0 ? startAddr : endAddr) : endIndex, end <= 1 ));
                }

                if (tempList.Count > 0) {  //合并
                    List<ContinuityPair> dstTempList = new List<ContinuityPair>();
                    i = 0;
                    for (; i < tempList.Count; i++) {
                        // Pieces longer than maxCount are cut first; then neighbouring pieces that
                        // are not single are merged while the merged size stays within maxCount.
                        TrySpiltPart(tempList[i], ref dstTempList, maxCount);
                    }

                    TryJoinPart2(ref dstTempList, varTypeIndex < 2, maxCount);

                    for (i = 0; i < dstTempList.Count; i++) {
                        // Pairs with a negative start or end are left out of the output.
                        if (dstTempList[i].StartAddr < 0 || dstTempList[i].EndAddr < 0) continue;

                        vtmi.AddItem(new VarMapItem(dstTempList[i].ContinuityCount, dstTempList[i].StartAddr));
                    }
                }
            } else {  //组合类型寄存器(按地址添加)
                int i = 0;
                int startAddr, endAddr, start, endIndex, dstEndIndex = 0;

                List<ContinuityPair> tempList = new List<ContinuityPair>();
                while (i < list.Count) {
                    startAddr = list[i].VariableAddress;
                    endIndex = list[i].GetSubVarBitLength(true);
                    // The length is halved and rounded up to count addresses: 5 gives 3, so a
                    // variable at 100 ends at 102.
                    endIndex = (int)(Math.Ceiling((endIndex / 2.0)));
                    if (endIndex > 0) endIndex += startAddr - 1;

                    start = i;
                    // Continuity is checked with 2 bytes per address for Short and 4 for other
                    // formats.
                    endAddr = GetVarAddrContinuity2(ref list, ref i, list[i].Format == FormatType.Short ? 2 : 4);

                    // Here endAddr holds the link count, not an address. As in the first branch,
                    // the last variable of the run gives the end address.
                    if(endAddr > 0) {  //end != 0
                        start = i > start ? i - 1 : i;
                        dstEndIndex = (int)(Math.Ceiling((list[start].GetSubVarBitLength(true) / 2.0)));
                        dstEndIndex = list[start].VariableAddress + (dstEndIndex > 0 ? dstEndIndex - 1 : dstEndIndex);
                    }

                    // As in the first branch, a run with no links and no positive extent becomes a
                    // one-address range at startAddr.
                    tempList.Add(new ContinuityPair(startAddr, endAddr <= 0 ? (endIndex <= 0 ? startAddr:endIndex) : dstEndIndex, endAddr <= 1));
                }

                if (tempList.Count > 0) {  //合并
                    List<ContinuityPair> dstTempList = new List<ContinuityPair>();
                    i = 0;
                    for (; i < tempList.Count; i++) {
                        TrySpiltPart(tempList[i], ref dstTempList, maxCount);
                    }

                    TryJoinPart2(ref dstTempList, varTypeIndex < 2, maxCount);

                    for (i = 0; i < dstTempList.Count; i++) {
                        if (dstTempList[i].StartAddr < 0 || dstTempList[i].EndAddr < 0) continue;

                        vtmi.AddItem(new VarMapItem(dstTempList[i].ContinuityCount, dstTempList[i].StartAddr));
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="list"></param>
        /// <param name="curentIndex"></param>
        /// <returns></returns>
        public static int GetVarAddrContinuity2(ref List<VariableData> list, ref int curentIndex, int byteNum)
        {
            // Each step compares the last accepted variable with the next one and stops at the
            // first failure. Example: from index 0, with 0-1 and 1-2 continuous and 2-3 not, the
            // count is 2 and curentIndex ends at 3, the first index outside the run.
            int listMax = list.Count - 1;
            if (curentIndex < listMax) {  //[curentIndex + 1, listMax]
                int count = 0;
                for (int i = curentIndex + 1; i <= listMax; i = curentIndex + 1) {
                    if (CheckVarAndSubVarContinuity(list[curentIndex], list[i], byteNum)) {
                        count++;
                        curentIndex = i;
                    } else {
                        break;
                    }
                }

                curentIndex += 1;
                return count;
            } else {
                // At the last index it returns 0 but still advances, which ends the caller's while
                // loop.
                curentIndex += 1;
                return 0;
            }
        }

        /// <summary>
        /// 判断连续(存在不是真正意义上的连续, 但为了解析协议方便还定义为连续)
        /// </summary>
        /// <param name="vd1"></param>
        /// <param name="vd2"></param>
        /// <returns></returns>
        public static bool CheckVarAndSubVarContinuity(VariableData vd1, VariableData vd2, int byteNum)
        {
            // 按byte计算
            int length = (int)vd1.GetSubVarBitLength(byteNum > 1);
            // A difference of 4 addresses or less, including zero or a negative one, counts as
            // continuous without looking at lengths.
            int length1 = (int)(vd2.VariableAddress - vd1.VariableAddress);
            if (length1 <= 4) {
                return true;
            } else {
                // Otherwise the gap is scaled by byteNum and compared with vd1's length. With
                // byteNum 2, addresses 100 and 106 and length 10, the result is 12 - 10 = 2,
                // continuous; with length 4 it is 8, not continuous.
                length1 *= byteNum;
                if (length1 - length <= 4) return true;
            }
            return false;
        }

        /// <summary>
        /// UpdateVariableMapItem
        /// </summary>
        /// <param name="list"></param>
        /// <param name="maxCount"></param>
        public static void UpdateVarAddrContinuity2(List<int> list, int maxCount)
        {
            if (list == null || list.Count == 0) return;

            // The sort works on a copy of the integers.
            list = list.OrderBy(o => o).ToList();
            List<ContinuityPair> tempList = new List<ContinuityPair>();
            int i = 0;
            int startAddr;
            while (i < list.Count) {
                startAddr = list[i];
                // Each run of consecutive integers becomes a pair from its first value to that
                // value plus the link count; for example, 3, 4, 5 gives (3, 5).
                tempList.Add(new ContinuityPair(startAddr, startAddr + GetVarAddrContinuity2(ref list, ref i), false));
            }

            List<ContinuityPair> dstTempList = new List<ContinuityPair>();
            if (tempList.Count > 0) {  //合并
                i = 0;
                for (; i < tempList.Count; i++) {
                    TrySpiltPart(tempList[i], ref dstTempList, maxCount);
                }
                // Every pair here has singleFlag false, so any close pieces may be merged.
                TryJoinPart(ref dstTempList, maxCount);
            }

            i = 0;
            for (; i < dstTempList.Count; i++) {
                if (dstTempList[i].StartAddr < 0 || dstTempList[i].EndAddr < 0) continue;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="list"></param>
        /// <param name="curentIndex"></param>
        /// <returns></returns>
        public static int GetVarAddrContinuity2(ref List<int> list, ref int curentIndex)
        {
            int listMax = list.Count - 1;
            if (curentIndex < listMax) {  //[curentIndex + 1, listMax]
                int count = 0;
                // A run grows only while each value is exactly one more than the previous one, so
                // a duplicate ends it. For 3, 4, 5, 9 from index 0 the result is 2 and curentIndex
                // ends at 3.
                for (int i = curentIndex + 1; i <= listMax && list[curentIndex] + 1 == list[i]; i = curentIndex + 1) {
                    ++count;
                    curentIndex = i;
                }

                curentIndex += 1;
                return count;
            } else {
                curentIndex += 1;
                return 0;
            }
        }

        private static void TrySpiltPart(ContinuityPair item, ref List<ContinuityPair> partList, int maxCount)
        {
            int count = item.ContinuityCount;
            // A pair of exactly maxCount is kept whole; only larger ones are cut.
            if (count > maxCount) {
                // Example: count 250 with maxCount 125 gives two full pieces and no tail; count 260
                // gives a third piece of 10.
                int tail = count % maxCount;
                int distance = maxCount - 1;
                int start = item.StartAddr;

                // Each full piece spans maxCount addresses, start to start + maxCount - 1, and
                // keeps the original singleFlag.
                for (int i = 0; i < count / maxCount; ++i) {
                    partList.Add(new ContinuityPair(start, start + distance, item.singleFlag));
                    start += maxCount;
                }

                if (tail > 0)
                    partList.Add(new ContinuityPair(start, start + tail - 1, item.singleFlag));
            } else {
                partList.Add(item);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="partList"></param>
        /// <param name="maxCount"></param>
        private static void TryJoinPart(ref List<ContinuityPair> partList, int maxCount)
        {
            // Both neighbours must have singleFlag false. The gap is the next start minus the
            // previous end, so an end of 12 and a start of 15 give 3. A gap above 5, or a combined
            // count above maxCount, leaves the pair apart.
            if (partList.Count > 1) {
                for (int i = 1; i < partList.Count; ++i) {
                    if (partList[i].singleFlag == false && partList[i - 1].singleFlag == false) {
                        int distance = partList[i].StartAddr - partList[i - 1].EndAddr;
                        if (distance > 5) continue;

                        int count = partList[i - 1].ContinuityCount + distance + partList[i].ContinuityCount;
                        if (count > maxCount) continue;

                        //合并
                        partList[i].ResetStartAddr(partList[i - 1].StartAddr);
                        // The later pair takes the earlier start and the earlier one is Reset.
                        // Because i then advances, the merged pair can in turn be joined with the
                        // one after it.
                        partList[i - 1].Reset();
                    }
                }
            }
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="partList"></param>
        /// <param name="bitVar"> bit变量</param>
        /// <param name="maxCount"></param>
        private static void TryJoinPart2(ref List<ContinuityPair> partList, bool bitVar, int maxCount)
        {
            // Applies the same merge rule as TryJoinPart, chaining merges from left to right.
            if (partList.Count > 1) {
                for (int i = 1; i < partList.Count; ++i) {
                    if (partList[i].singleFlag == false && partList[i - 1].singleFlag == false) {
                        int distance = partList[i].StartAddr - partList[i - 1].EndAddr;
                        if (distance > 5) continue;

                        int count = partList[i - 1].ContinuityCount + distance + partList[i].ContinuityCount;
                        if (count > maxCount) continue;

                        //合并
                        partList[i].ResetStartAddr(partList[i - 1].StartAddr);
                        partList[i - 1].Reset();
                    }
                }
            }
        }
    }
}
