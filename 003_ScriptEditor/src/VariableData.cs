/*
 * Holds one variable's settings (format, sign, array, scaling and addressing) together with an
 * ordered set of named sub-variables, and turns them into display text, an address range, XML and
 * binary output. Sub-variables live in two structures kept in step: subVarNames fixes their order
 * and subDatas maps each name to its data. The ordered passes (XML, locate info, positions,
 * binary) walk the list and look each name up in the dictionary. Binary output needs a set order:
 * UpdateSubVarPos records where sub-variable records start, WriteAddition writes binds and
 * out-of-line values and sets valOffset, and only then can Write emit the record that points at
 * both. GetBaseData packs the enum settings into the flag word that ends that record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ScriptEditor
{
    [Serializable]
    public class VariableData : VariableBase
    {
        /// <summary>
        /// Base Property
        /// </summary>
        public FormatType Format { get; set; } = FormatType.Short;
        public SignedType Sign { get; set; } = SignedType.Unsigned;
        public int ByteOrder { get; set; } = 0x0;
        public ShortByteOrderType ShortByteOrderType;
        /// <summary>
        /// GetNodeText prints this as a number of bits, e.g. 16 shows as "[16 bit]".
        /// </summary>
        public int ByteCount { get; set; } = 16;
        public int Length { get; set; } = 16;
        public ReadWriteType ReadWriteStyle { get; set; } = ReadWriteType.ReadWrite;
        /// <summary>
        /// Written as the initial value, cast to the chosen format; unsigned formats use its
        /// magnitude, so -3 is stored as 3.
        /// </summary>
        public double DefaultValue { get; set; } = 0;
        public int CharCount { get; set; } = 32;
        public string DefaultString { get; set; } = "";
        public CharSetType CharSet { get; set; } = CharSetType.NonUnicode;
        public BoolType FactorEnable { get; set; } = BoolType.No;
        public float Factor { get; set; } = 1.0f;
        public float Offset { get; set; } = 0;
        public DisplayFormateType TextFormat { get; set; } = DisplayFormateType.Default;
        public int DecimalDigits { get; set; } = 0;
        public int IntegerDigits { get; set; } = 0;
        public BoolType ShowInvalidZero { get; set; } = BoolType.No;
        public BoolType ArrayEnale { get; set; } = BoolType.No;
        /// <summary>
        /// Counts only when ArrayEnale is Yes; a size of 1 is written exactly like a non-array
        /// variable.
        /// </summary>
        public int ArraySize { get; set; } = 10;
        public int PortIndex { get; set; } = -1;
        public BoolType AlarmVar { get; set; } = BoolType.No;
        public ushort SlaveAddress { get; set; } = 0x1; 
        public ushort VariableAddress { get; set; } = 0x0;
        public BoolType InitSlave { get; set; } = BoolType.No;
        public ushort SlaveIndex = 0x1;
        public BoolType ReadFailureRestore { get; set; } = BoolType.No;
        public SystemVariantType SystemVariant { get; set; } = SystemVariantType.Baudrate;
        public int SampleFlag { get; set; } = 0;

        /// <summary>
        /// Output position of the first sub-variable record, set by UpdateSubVarPos and written by
        /// Write; it keeps its previous value when there are no sub-variables.
        /// </summary>
        public UInt32 childNodeOffset = 0x0U;
        /// <summary>
        /// Output position of the out-of-line value (a string buffer or an array of more than one
        /// element), set by WriteAddition and written by Write in place of an inline value.
        /// </summary>
        public UInt32 valOffset = 0x0U;

        /// <summary>
        /// The slave id makes this a holding register on that slave.
        /// </summary>
        public VariableData(string varName, UInt16 addr, UInt16 slaveId)
        {
            VariableName = varName;
            SlaveAddress = slaveId; 
            VariableAddress = addr;
            VariableType = VariableNodeType.HoldingRegister;
        }
        public VariableData(string varName, UInt16 addr)
        {
            VariableName = varName;
            VariableAddress = addr;
            VariableType = VariableNodeType.MemoryVariable;
        }
        /// <summary>
        /// Only the name is set, so VariableType keeps its default enum value.
        /// </summary>
        public VariableData()
        {
            VariableName = "Variable 0";
        }
        /// <summary>
        /// All properties come from the node through XmlToWidget, after the field initializers have
        /// set the defaults above.
        /// </summary>
        public VariableData(XmlNode root)
        {
            XmlToWidget(ref root);
        }
        #region Property
        public string VariableName
        {
            get { return mVarName; }
            set
            {
                mVarName = value;
            }
        }
        public VariableNodeType VariableType { get; set; }
        /// <summary>
        /// The numeric VariableType, compared with 2 by GetVarEndAddr and with 3 by IsLocalVar, and
        /// passed to the locate info in UpdateVarLocates.
        /// </summary>
        public int VarTypeIndex
        {
            get
            {
                return (int)VariableType;
            }
        }
        public bool IsLocalVar
        {
            get
            {
                return VarTypeIndex > 3;
            }
        }
        #endregion

        #region For SubVariable
        /// <summary>
        /// subVarName, 不当前变量名字, 需从模块匹配.
        /// </summary>
        protected List<String> subVarNames = new List<String>();
        /// <summary>
        /// name: SubVariable.Name
        /// </summary>
        protected Dictionary<string, SubVariableData> subDatas = new Dictionary<string, SubVariableData>();
        /// <summary>
        /// bind to screen control, control in screen attribute.varPos store value.
        /// </summary>
        public List<int> bindScrs_addition = new List<int>();
        /// <summary>
        /// var name from SubVariable.Name
        /// subvariable need rename in container.
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        public void Rename_subVar(String oldName, String newName)
        {
            // The list entry is renamed in place, so the order is kept. The dictionary entry moves
            // on the first pass, and later passes no longer find oldName. Nothing is renamed when
            // the list is empty, and Add throws if newName is already a key.
            for (int index = 0; index < subVarNames.Count; index++)
            {
                if (subVarNames[index] == oldName)
                {
                    subVarNames[index] = newName;
                }
                if (subDatas.ContainsKey(oldName))
                {
                    SubVariableData svd = subDatas[oldName];
                    subDatas.Remove(oldName);
                    subDatas.Add(newName, svd);
                }
            }
        }
        public bool Contais(string subVarName)
        {
            return subDatas.ContainsKey(subVarName);
        }
        /// <summary>
        /// Gives the position in subVarNames, the order used for output, or -1 with false when the
        /// name is unknown.
        /// </summary>
        public bool TryGetSubVarIndex(string subVarName, out int index)
        {
            if (subDatas.ContainsKey(subVarName))
            {
                for (int i = 0; i < subVarNames.Count; i++)
                {
                    if (subVarNames[i] == subVarName)
                    {
                        index = i;
                        return true;
                    }
                }
            }
            index = -1;
            return false;
        }

        /// <summary>
        /// add local var use.
        /// </summary>
        /// <returns></returns>
        public string GetNodeText()
        {
            // System and memory variables show only their name and width, e.g. "Speed[16 bit]".
            if (VariableType == VariableNodeType.SystemVariable || VariableType == VariableNodeType.MemoryVariable)
                return VariableName + "[" + ByteCount.ToString() + " bit]";
            // The formula appears only when scaling is enabled. A factor of 1 and an offset of 0
            // are left out, a negative factor is bracketed and a positive offset gets a plus sign:
            // factor -2 and offset 4 give "*(-2)+4", factor 0.5 and offset -3 give "*0.5-3".
            string formula = FactorEnable == BoolType.Yes ? (Factor == 1 ? "" : "*" + (Factor < 0 ? "(" + Factor.ToString() + ")" : Factor.ToString())) + (Offset == 0 ? "" : (Offset > 0 ? "+" : "") + Offset.ToString()) : "";
            return GetGlobalizeString.GetLocalizedString_propertyName("Address") + CommonFunctions.Int2Address(VariableAddress) + ", " + VariableName + formula + " [" + ByteCount.ToString() + " bit]" + (ArrayEnale == BoolType.Yes ? ", " + GetGlobalizeString.GetLocalizedString_propertyName("Array") + "[" + ArraySize.ToString() + "]" : "");
        }

        /// <summary>
        /// Checks the list but reads the dictionary, so it relies on the two staying in step; a
        /// name in the list but not in the dictionary would throw KeyNotFoundException.
        /// </summary>
        public bool ContainsSubData(string subVarName, out SubVariableData svds)
        {
            if (subVarNames.Contains(subVarName))
            {
                svds = subDatas[subVarName];
                return true;
            }
            svds = null;
            return false;
        }

        public void UpdateVarLocates(int port, int slave,int var_index, ref int offset)
        {
            // The variable's own entry passes 0 and 31 where sub-variables pass 1 and their list
            // position, so a sub-variable's locate info depends on its place in subVarNames.
            CreateVarLocateInfo(port, VarTypeIndex, slave, 0, 0, 31,var_index);
            SubVariableData svd;
            for (int i = 0; i < subVarNames.Count; i++)
            {
                if (subDatas.ContainsKey(subVarNames[i]))
                {
                    svd = subDatas[subVarNames[i]];
                    svd.CreateVarLocateInfo(port, VarTypeIndex, slave, 0, 1, i,var_index);
                }
            }
        }
        public int GetVarInfo(ref Extension.VarInfo vi, int bindCtrFlag)
        {
            // A sub-variable reference sends the flag to the named sub-variable; an unknown
            // sub-variable name returns -1.
            if (vi.IsSubVar)
            {
                if (subDatas.ContainsKey(vi.SubVarName))
                {
                    var svd = subDatas[vi.SubVarName];
                    return svd.SetVarLocateTriggerFlag(bindCtrFlag);
                }
            }
            else
                return SetVarLocateTriggerFlag(bindCtrFlag);
            return -1;
        }

        /// <summary>
        /// Returns null, not an empty list, when there are no sub-variables. Each map is named
        /// "parent/sub", and str_offset passes from one constructor to the next in list order.
        /// </summary>
        public List<VarLocateMaps> GetSubMaps(ref int str_offset)
        {
            if (subDatas.Count > 0)
            {
                List<VarLocateMaps> l = new List<VarLocateMaps>();
                SubVariableData svd;
                for (int i = 0; i < subVarNames.Count; i++)
                {
                    if (subDatas.ContainsKey(subVarNames[i]))
                    {
                        svd = subDatas[subVarNames[i]];
                        VarLocateMaps vlm = new VarLocateMaps(VariableName + "/" + svd.VariableName, VariableAddress, svd.var_loc_info, ref str_offset);
                        l.Add(vlm);
                    }
                }
                return l;
            }
            return null;
        }

        public bool GetVarAndSubVarLpBinds(out HashSet<int> list)
        {
            list = new HashSet<int>();
            GetLpBinds(ref list);
            // Sub-variable binds go into the same set, so an id bound to both the variable and a
            // sub-variable counts once.
            foreach (var item in subDatas)
                item.Value.GetLpBinds(ref list);
            return list.Count > 0;
        }

        public void TryAddBind(int scr)
        {
            // A screen already in bindCtrs is not recorded again. Repeats within bindScrs_addition
            // are not checked here; RelatedToScreen skips them.
            if (bindCtrs.ContainsKey(scr)) return;
            bindScrs_addition.Add(scr);
        }

        public bool RelatedToScreen(out List<int> screens)
        {
            screens = new List<int>();
            // Screens are gathered from control binds first, then extra screen binds not already
            // listed, then whatever each sub-variable's CheckRelated adds.
            if (bindCtrs.Count > 0)
                screens.AddRange(bindCtrs.Keys.ToList());
            if (bindScrs_addition.Count > 0)
            {
                foreach(int s in bindScrs_addition)
                {
                    if (!screens.Contains(s))
                        screens.Add(s);
                }
            }
            foreach (var item in subDatas)
                item.Value.CheckRelated(ref screens);

            return screens.Count > 0;
        }
        public int GetSubItemCount()
        {
            return subDatas.Count;
        }
        /// <summary>
        /// Returns the live list, so a caller that changes it reorders or alters the sub-variables
        /// without updating subDatas.
        /// </summary>
        public List<String> GetSubVarNames()
        {
            return subVarNames;
        }
        public bool ContainsSubVar(string subVarName)
        {
            return subVarNames.Contains(subVarName);
        }

        /// <summary>
        /// refer report_data widget.
        /// </summary>
        /// <returns></returns>
        public int GetVarEndAddr()
        {
            int offset = 0;
            int subVarLength=0;
            // For VarTypeIndex below 2, every non-string format takes one address and the
            // sub-variable length stays in bits, one address per bit.
            if (VarTypeIndex < 2)
            {
                subVarLength = GetSubVarBitLength(false);
                switch (Format)
                {
                    case FormatType.Short:
                        offset++;
                        break;
                    case FormatType.Long:
                    case FormatType.Float:
                        offset++;
                        break;
                    case FormatType.String:
                        if (CharCount != 0)
                            offset += (CharSet == CharSetType.Unicode ? CharCount * 2 - 1 : CharCount);
                        break;
                }
            }
            else
            {
                // Other types measure sub-variables in whole bytes, rounded up.
                subVarLength = GetSubVarBitLength(true);
                switch (Format)
                {
                    case FormatType.Short:
                        offset++;
                        // Short takes one address, and the sub-variable bytes become 2-byte units
                        // rounded up: 5 bytes give 3.
                        if (subVarLength > 0)
                        {
                            if (0 < (subVarLength % 2))
                                subVarLength = 1 + (subVarLength >> 1);
                            else
                                subVarLength >>= 1;
                        }
                        break;
                    case FormatType.Long:
                    case FormatType.Float:
                        // Long and Float take two addresses, and the bytes become 4-byte units
                        // rounded up: 5 bytes give 2.
                        offset += 2;
                        if (subVarLength > 0)
                        {
                            if (0 < (subVarLength % 4))
                                subVarLength = 1 + (subVarLength >> 2);
                            else
                                subVarLength >>= 2;
                        }
                        break;
                    case FormatType.String:
                        if (CharCount != 0)
                            offset += CharSet == CharSetType.Unicode ? CharCount : ((CharCount + 1) >> 1);
                        break;
                }
            }
            // The width is repeated for each array element before the base address is added.
            if (ArrayEnale == BoolType.Yes) offset = VariableAddress + (offset * ArraySize);
            else offset = VariableAddress + offset;
            // Sub-variables extend the end only when they span more than one unit and the format
            // is not String. For a Short at address 100 with 5 bytes of sub-variables, the own end
            // is 101, the sub-variable end is 3 + 101 - 1 = 103, and 103 is returned.
            if (1 < subVarLength && !(Format == FormatType.String))
            {
                subVarLength += offset - 1;
                if (offset < subVarLength)
                    offset = subVarLength;
            }
            return offset;
        }
        
        /// <summary>
        /// Sums each sub-variable's ByteCount, the width GetNodeText prints in bits. With byteFLag
        /// the total is rounded up to bytes, so 20 gives 3; no sub-variables give 0.
        /// </summary>
        public int GetSubVarBitLength(bool byteFLag)
        {
            if (subDatas.Count == 0) return 0;
            int dataSize = 0;
            foreach (var item in subDatas)
            {
                dataSize += item.Value.ByteCount;
            }
            if (byteFLag)
            {
                if (0 < (dataSize % 8))
                    return 1 + (dataSize >> 3);
                else
                    return (dataSize >> 3);
            }
            return dataSize;
        }

        /// <summary>
        /// Moves the source entry next to the target, as the tree moves its node: after the target
        /// when the source was earlier, before it when the source was later.
        /// </summary>
        public void SwitchSubVarPos(string sourceSubVarName, string targetSubVarName)
        {
            int sourceIndex = -1, targetIndex = -1;
            for(int i = 0; i < subVarNames.Count; i++)
            {
                if (sourceIndex < 0 && subVarNames[i] == sourceSubVarName)
                {
                    sourceIndex = i;
                    if (0 <= targetIndex)
                        break;
                    continue;
                }
                if(targetIndex<0 && subVarNames[i] == targetSubVarName)
                {
                    targetIndex = i;
                    if (0 <= sourceIndex)
                        break;
                    continue;
                }
            }
            // A missing name leaves the list as it is. So does a source equal to the target,
            // because once the first match sets sourceIndex, the same name is never taken as the
            // target.
            if (0 <= sourceIndex && 0 <= targetIndex)
            {
                // Inserting before removing keeps sourceIndex valid: moving A onto C in [A,B,C,D]
                // gives [A,B,C,A,D], then [B,C,A,D]. Only the order changes; subDatas is
                // untouched.
                if (sourceIndex < targetIndex)
                {
                    subVarNames.Insert(targetIndex + 1, sourceSubVarName);
                    subVarNames.RemoveAt(sourceIndex);
                }
                else
                {
                    // Removing first leaves targetIndex unchanged, since the source lies after it.
                    subVarNames.RemoveAt(sourceIndex);
                    subVarNames.Insert(targetIndex, sourceSubVarName);
                }
            }
        }


        public void AddSubData(ref SubVariableData svds)
        {
            // A name already in the list is ignored, so the first sub-variable added under a name
            // keeps it, and list order is the order of adding.
            if (subVarNames.Contains(svds.VariableName)) return;
            subVarNames.Add(svds.VariableName);
            subDatas.Add(svds.VariableName, svds);
        }
        public void RemoveSubData(string subVarName)
        {
            if (subVarNames.Contains(subVarName))
            {
                subVarNames.Remove(subVarName);
                subDatas.Remove(subVarName);
            }
        }

        public void SaveAsXmlNode(ref XmlNode parentNode, ref XmlDocument xd)
        {
            XmlNode varNode = ToXmlNode("VariableWidget", ref xd);
            // Sub-variable nodes become children of the variable's own node in list order, so the
            // saved order is the output order.
            foreach (string vn in subVarNames)
            {
                varNode.AppendChild(subDatas[vn].ToXmlNode("SubVariableWidget", ref xd));
            }
            parentNode.AppendChild(varNode);
        }

        public void TryAddSubVarBind(string subVarName, int scr, int ctr)
        {
            if (subDatas.ContainsKey(subVarName))
            {
                subDatas[subVarName].AddCtrBind(scr, ctr);
            }
        }
        public void TryRemoveSubVarCtrBind(string subVarName, int scr, int ctr)
        {
            if (subDatas.ContainsKey(subVarName))
            {
                subDatas[subVarName].RemoveCtrBind(scr, ctr);
            }
        }

        public void TryAddLpVarBind(string subVarName, int id)
        {
            if (subDatas.ContainsKey(subVarName))
                subDatas[subVarName].AddLpBind(id);
        }
        public void TryRemoveLpVarBind(string subVarName, int id)
        {
            if (subDatas.ContainsKey(subVarName))
                subDatas[subVarName].RemoveLpBind(id);
        }

        public void UpdateSubVarPos(ref UInt32 pos, ref UInt32 totalSize, int varType)
        {
            int cnt = subVarNames.Count;
            if (cnt > 0)
            {
                // Records where the first sub-variable record will sit; with no sub-variables
                // childNodeOffset is left as it was.
                childNodeOffset = pos;
                // Sub-variables of types below 2 start at the variable's own address, others at 0.
                // Each next one starts after the previous one's ByteCount, so counts 1, 3, 4 from
                // address 100 give 100, 101, 104.
                UInt16 offset = varType < 2 ? VariableAddress : (UInt16)0;
                SubVariableData svd;
                for (int i = 0; i < cnt; i++)
                {
                    if (i > 0)
                        offset += subDatas[subVarNames[i - 1]].ByteCount;
                    svd = subDatas[subVarNames[i]];
                    svd.SetPositionDeviceInfo(pos, offset);
                    // pos and totalSize grow by each sub-variable's DataSize in list order, the
                    // same order WriteSubVar writes them in.
                    totalSize += svd.DataSize;
                    pos += svd.DataSize;
                }
            }
        }

        public void WriteSubVarAddition(BinaryWriter bw, ref UInt32 pos, ref UInt32 totalSize)
        {
            for (int i = 0; i < subVarNames.Count; i++)
                subDatas[subVarNames[i]].WriteBinds(ref bw, ref pos, ref totalSize);
        }

        public void WriteSubVar(BinaryWriter bw)
        {
            for (int i = 0; i < subVarNames.Count; i++)
                subDatas[subVarNames[i]].Write(ref bw, Format == FormatType.Float);
        }
        #endregion
        /// <summary>
        /// Static, so every instance reports 44 whatever its format, array or sub-variable
        /// settings.
        /// </summary>
        public static UInt32 GetSize()
        {
            return 44;
        }

        public void WriteAddition(BinaryWriter bw,ref UInt32 offset,ref UInt32 size)
        {
            // Must run before Write: it writes the binds and, for strings and arrays of more than
            // one element, the value data, and sets valOffset, which Write then emits.
            BindSort();
            WriteBinds(ref bw, ref offset, ref size);
            if (Format == FormatType.String)
            {
                valOffset = offset;
                // The string buffer holds one byte per char, two for Unicode, padded to a 4-byte
                // multiple, e.g. 10 chars give 12 bytes; longer defaults are cut to that length.
                int n = CharSet == CharSetType.Unicode ? CharCount * 2 : CharCount;
                int l = n + (n % 4 != 0 ? 4 - (n % 4) : 0);
                byte[] b = new byte[l];
                if (!string.IsNullOrEmpty(DefaultString))
                {
                    var dv = (CharSet == CharSetType.Unicode ? System.Text.Encoding.Unicode : System.Text.Encoding.Default).GetBytes(DefaultString);
                    Array.Copy(dv, b, dv.Length < l ? dv.Length : l);
                }
                // A non-array or single-element array writes one buffer and a larger array one
                // copy per element; an array flagged Yes with ArraySize below 1 writes none.
                if (ArrayEnale == BoolType.No || ArrayEnale == BoolType.Yes && ArraySize == 1)
                {
                    bw.Write(b);
                    offset += (uint)l;
                    size += (uint)l;
                }
                else if (ArrayEnale == BoolType.Yes && ArraySize > 1)
                {
                    for (int i = 0; i < ArraySize; i++)
                    {
                        bw.Write(b);
                        offset += (uint)l;
                        size += (uint)l;
                    }
                }
            }
            else
            {
                // Numeric values are written here only for arrays of more than one element;
                // scalars go inline in Write, and valOffset is not set.
                if (ArrayEnale == BoolType.Yes && ArraySize > 1)
                {
                    valOffset = offset;
                    int arrCnt = ArraySize;
                    if (Format == FormatType.Short)
                    {
                        // Short elements take two bytes, and odd sizes get one extra element so
                        // the block stays a 4-byte multiple: 5 elements become 6, which is 12
                        // bytes.
                        arrCnt += ArraySize % 2 == 0 ? 0 : 1;
                        offset += (uint)((arrCnt >> 1) << 2);
                        size += (uint)((arrCnt >> 1) << 2);
                    }
                    else
                    {
                        // Long and Float elements take four bytes each. offset and size advance
                        // before the bytes go out, by the same amount the loop writes.
                        offset += (uint)((arrCnt) << 2);
                        size += (uint)((arrCnt) << 2);
                    }
                    // Every element holds DefaultValue; unsigned formats write its magnitude.
                    for (int i = 0; i < arrCnt; ++i)
                    {
                        switch (Format)
                        {
                            case FormatType.Short:
                                if (Sign == SignedType.Unsigned)
                                {
                                    bw.Write((UInt16)Math.Abs(DefaultValue));
                                }
                                else
                                {
                                    bw.Write((short)DefaultValue);
                                }
                                break;
                            case FormatType.Long:
                                if (Sign == SignedType.Unsigned)
                                    bw.Write((UInt32)Math.Abs(DefaultValue));
                                else
                                    bw.Write((Int32)DefaultValue);
                                break;
                            case FormatType.Float:
                                bw.Write((float)DefaultValue);
                                break;
                        }
                    }
                }
            }
        }
        public void Write(BinaryWriter bw)
        {
            int subCnt = subDatas.Count;
            UInt16 bindCtrCnt = (UInt16)GetBindCtrCount();
            UInt16 lpCnt = (UInt16)GetLpBindCount();

            /// write bind.
            bw.Write(bindCtrCnt);
            bw.Write(lpCnt);
            // One control bind is written inline, several are reached through bindCtrOffset, and
            // none leaves an Int32 zero.
            if (bindCtrCnt == 1)
                WriteFirstCtrBind(ref bw);
            else if (bindCtrCnt > 1)
                bw.Write(bindCtrOffset);
            else
                bw.Write((Int32)0);
            bw.Write(lpOffset);
            /// end bind

            if (ArrayEnale == BoolType.No || (ArrayEnale == BoolType.Yes && ArraySize == 1))
            {
                // Scalar values sit inline in four bytes: a Short as its value plus a zero UInt16,
                // Long and Float as themselves, and a String as valOffset, which points at its
                // buffer.
                switch (Format)
                {
                    case FormatType.Short:
                        if (Sign == SignedType.Unsigned)
                        {
                            bw.Write((UInt16)Math.Abs(DefaultValue));
                            bw.Write((UInt16)0);
                        }
                        else
                        {
                            bw.Write((short)DefaultValue);
                            bw.Write((Int16)0);
                        }
                        break;
                    case FormatType.Long:
                        if (Sign == SignedType.Unsigned)
                            bw.Write((UInt32)Math.Abs(DefaultValue));
                        else
                            bw.Write((Int32)DefaultValue);
                        break;
                    case FormatType.Float:
                        bw.Write((float)DefaultValue);
                        break;
                    case FormatType.String:
                        bw.Write(valOffset);
                        break;
                }
            }
            else if (ArrayEnale == BoolType.Yes && ArraySize > 1)
            {
                // Arrays of more than one element store valOffset, set by WriteAddition.
                bw.Write(valOffset);
            }
            // Factor and offset go out as floats when the format is Float or either has a
            // fractional part; otherwise they are written as integers. The choice is recorded in
            // bit 11 by GetBaseData.
            bool isFloat = (Format == FormatType.Float) || (Factor != Math.Truncate(Factor) || Offset != Math.Truncate(Offset)) ? true : false;
            if (isFloat)
            {
                bw.Write(Factor);
                bw.Write(Offset);
            }
            else
            {
                bw.Write((Int32)Factor);
                bw.Write((Int32)Offset);
            }
            // childNodeOffset comes from UpdateSubVarPos, which therefore has to run before this.
            bw.Write(childNodeOffset);
            bw.Write(subCnt);
            // System variables store their SystemVariant code in the address slot.
            bw.Write(VariableType == VariableNodeType.SystemVariable ? (UInt16)SystemVariant : VariableAddress);
            bw.Write((UInt16)(ArraySize));
            bw.Write((Byte)(IntegerDigits));
            bw.Write((Byte)(DecimalDigits));
            // SlaveAddress and CharCount are narrowed to one byte here.
            bw.Write((Byte)SlaveAddress);
            bw.Write((Byte)(CharCount));
            bw.Write(GetBaseData(ref isFloat));
        }

        /// <summary>
        /// Bit layout: Format at 0, Sign 2, ByteOrder 3, ReadWriteStyle 5, CharSet 7, TextFormat 8,
        /// multi-element array 9, FactorEnable 10, float scaling 11, InitSlave 12,
        /// ReadFailureRestore 13. Fields are added, not OR-ed, so a value wider than the gap to the
        /// next shift runs into the next field. E.g. Format 1, ByteOrder 2 and float scaling give 1
        /// + 16 + 2048 = 2065.
        /// </summary>
        public UInt32 GetBaseData(ref bool isFloat)
        {
            int l = 0;
            l += (UInt16)Format;
            l += (int)Sign << 2;
            l += (int)ByteOrder << 3;
            l += (int)ReadWriteStyle << 5;
            l += (int)CharSet << 7;
            l += (int)TextFormat << 8;
            // Set only for more than one element, matching Write, which treats ArraySize 1 as a
            // scalar.
            l += (ArrayEnale == BoolType.Yes && ArraySize > 1) ? 1 << 9 : 0;
            l += (int)FactorEnable << 10;
            l += (isFloat ? 1 : 0) << 11;
            l += (int)InitSlave << 12;
            l += ((int)ReadFailureRestore) << 13;
            return (UInt32)l;
        }

    }
}
