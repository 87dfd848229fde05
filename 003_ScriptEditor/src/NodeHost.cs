/*
 * Keeps the script editor's data model and writes the binary files built from it. The model holds
 * local variables, variables grouped by port and slave, protocol settings per port, and logic
 * processes. Instance dictionaries are the editable store; the add, rename, move and bind methods
 * change them and keep the links between variables, screen controls and logic processes in step.
 * VarDicSort must run before Export. It rebuilds the static category arrays and the two index maps
 * from the dictionaries, and Export then writes mb.bin, the four logic-process files, svm.bin and
 * lvm.bin from those structures. The category arrays are static and shared by every instance, so
 * the static lookups always answer from the most recent VarDicSort, whichever instance ran it.
 */
namespace ScriptEditor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// The static fields below belong to the class, not to one instance. A VarDicSort or Reset on
    /// any NodeHost changes what every other instance and every static lookup sees.
    /// </summary>
    [Serializable]
    public class NodeHost
    {
        /// <summary>
        /// Static list that Reset clears. Because it is shared, constructing a new NodeHost also
        /// empties it for all existing instances.
        /// </summary>
        public static List<LogicProcess_SetColor> lp_setColors = new List<LogicProcess_SetColor>();
        /// <summary>
        /// Two lists filled by VarDicSort: slot 0 holds memory variables and slot 1 every other
        /// local variable type. Both slots stay null until VarDicSort has run once. ExportVarFile,
        /// UpdateVarInfos and the static lookups index them directly, so they throw before then.
        /// </summary>
        protected static List<VariableData>[] localVarCats = new List<VariableData>[2];
        /// <summary>
        /// Port id to slave id to four variable lists, indexed by VarTypeIndex 0–3. Built by
        /// VarDicSort from visible ports only, with each list sorted by VariableAddress. The port
        /// and slave keys are enumerated in ascending order.
        /// </summary>
        protected static Dictionary<ushort, Dictionary<ushort, List<VariableData>[]>> portSlaveVarCats = new Dictionary<ushort, Dictionary<ushort, List<VariableData>[]>>();
        /// <summary>
        /// Four logic-process lists rebuilt by VarDicSort: 0 press button, 1 release button, 2
        /// every other usage, 3 data record or bind curve. Slot i is written to lpFileNames[i] by
        /// Export. Its position within a list is the index that GetBindLogicProceesInfo_button
        /// returns.
        /// </summary>
        protected static List<LogicProcessDataStruct>[] lp_cats = new List<LogicProcessDataStruct>[4];
        /// <summary>
        /// Local variables keyed by name. Throughout the class, port id 0 refers to this group
        /// rather than to var_data_dic.
        /// </summary>
        public Dictionary<string, VariableData> local_data_dic = new Dictionary<string, VariableData>();
        /// <summary>
        /// Editable store of port variables: port id to slave id to variable name to data. Every
        /// bind, rename and move method looks variables up through this chain. Most of them
        /// silently ignore a missing level.
        /// </summary>
        public Dictionary<ushort, Dictionary<ushort, Dictionary<string, VariableData>>> var_data_dic = new Dictionary<ushort, Dictionary<ushort, Dictionary<string, VariableData>>>();
        /// <summary>
        /// Logic processes keyed by ID. VarDicSort splits them into lp_cats, and the rename and
        /// bind methods look them up here by the ids stored on variables.
        /// </summary>
        public Dictionary<int, LogicProcessDataStruct> lp_data_dic = new Dictionary<int, LogicProcessDataStruct>();
        /// <summary>
        /// Protocol settings per port. Its ScreenOptimize flag decides which section of svm.bin a
        /// port goes into. It also supplies the protocolWidget XML element for each port.
        /// </summary>
        public Dictionary<ushort, ProtocolDataStruct> port_data_dic = new Dictionary<ushort, ProtocolDataStruct>();
        /// <summary>
        /// Ascending ids of visible ports, rebuilt by VarDicSort. It sets the port order in mb.bin
        /// and the keys of both index maps.
        /// </summary>
        protected List<ushort> portList = new List<ushort>();
        /// <summary>
        /// For each visible port, its slave ids in ascending order. Rebuilt together with portList
        /// and indexed with the same port ids.
        /// </summary>
        protected Dictionary<ushort, List<ushort>> portSlaveList = new Dictionary<ushort, List<ushort>>();
        /// <summary>
        /// Port to screen layer to slave to four type slots. It holds only the variables whose
        /// RelatedToScreen reports layers. Slots with no variables stay null, and
        /// ExportVarIndexFile_scr skips those slots.
        /// </summary>
        public Dictionary<ushort, Dictionary<int, Dictionary<ushort, List<VariableData>[]>>> var_map_dict_port_scr = new Dictionary<ushort, Dictionary<int, Dictionary<ushort, List<VariableData>[]>>>();
        /// <summary>
        /// Port to slave to four type slots covering every variable of a visible port,
        /// screen-related or not. It has the same port keys as var_map_dict_port_scr because
        /// VarDicSort adds both together.
        /// </summary>
        private Dictionary<ushort, Dictionary<ushort, List<VariableData>[]>> var_map_dict_port = new Dictionary<ushort, Dictionary<ushort, List<VariableData>[]>>();
        /// <summary>
        /// File names appended to the export directory in lp_cats order. Each already starts with a
        /// backslash, so the directory path must not end with one.
        /// </summary>
        private readonly string[] lpFileNames = new string[] { "\\plp.bin", "\\rlp.bin", "\\clp.bin", "\\glp.bin" };

        /// <summary>
        /// The field initialisers have just created empty instance dictionaries. Reset therefore
        /// only matters here for the static lp_setColors it also clears.
        /// </summary>
        public NodeHost()
        {
            Reset();
        }

        /// <summary>
        /// Empties the instance dictionaries and the static lp_setColors. portList, portSlaveList,
        /// the category arrays and the index maps are left as they were, so they describe the old
        /// data until the next VarDicSort.
        /// </summary>
        public void Reset()
        {
            local_data_dic.Clear();
            var_data_dic.Clear();
            port_data_dic.Clear();
            lp_data_dic.Clear();
            lp_setColors.Clear();
        }

        /// <summary>
        /// Runs the exports in a fixed order: mb.bin, the four logic-process files, svm.bin, then
        /// lvm.bin. Each step either rewrites its file from the VarDicSort structures or deletes
        /// the stale copy when it has nothing to write. The first failure returns false with
        /// error_message set, and files already written by earlier steps stay on disk.
        /// </summary>
        public bool Export(ref string directoryPath, ref string error_message)
        {
            // When this condition holds, any earlier mb.bin is removed so a stale file is not left
            // beside the new ones.
            if (localVarCats.Length == 0 || portSlaveVarCats.Count == 0)
            {
                CommonFunctions.CheckAndDeleteFile(directoryPath + "\\mb.bin");
            }
            else if (!ExportVarFile(directoryPath + "\\mb.bin", ref error_message)) return false;

            // lp_cats[i] pairs with lpFileNames[i], so list 0 (press button) goes to the first
            // name, list 3 to the last, and so on. A null or empty list deletes its file.
            for (int i = 0; i < lpFileNames.Length; i++)
            {
                if (lp_cats[i] == null || lp_cats[i].Count == 0)
                {
                    CommonFunctions.CheckAndDeleteFile(directoryPath + lpFileNames[i]);
                }
                else if (!WriteLogicProcessCollection(directoryPath + lpFileNames[i], ref lp_cats[i], ref error_message)) return false;
            }

            // svm.bin is written only when at least one visible port got a screen-map entry during
            // VarDicSort. ExportVarIndexFile may still delete it if neither section produces
            // bytes.
            if (var_map_dict_port_scr.Count == 0) CommonFunctions.CheckAndDeleteFile(directoryPath + "\\svm.bin");
            else if (!ExportVarIndexFile(directoryPath + "\\svm.bin", ref error_message)) return false;

            // lvm.bin follows the same condition as mb.bin, so the two files are written or
            // removed together.
            if (localVarCats.Length == 0 || portSlaveVarCats.Count == 0)
            {
                CommonFunctions.CheckAndDeleteFile(directoryPath + "\\lvm.bin");
            }
            else if (!ExportVarMapFile(directoryPath + "\\lvm.bin", ref error_message)) return false;

            return true;
        }

        /// <summary>
        /// Builds mb.bin in memory so the CRC can cover every byte. Layout: an 8-byte tag, the
        /// block count, a table of int block sizes, the local block if present, the port blocks in
        /// portList order, and finally CRC16 as an int. Example: two ports plus locals give count 3
        /// and sizes [localSize, port1Size, port2Size]. Any exception, including one from reading
        /// null category slots, is reported through error_message.
        /// </summary>
        public bool ExportVarFile(string filePath, ref string error_message)
        {
            try
            {
                ushort port, j, slave, index;
                // Reads slots 0 and 1 directly, so VarDicSort must have filled localVarCats first.
                bool hasLocalVar = localVarCats[0].Count > 0 || localVarCats[1].Count > 0;
                byte[] buff1 = new byte[8];
                byte[] datas = null;
                int data2Length = 0;
                int slaveCount = 0;

                if (hasLocalVar)
                {
                    // Serializes both local lists into one byte array and also reports a slave
                    // count. Both values are written into the local block header below.
                    datas = SlaveData.WriteVarArrays(ref localVarCats, out int sc);
                    data2Length = datas.Length;
                    slaveCount = sc;
                }

                var datalst = new List<PortData>();
                // The 7-character tag fills the first seven bytes of the 8-byte buffer and the
                // eighth stays zero.
                Encoding.Default.GetBytes("xrdmbv1").CopyTo(buff1, 0);

                // Walks visible ports in ascending id order. portSlaveList and portSlaveVarCats
                // must hold every port and slave listed here. VarDicSort builds them from the same
                // loop, and a missing key throws and ends the export with an error.
                for (port = 0; port < portList.Count; port++)
                {
                    index = portList[port];
                    // One PortData per port, sized for its slaves. data[j] is then filled in
                    // ascending slave-id order.
                    PortData pd = new PortData(index, portSlaveList[index].Count);

                    for (j = 0; j < portSlaveList[index].Count; j++)
                    {
                        slave = portSlaveList[index][j];
                        var slaveVarCats = portSlaveVarCats[index][slave];
                        pd.data[j] = new SlaveData(slave, ref slaveVarCats);
                    }
                    datalst.Add(pd);
                }
                int dataLength = datalst.Count;
                var buffStream = new MemoryStream();
                var bw = new BinaryWriter(buffStream);
                bw.Write(buff1);
                // The block count includes one extra for the local block when locals exist.
                bw.Write(hasLocalVar ? (dataLength + 1) : (dataLength));
                if (hasLocalVar)
                {
                    // The local block's size is the payload plus 20 bytes for the five ints
                    // written before it (three fixed values, the length and the slave count).
                    // Example: a 100-byte payload is listed as 120.
                    bw.Write(data2Length + 20);
                }

                for (port = 0; port < dataLength; port++)
                {
                    // These sizes must match what each PortData.Write emits, since readers locate
                    // blocks from this table.
                    bw.Write(datalst[port].GetSize());
                }

                if (hasLocalVar)
                {
                    // Local block header, 20 bytes as counted above. It precedes the port blocks
                    // to match its position as the first size-table entry.
                    bw.Write(-1); bw.Write(1); bw.Write(-1);
                    bw.Write(data2Length);
                    bw.Write(slaveCount);
                    bw.Write(datas);
                }

                // Port blocks are written in the same order as their size-table entries.
                for (port = 0; port < dataLength; port++)
                {
                    datalst[port].Write(ref bw);
                }

                // Copies the stream contents out so the CRC below is computed over exactly the
                // bytes written to the file.
                byte[] buff = new byte[buffStream.Length];
                buffStream.Seek(0L, SeekOrigin.Begin);
                buffStream.Read(buff, 0, (int)buffStream.Length);
                bw.Close();

                var fs = new FileStream(filePath, FileMode.Create);
                var bw2 = new BinaryWriter(fs);
                bw2.Write(buff);
                // CRC16 of the whole body, cast to int so it always takes 4 bytes at the end of
                // the file.
                bw2.Write((int)Extension.CRC.CRC16(buff, buff.Length));

                bw2.Close();
                return true;
            }
            catch (Exception ex)
            {
                error_message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes one logic-process file. A first pass gives each entry its variable addresses
        /// through a counter that runs across the list and sums the DataSize values. The header
        /// then takes an 8-byte tag, the entry count and that total size, and the entries follow in
        /// list order. This file has no CRC. A failure returns false with the exception message.
        /// </summary>
        public static bool WriteLogicProcessCollection(string filePath, ref List<LogicProcessDataStruct> logList, ref string error_message)
        {
            try
            {
                uint varAddressCounter = 0;
                uint totalSize = 0;
                byte[] header = new byte[8];
                Encoding.Default.GetBytes("xrdmbl1").CopyTo(header, 0);
                var fs = new FileStream(filePath, FileMode.Create);
                var bw = new BinaryWriter(fs);

                foreach (var lpds in logList)
                {
                    // The counter is passed by ref, so each entry's addresses start where the
                    // previous entry's ended. DataSize is read only after UpdateVarInfo has run
                    // for that entry.
                    lpds.UpdateVarInfo(ref varAddressCounter);
                    totalSize += lpds.DataSize;
                }
                bw.Write(header);
                bw.Write(logList.Count);
                bw.Write(totalSize);

                // Written in list order, which VarDicSort sorts by ID, so the file order matches
                // the positions used by GetBindLogicProceesInfo_button.
                foreach (var lpds in logList)
                {
                    lpds.Write(bw);
                }

                bw.Close();
                return true;
            }
            catch (Exception ex)
            {
                error_message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// svm.bin holds two sections. The first is for ports with ScreenOptimize enabled, indexed
        /// per screen layer. The second is for the other ports, indexed per slave only. Only ports
        /// that have layers (first section) or slaves (second section) in the map that section
        /// reads are included, since a port without them gets no head. Each group is sorted so its
        /// section lists ports in ascending id order.
        /// </summary>
        public bool ExportVarIndexFile(string filePath, ref string error_message)
        {
            try
            {
                var optiPorts = new List<ushort>();
                var nonOptiPorts = new List<ushort>();

                foreach (var item in port_data_dic)
                {
                    // Only ports present in the index maps, that is visible ports seen by the last
                    // VarDicSort, are considered. A protocol entry for a port with no variables is
                    // skipped.
                    if (var_map_dict_port_scr.ContainsKey(item.Key))
                    {
                        if (item.Value.ScreenOptimize == DisableEnableType.Enable)
                        {
                            if (var_map_dict_port_scr[item.Key].Count > 0) optiPorts.Add(item.Key);
                        }
                        else if (var_map_dict_port[item.Key].Count > 0) nonOptiPorts.Add(item.Key);
                    }
                }
                optiPorts.Sort(); nonOptiPorts.Sort();

                // Each helper returns length 0 and a null buffer when it has no ports or when it
                // fails, so a failed section is written as empty rather than reported.
                uint optiMapBuffLength = ExportVarIndexFile_scr(out byte[] optiMapBuff, out int optiPortCount, optiPorts);
                uint nonOptiMapBuffLength = ExportVarIndexFile_port(out byte[] nonOptiMapBuff, out int nonOptiPortCount, nonOptiPorts);

                // If neither section produced bytes, the file is deleted instead of being written
                // with only a header.
                if (optiMapBuffLength > 0 || nonOptiMapBuffLength != 0)
                {
                    // The CRC input is the first section followed by the second, exactly the bytes
                    // that follow the header in the file.
                    byte[] crcBuff = null;
                    if (optiMapBuff != null) crcBuff = optiMapBuff;

                    if (nonOptiMapBuff != null)
                    {
                        if (crcBuff == null) crcBuff = nonOptiMapBuff;
                        else crcBuff = optiMapBuff.Concat(nonOptiMapBuff).ToArray();
                    }

                    byte[] buff1 = new byte[8];
                    Encoding.Default.GetBytes("xrdvmv1").CopyTo(buff1, 0);
                    var fs = new FileStream(filePath, FileMode.Create);
                    var bw = new BinaryWriter(fs);
                    bw.Write(buff1);
                    // The header after the tag holds both port counts and then both section
                    // lengths, so a reader can find the second section at 24 bytes plus the first
                    // section's length.
                    bw.Write(optiPortCount);
                    bw.Write(nonOptiPortCount);
                    bw.Write(optiMapBuffLength);
                    bw.Write(nonOptiMapBuffLength);
                    if (optiMapBuff != null) bw.Write(optiMapBuff);
                    if (nonOptiMapBuff != null) bw.Write(nonOptiMapBuff);
                    // There is no int cast here, unlike mb.bin and lvm.bin, so the width of this
                    // field follows the type CRC16 returns.
                    bw.Write(crcBuff != null ? Extension.CRC.CRC16(crcBuff, crcBuff.Length) : 0);
                    bw.Close();
                }
                else
                {
                    CommonFunctions.CheckAndDeleteFile(filePath);
                }

                return true;
            }
            catch (Exception ex)
            {
                error_message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Builds the screen-optimized section as nested tables: port heads, then for each port its
        /// layer heads, then for each layer its slave heads, then the type items. Every level
        /// starts its offset counter just past its own table of 12-byte heads and then advances it
        /// by each child's size. Each offset is therefore counted from the start of that level's
        /// head table. All port heads are written first, then all port bodies.
        /// </summary>
        public uint ExportVarIndexFile_scr(out byte[] dataBuff, out int optiPortCount, List<ushort> optiPorts)
        {
            try
            {
                // An empty port list gives an empty section, and the caller then writes a zero
                // length and count.
                if (var_map_dict_port_scr == null || optiPorts == null || optiPorts.Count == 0)
                {
                    dataBuff = null;
                    optiPortCount = 0;
                    return 0;
                }

                var portMaps = new List<PortMapItem>();
                List<ushort> slaves = null;
                List<int> layers = null;
                // Example: three ports need 36 bytes of heads, so the first port's data offset is
                // 36.
                uint port_addressCounter = (uint)(optiPorts.Count * 12);
                for (int index = 0; index < optiPorts.Count; index++)
                {
                    ushort port = optiPorts[index];
                    var portMapItem = new PortMapItem(port, new List<LayerVarMapItem>(), port_addressCounter);
                    // Layers are sorted so heads and bodies come out in ascending layer order.
                    layers = var_map_dict_port_scr[port].Keys.ToList();
                    layers.Sort();

                    uint layer_addressCounter = (uint)(layers.Count * 12);
                    for (int index0 = 0; index0 < layers.Count; index0++)
                    {
                        int layer = layers[index0];
                        var layerMap = new LayerVarMapItem(layer, layer_addressCounter);

                        slaves = var_map_dict_port_scr[port][layer].Keys.ToList();
                        slaves.Sort();

                        // Example: a layer with two slaves has a 24-byte slave head table, so the
                        // first slave's data begins at 24.
                        uint slave_addressCounter = (uint)(slaves.Count * 12);
                        for (int index1 = 0; index1 < slaves.Count; index1++)
                        {
                            ushort slave = slaves[index1];
                            var slaveMapItem = new SlaveMapItem(slave, slave_addressCounter);
                            // The first pass reserves 12 bytes for every non-null type slot, so
                            // the variable data starts after the type heads. Example: slots 0 and
                            // 2 in use give a starting varOffset of 24.
                            uint varOffset = 0;
                            for (int index2 = 0; index2 < var_map_dict_port_scr[port][layer][slave].Length; index2++)
                            {
                                if (var_map_dict_port_scr[port][layer][slave][index2] != null) varOffset += 12;
                            }

                            for (int index2 = 0; index2 < var_map_dict_port_scr[port][layer][slave].Length; index2++)
                            {
                                if (var_map_dict_port_scr[port][layer][slave][index2] != null)
                                {
                                    // The item records the type slot and where its data begins.
                                    // GetVariableContinuity then fills it from that slot's
                                    // variables, and its size moves varOffset on for the next
                                    // slot.
                                    VarTypeMapItem varMapItem = new VarTypeMapItem(index2, varOffset);
                                    Continuity.GetVariableContinuity(var_map_dict_port_scr[port][layer][slave][index2], ref varMapItem, index2);

                                    slaveMapItem.AddItem(varMapItem);
                                    varOffset += varMapItem.GetSize();
                                }
                            }

                            layerMap.AddItem(slaveMapItem);
                            // Advancing by each slave's full size keeps the next slave's offset
                            // directly after it.
                            slave_addressCounter += slaveMapItem.GetSize();
                        }

                        portMapItem.AddItem(layerMap);
                        layer_addressCounter += layerMap.GetSize();
                    }

                    portMaps.Add(portMapItem);
                    // The port counter grows by the whole port item, so the next port head points
                    // past the previous port's layers.
                    port_addressCounter += portMapItem.GetSize();
                }

                // This always equals optiPorts.Count, because every listed port is mapped.
                optiPortCount = portMaps.Count;
                var ms = new MemoryStream();
                var bw = new BinaryWriter(ms);

                // Heads for every port come before any body, which matches offsets that were
                // counted from the head table.
                for (int index = 0; index < optiPortCount; index++)
                {
                    portMaps[index].WriteHead(ref bw);
                }

                for (int index = 0; index < optiPortCount; index++)
                {
                    portMaps[index].Write(ref bw);
                }

                dataBuff = new byte[ms.Length];
                ms.Seek(0L, SeekOrigin.Begin);
                ms.Read(dataBuff, 0, (int)ms.Length);
                bw.Close();

                return (uint)dataBuff.Length;
            }
            catch (Exception)
            {
                // The exception is swallowed and the section becomes empty, so a fault here leaves
                // a file with only the other section.
                optiPortCount = 0;
                dataBuff = null;
                return 0;
            }
        }

        /// <summary>
        /// Same scheme as the screen-optimized section with one level fewer: port heads, then each
        /// port's slave heads, then the type items. It reads var_map_dict_port, so every variable
        /// of these ports is included whether or not it is tied to a screen.
        /// </summary>
        public uint ExportVarIndexFile_port(out byte[] dataBuff, out int nonOptiPortCount, List<ushort> nonOptiPorts)
        {
            try
            {
                if (var_map_dict_port_scr == null || nonOptiPorts == null || nonOptiPorts.Count == 0)
                {
                    dataBuff = null;
                    nonOptiPortCount = 0;
                    return 0;
                }

                nonOptiPortCount = nonOptiPorts.Count;
                var portMaps = new List<PortMapItem2>();
                List<ushort> slaves = null;

                // Example: two ports give 24 bytes of port heads, so the first port's data is
                // placed at offset 24.
                uint port_addressCounter = (uint)(nonOptiPortCount * 12);
                for (int index = 0; index < nonOptiPorts.Count; index++)
                {
                    ushort port = nonOptiPorts[index];
                    var portMapItem = new PortMapItem2(port, port_addressCounter);

                    slaves = var_map_dict_port[port].Keys.ToList();
                    slaves.Sort();

                    uint slave_addressCounter = (uint)(slaves.Count * 12);
                    for (int index1 = 0; index1 < slaves.Count; index1++)
                    {
                        ushort slave = slaves[index1];
                        var slaveMapItem = new SlaveMapItem(slave, slave_addressCounter);
                        uint varOffset = 0;
                        // As in the screen section, 12 bytes are reserved per occupied type slot
                        // before the first slot's data.
                        for (int index2 = 0; index2 < var_map_dict_port[port][slave].Length; index2++)
                        {
                            if (var_map_dict_port[port][slave][index2] != null) varOffset += 12;
                        }

                        for (int index2 = 0; index2 < var_map_dict_port[port][slave].Length; index2++)
                        {
                            if (var_map_dict_port[port][slave][index2] != null)
                            {
                                VarTypeMapItem varMapItem = new VarTypeMapItem(index2, varOffset);
                                Continuity.GetVariableContinuity(var_map_dict_port[port][slave][index2], ref varMapItem, index2);

                                slaveMapItem.AddItem(varMapItem);
                                varOffset += varMapItem.GetSize();
                            }
                        }

                        portMapItem.AddItem(slaveMapItem);
                        // The next slave's data follows this slave's full size.
                        slave_addressCounter += slaveMapItem.GetSize();
                    }

                    portMaps.Add(portMapItem);
                    port_addressCounter += portMapItem.GetSize();
                }

                var ms = new MemoryStream();
                var bw = new BinaryWriter(ms);

                // All heads are written before all bodies, consistent with the offsets computed
                // above.
                for (int index = 0; index < nonOptiPortCount; index++)
                {
                    portMaps[index].WriteHead(ref bw);
                }

                for (int index = 0; index < nonOptiPortCount; index++)
                {
                    portMaps[index].Write(ref bw);
                }

                dataBuff = new byte[ms.Length];
                ms.Seek(0L, SeekOrigin.Begin);
                ms.Read(dataBuff, 0, (int)ms.Length);
                bw.Close();

                return (uint)dataBuff.Length;
            }
            catch (Exception)
            {
                // Failure leaves this section empty without a message, just as the
                // screen-optimized builder does.
                dataBuff = null;
                nonOptiPortCount = 0;
                return 0;
            }
        }

        /// <summary>
        /// Builds lvm.bin: an 8-byte tag, the group count, one record per port group (locals
        /// first), then each group's slave heads and slave data, and a CRC16 as int.
        /// currentVarOffset runs across every group and slave, so data offsets are continuous
        /// through the whole file. slaveHeaderOffset restarts for each slave, at the size of that
        /// slave's own entry table.
        /// </summary>
        public bool ExportVarMapFile(string filePath, ref string error_message)
        {
            try
            {
                int i, j;
                int localCount = 0;
                int portsCount = 0;
                int structSize = VarLocateMaps.StructSize;

                // localCount is 1 as soon as either local list has a variable. All locals form a
                // single extra group.
                for (i = 0; i < localVarCats.Length; i++)
                {
                    if (localVarCats[i].Count > 0)
                    {
                        localCount = 1;
                        break;
                    }
                }

                foreach (var item in portSlaveVarCats)
                {
                    // Only ports that have at least one slave are counted in the header.
                    if (item.Value.Count > 0) portsCount++;
                }
                portsCount += localCount;

                var slavesMapsList = new List<PortLocateMaps>();

                int currentVarOffset = 0;
                int slaveHeaderOffset;
                ushort structOffset;

                if (localCount > 0)
                {
                    // The local group is recorded as port -1 with one slave. Real ports are stored
                    // as id minus one, so port 1 appears as 0.
                    PortLocateMaps portMaps = new PortLocateMaps(-1, 1, currentVarOffset);
                    structOffset = 0;
                    // Each variable takes one entry plus one per sub-item. Multiplied by
                    // StructSize, that gives the size of the entry table, and the first variable's
                    // data begins right after it. Example: two locals, one with three sub-items,
                    // give 6 entries. structOffset is a ushort, so counts above 65535 wrap.
                    for (i = 0; i < localVarCats.Length; i++)
                    {
                        for (j = 0; j < localVarCats[i].Count; j++)
                        {
                            VariableData vds = localVarCats[i][j];
                            structOffset += (ushort)(1 + vds.GetSubItemCount());
                        }
                    }
                    slaveHeaderOffset = structOffset * structSize;

                    // The local group uses slave id 0. The shared data offset is passed by ref, so
                    // the first port continues from where the locals end.
                    SlaveLocateMaps slaveMaps = new SlaveLocateMaps(0, ref currentVarOffset);

                    for (i = 0; i < localVarCats.Length; i++)
                    {
                        for (j = 0; j < localVarCats[i].Count; j++)
                        {
                            VariableData vds = localVarCats[i][j];
                            // Locals are written with address 0. Building the map moves
                            // slaveHeaderOffset on by ref, so the next map gets the following data
                            // position.
                            var varLocateMaps = new VarLocateMaps(vds.VariableName, 0, vds.var_loc_info, ref slaveHeaderOffset);
                            slaveMaps.AddMaps(varLocateMaps, ref currentVarOffset);

                            // Sub-items follow their parent, as counted above.
                            List<VarLocateMaps> subLocMaps = vds.GetSubMaps(ref slaveHeaderOffset);
                            if (subLocMaps != null) slaveMaps.AddMaps(subLocMaps, ref currentVarOffset);
                        }
                    }

                    portMaps.AddSlaveMap(slaveMaps);
                    slavesMapsList.Add(portMaps);
                }

                foreach (var portEntry in portSlaveVarCats)
                {
                    // Port keys come from portSlaveVarCats, which VarDicSort leaves in ascending
                    // order.
                    PortLocateMaps portMaps = new PortLocateMaps(portEntry.Key - 1, portEntry.Value.Count, currentVarOffset);

                    foreach (var slaveEntry in portEntry.Value)
                    {
                        structOffset = 0;
                        // The same four type slots are counted here and walked again below, so the
                        // table size matches the maps added.
                        for (i = 0; i < 4; i++)
                        {
                            if (slaveEntry.Value[i] == null) continue;

                            List<VariableData> vddsList = portSlaveVarCats[portEntry.Key][slaveEntry.Key][i];
                            structOffset += (ushort)vddsList.Count;

                            foreach (VariableData vds in vddsList)
                            {
                                structOffset += (ushort)vds.GetSubItemCount();
                            }
                        }
                        // Example: five variables and two sub-items give 7 entries, so the data
                        // starts at 7 times StructSize.
                        slaveHeaderOffset = structOffset * structSize;

                        SlaveLocateMaps slaveMaps = new SlaveLocateMaps(slaveEntry.Key, ref currentVarOffset);
                        for (i = 0; i < 4; i++)
                        {
                            if (slaveEntry.Value[i] == null) continue;

                            List<VariableData> vddsList = portSlaveVarCats[portEntry.Key][slaveEntry.Key][i];
                            for (j = 0; j < vddsList.Count; j++)
                            {
                                VariableData vds = vddsList[j];
                                // Port variables carry their own VariableAddress, unlike locals,
                                // which use 0.
                                var varLocateMaps = new VarLocateMaps(vds.VariableName, vds.VariableAddress, vds.var_loc_info, ref slaveHeaderOffset);
                                slaveMaps.AddMaps(varLocateMaps, ref currentVarOffset);

                                List<VarLocateMaps> subLocMaps = vds.GetSubMaps(ref slaveHeaderOffset);
                                if (subLocMaps != null) slaveMaps.AddMaps(subLocMaps, ref currentVarOffset);
                            }
                        }

                        portMaps.AddSlaveMap(slaveMaps);
                    }
                    slavesMapsList.Add(portMaps);
                }

                byte[] buff1 = new byte[8];

                // The 6-character tag leaves the last two bytes of the 8-byte header zero.
                Encoding.Default.GetBytes("xmamv1").CopyTo(buff1, 0);

                var buffStream = new MemoryStream();
                var bw = new BinaryWriter(buffStream);
                bw.Write(buff1);
                bw.Write(portsCount);

                // All group records come first, then each group's slave heads followed by its
                // slave data.
                for (i = 0; i < slavesMapsList.Count; i++)
                {
                    slavesMapsList[i].Write(ref bw);
                }

                for (i = 0; i < slavesMapsList.Count; i++)
                {
                    PortLocateMaps portMap = slavesMapsList[i];
                    portMap.WriteSlaveHeads(ref bw);
                    portMap.WriteSlaveDatas(ref bw);
                }

                byte[] buff = new byte[buffStream.Length];
                buffStream.Seek(0L, SeekOrigin.Begin);
                buffStream.Read(buff, 0, (int)buffStream.Length);
                bw.Close();

                var fs = new FileStream(filePath, FileMode.Create);
                var bw2 = new BinaryWriter(fs);
                bw2.Write(buff);
                // The CRC covers everything written before it and is stored as a 4-byte int.
                bw2.Write((int)Extension.CRC.CRC16(buff, buff.Length));

                bw2.Close();
                return true;
            }
            catch (Exception ex)
            {
                error_message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Rebuilds every derived structure from the editable dictionaries and must run before
        /// Export and before the static lookups. The steps run in order: sort ids and variables,
        /// split locals, build per-slave type slots, tag slave indexes, split and sort logic
        /// processes, spread binds, assign variable locations, then build both index maps. Ports
        /// listed in ModbusEditor.unVisablePortIds are left out of every derived structure. Any
        /// exception returns false with no message and may leave the structures partly rebuilt.
        /// </summary>
        public bool VarDicSort()
        {
            try
            {
                portList.Clear();
                portSlaveList.Clear();

                foreach (var vardic in var_data_dic)
                {
                    // Hidden ports are kept out of portList and portSlaveList, so the mb.bin,
                    // svm.bin and lvm.bin exports never see them.
                    if (ModbusEditor.unVisablePortIds.Contains(vardic.Key)) continue;

                    if (!portList.Contains(vardic.Key))
                    {
                        portList.Add(vardic.Key);
                        portSlaveList.Add(vardic.Key, new List<ushort>());
                    }

                    foreach (var vardic2 in vardic.Value)
                    {
                        if (!portSlaveList[vardic.Key].Contains(vardic2.Key))
                        {
                            portSlaveList[vardic.Key].Add(vardic2.Key);
                        }
                    }
                    portSlaveList[vardic.Key].Sort();
                }
                portList.Sort();
                // Rebuilding with OrderBy/ToDictionary is how this code gets key-ordered
                // enumeration. It relies on a Dictionary that is filled only by adds enumerating
                // in insertion order.
                portSlaveList = portSlaveList.OrderBy(o => o.Key).ToDictionary(o => o.Key, o => o.Value);

                // Each visible slave's variables are reordered by VariableAddress, and then the
                // port's slaves by id.
                for (ushort index = 0; index < portList.Count; index++)
                {
                    ushort port = portList[index];
                    if (var_data_dic.ContainsKey(port))
                    {
                        for (ushort index2 = 0; index2 < portSlaveList[port].Count; index2++)
                        {
                            ushort slave = portSlaveList[port][index2];
                            if (var_data_dic[port].ContainsKey(slave))
                            {
                                var_data_dic[port][slave] = var_data_dic[port][slave].OrderBy(o => o.Value.VariableAddress)
                                    .ToDictionary(o => o.Key, o => o.Value);
                            }
                        }

                        var_data_dic[port] = var_data_dic[port].OrderBy(o => o.Key).ToDictionary(o => o.Key, o => o.Value);
                    }
                }
                // All ports, hidden ones included, are reordered by id here, and the logic
                // processes by id on the next line.
                var_data_dic = var_data_dic.OrderBy(o => o.Key).ToDictionary(o => o.Key, o => o.Value);

                lp_data_dic = lp_data_dic.OrderBy(o => o.Key).ToDictionary(o => o.Key, o => o.Value);

                // New lists are created on each call, so variables removed since the last call
                // drop out.
                localVarCats[0] = new List<VariableData>();
                localVarCats[1] = new List<VariableData>();
                foreach (var item in local_data_dic)
                {
                    if (item.Value.VariableType == VariableNodeType.MemoryVariable)
                        localVarCats[0].Add(item.Value);
                    else
                        localVarCats[1].Add(item.Value);
                }

                // Alarm variables are gathered by port, slave and type slot while the slots are
                // built. MergeDictionary later adds them only for ports that portSlaveVarCats
                // lacks.
                Dictionary<ushort, Dictionary<ushort, List<VariableData>[]>> AlarmBinddic = new Dictionary<ushort, Dictionary<ushort, List<VariableData>[]>>();
                portSlaveVarCats.Clear();
                foreach (var vd in var_data_dic)
                {
                    if (ModbusEditor.unVisablePortIds.Contains(vd.Key)) continue;

                    portSlaveVarCats.Add(vd.Key, new Dictionary<ushort, List<VariableData>[]>());
                    foreach (var vd2 in vd.Value)
                    {
                        portSlaveVarCats[vd.Key][vd2.Key] = new List<VariableData>[]
                        {
                            new List<VariableData>(),
                            new List<VariableData>(),
                            new List<VariableData>(),
                            new List<VariableData>(),
                        };

                        foreach (var vd3 in vd2.Value)
                        {
                            // Type indexes above 3 are folded into slot 2, and the stored variable
                            // itself is changed to HoldingRegister. Example: VarTypeIndex 5 ends
                            // up in slot 2 as a holding register. A negative index would throw and
                            // end the call with false.
                            int vtIndex = vd3.Value.VarTypeIndex;
                            if (vtIndex > 3)
                            {
                                vd3.Value.VariableType = VariableNodeType.HoldingRegister;
                                vtIndex = 2;
                            }

                            // The Contains check stops a variable from entering the same slot
                            // twice.
                            if (portSlaveVarCats[vd.Key][vd2.Key][vtIndex] != null)
                                if (!portSlaveVarCats[vd.Key][vd2.Key][vtIndex].Contains(vd3.Value))
                                    portSlaveVarCats[vd.Key][vd2.Key][vtIndex].Add(vd3.Value);

                            if (vd3.Value.AlarmVar == BoolType.Yes)
                            {
                                if(!AlarmBinddic.ContainsKey(vd.Key))
                                {
                                    AlarmBinddic.Add(vd.Key, new Dictionary<ushort, List<VariableData>[]>());
                                }

                                if (!AlarmBinddic[vd.Key].ContainsKey(vd2.Key))
                                {
                                    AlarmBinddic[vd.Key].Add(vd2.Key, new List<VariableData>[]
                                    {
                                        new List<VariableData>(),
                                        new List<VariableData>(),
                                        new List<VariableData>(),
                                        new List<VariableData>(),
                                    });
                                }

                                if (!AlarmBinddic[vd.Key][vd2.Key][vtIndex].Contains(vd3.Value)) AlarmBinddic[vd.Key][vd2.Key][vtIndex].Add(vd3.Value);
                            }
                        }

                        // Each slot is ordered by VariableAddress, which sets the order used by
                        // UpdateVarInfos and the lvm.bin writer.
                        for (int i = 0; i < 4; i++)
                        {
                            if (portSlaveVarCats[vd.Key][vd2.Key][i] != null)
                            {
                                portSlaveVarCats[vd.Key][vd2.Key][i] = portSlaveVarCats[vd.Key][vd2.Key][i].OrderBy(o => o.VariableAddress).ToList();
                            }
                        }
                    }

                    portSlaveVarCats[vd.Key] = portSlaveVarCats[vd.Key].OrderBy(o => o.Key).ToDictionary(o => o.Key, o => o.Value);
                }

                portSlaveVarCats = portSlaveVarCats.OrderBy(o => o.Key).ToDictionary(o => o.Key, o => o.Value);
                portSlaveVarCats = MergeDictionary(portSlaveVarCats,AlarmBinddic);

                // Every listed variable is stamped with the slave id it is filed under, so each
                // variable carries its own slave id.
                foreach (var vd in portSlaveVarCats)
                {
                    foreach (var vd2 in vd.Value)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            if (vd2.Value[i] == null) continue;
                            else
                            {
                                foreach(var item in vd2.Value[i])
                                {
                                    item.SlaveIndex = vd2.Key;
                                }
                            }
                        }
                    }
                }

                // Fresh lists are made each time, so the category counts match the current
                // lp_data_dic.
                for (int i = 0; i < 4; i++)
                {
                    lp_cats[i] = new List<LogicProcessDataStruct>();
                }

                foreach (var item in lp_data_dic)
                {
                    // The category chosen here decides which file an entry is exported to, as
                    // mapped by lpFileNames.
                    if (item.Value.UsageType == FunctionType.PressButton) lp_cats[0].Add(item.Value);
                    else if (item.Value.UsageType == FunctionType.ReleaseButton) lp_cats[1].Add(item.Value);
                    else if (item.Value.UsageType == FunctionType.DataRecord || item.Value.UsageType == FunctionType.BindCurve) lp_cats[3].Add(item.Value);
                    else lp_cats[2].Add(item.Value);
                }

                for (int i = 0; i < 4; i++)
                {
                    lp_cats[i] = lp_cats[i].OrderBy(O => O.ID).ToList();
                }

                // Data-record and bind-curve entries are numbered 0, 1, 2 … in ID order, after the
                // sort above, so Index matches the entry's position in its file.
                for (ushort index = 0; index < lp_cats[3].Count; index++)
                {
                    lp_cats[3][index].Index = index;
                }

                // CheckSrcBindsByLp walks lp_cats, so it can only run once the lists above are
                // rebuilt.
                CheckSrcBindsByLp();

                // UpdateVarInfos reads the rebuilt static categories, so it has to follow their
                // rebuild.
                UpdateVarInfos();

                // Both maps are cleared and refilled only for visible ports, in portList and
                // slave-id order.
                var_map_dict_port_scr.Clear(); var_map_dict_port.Clear();
                for (ushort index = 0; index < portList.Count; index++)
                {
                    ushort port = portList[index];

                    if (!var_map_dict_port_scr.ContainsKey(port))
                    {
                        var_map_dict_port_scr.Add(port, new Dictionary<int, Dictionary<ushort, List<VariableData>[]>>());
                        var_map_dict_port.Add(port, new Dictionary<ushort, List<VariableData>[]>());
                    }

                    for (ushort index2 = 0; index2 < portSlaveList[port].Count; index2++) //Slave id list.
                    {
                        ushort slave = portSlaveList[port][index2];
                        for (int index3 = 0; index3 < portSlaveVarCats[port][slave].Length; index3++) //Var type index.
                        {
                            List<VariableData> varCat = portSlaveVarCats[port][slave][index3];
                            if (varCat == null) continue;

                            for (int index4 = 0; index4 < varCat.Count; index4++)
                            {
                                VariableData vd = varCat[index4];

                                // A screen-related variable is filed under each layer it reports,
                                // in the same slave and type slot it has in portSlaveVarCats.
                                if (vd.RelatedToScreen(out List<int> locVarScrLayers))
                                {
                                    foreach (var scrLayer in locVarScrLayers)
                                    {
                                        //scr id list
                                        if (!var_map_dict_port_scr[port].ContainsKey(scrLayer))
                                        {
                                            var_map_dict_port_scr[port].Add(scrLayer, new Dictionary<ushort, List<VariableData>[]>());
                                            // Re-sorting after each insert keeps layers in
                                            // ascending order as they are added; the maps are
                                            // sorted again at the end.
                                            var_map_dict_port_scr[port] = var_map_dict_port_scr[port].OrderBy(O => O.Key).ToDictionary(O => O.Key, O => O.Value);
                                        }

                                        //slave id list
                                        if (!var_map_dict_port_scr[port][scrLayer].ContainsKey(slave))
                                        {
                                            // The four slots start null, and a slot gets a list
                                            // only when a variable of that type arrives. The
                                            // svm.bin builders count only the non-null slots.
                                            var_map_dict_port_scr[port][scrLayer].Add(slave, new List<VariableData>[4]);
                                            var_map_dict_port_scr[port][scrLayer] = var_map_dict_port_scr[port][scrLayer].OrderBy(O => O.Key).ToDictionary(O => O.Key, O => O.Value);
                                        }

                                        if (var_map_dict_port_scr[port][scrLayer][slave][index3] == null) var_map_dict_port_scr[port][scrLayer][slave][index3] = new List<VariableData>();
                                        if (!var_map_dict_port_scr[port][scrLayer][slave][index3].Contains(vd))
                                        {
                                            var_map_dict_port_scr[port][scrLayer][slave][index3].Add(vd);
                                            var_map_dict_port_scr[port][scrLayer][slave][index3] = var_map_dict_port_scr[port][scrLayer][slave][index3].OrderBy(O => O.SlaveAddress).ToList();
                                        }
                                    }
                                }

                                // Every variable, screen-related or not, also enters the per-slave
                                // map used for ports without ScreenOptimize.
                                if (!var_map_dict_port[port].ContainsKey(slave))
                                {
                                    var_map_dict_port[port].Add(slave, new List<VariableData>[4]);
                                    var_map_dict_port[port] = var_map_dict_port[port].OrderBy(O => O.Key).ToDictionary(O => O.Key, O => O.Value);
                                }

                                if (var_map_dict_port[port][slave][index3] == null) var_map_dict_port[port][slave][index3] = new List<VariableData>();
                                if (!var_map_dict_port[port][slave][index3].Contains(vd))
                                {
                                    var_map_dict_port[port][slave][index3].Add(vd);
                                    var_map_dict_port[port][slave][index3] = var_map_dict_port[port][slave][index3].OrderBy(O => O.SlaveAddress).ToList();
                                }
                            }
                        }
                    }
                }

                // A final reorder by port id, matching the ascending order the svm.bin section
                // builders expect.
                var_map_dict_port_scr = var_map_dict_port_scr.OrderBy(O => O.Key).ToDictionary(O => O.Key, O => O.Value);
                var_map_dict_port = var_map_dict_port.OrderBy(O => O.Key).ToDictionary(O => O.Key, O => O.Value);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes mb.bin, the four logic-process files and svm.bin. lvm.bin is not among them.
        /// </summary>
        public void ClearMbFiles(ref string directoryPath)
        {
            CommonFunctions.CheckAndDeleteFile(directoryPath + "\\mb.bin");
            for (int i = 0; i < lpFileNames.Length; i++)
            {
                CommonFunctions.CheckAndDeleteFile(directoryPath + lpFileNames[i]);
            }
            CommonFunctions.CheckAndDeleteFile(directoryPath + "\\svm.bin");
        }

        /// <summary>
        /// Packs a variable location into one int: bits 0–2 port minus 1, 3–5 type, 6–13 slave, 14
        /// operTag, 15 childTag, 16–20 child, 21–31 index. Example: port 1, type 2, slave 3,
        /// operTag 1, index 4 gives 16 + 192 + 16384 + 8388608 = 8405200. Port 0 masks to 7, and an
        /// index of 1024 or more sets bit 31, giving a negative result.
        /// </summary>
        private static int GetVarInfo(int port, int type, int slaveId, int operTag, int childTag, int child, int index)
        {
            int code = 0;
            code += (port - 1) & 0b00000111;
            code += (type & 0b00000111) << 3;
            code += (slaveId & 0b11111111) << 6;
            code += (operTag & 0b00000001) << 14;
            code += (childTag & 0b00000001) << 15;
            code += (child & 0b00011111) << 16;
            code += (index & 0b11111111111) << 21;
            return code;
        }
        /// <summary>
        /// Finds the variable named by vi among the locals (port 0) or in that port and slave's
        /// type slots. The encoding is delegated to the variable, with operTag 1 when bindCtr is
        /// set. It returns -1 for an empty VarInfo or when no variable matches. Only the static
        /// categories are searched, so the answer reflects the last VarDicSort.
        /// </summary>
        public static int GetVarInfo(ref Extension.VarInfo vi, bool bindCtr)
        {
            if (!vi.IsEmpty)
            {
                int operTag = bindCtr ? 0b00000001 : 0b00000000;
                if (vi.Port == 0)
                {
                    for (int index1 = 0; index1 < localVarCats.Length; index1++)
                    {
                        foreach (VariableData vd in localVarCats[index1])
                        {
                            if (vd.VariableName == vi.VarName) return vd.GetVarInfo(ref vi, operTag);
                        }
                    }
                }
                else
                {
                    if (portSlaveVarCats.ContainsKey(vi.Port))
                    {
                        if (portSlaveVarCats[vi.Port].ContainsKey(vi.Slave))
                        {
                            for (int index1 = 0; index1 < 4; index1++)
                            {
                                foreach (VariableData vd in portSlaveVarCats[vi.Port][vi.Slave][index1])
                                {
                                    if (vd.VariableName == vi.VarName) return vd.GetVarInfo(ref vi, operTag);
                                }
                            }
                        }
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Gives every variable its location with one running index: local variables first (port 0,
        /// slave -1), then ports, slaves and type slots in dictionary order. The third argument is
        /// the variable's position within its own list. Any change in category order therefore
        /// shifts the locations of every variable after it.
        /// </summary>
        public static void UpdateVarInfos()
        {
            int index = 0;
            for (int internalAddress = 0; internalAddress < localVarCats.Length; internalAddress++)
            {
                for (int index2 = 0; index2 < localVarCats[internalAddress].Count; index2++)
                {
                    VariableData vd = localVarCats[internalAddress][index2];
                    vd.UpdateVarLocates(0, -1, index2, ref index);
                }
            }

            foreach (var portEntry in portSlaveVarCats)
            {
                foreach (var slaveEntry in portEntry.Value)
                {
                    for (int index3 = 0; index3 < 4; index3++)
                    {
                        if (slaveEntry.Value[index3] == null) continue;
                        List<VariableData> vds = portSlaveVarCats[portEntry.Key][slaveEntry.Key][index3];

                        for (int index2 = 0; index2 < vds.Count; index2++)
                        {
                            VariableData vd = vds[index2];
                            vd.UpdateVarLocates(portEntry.Key, slaveEntry.Key, index2, ref index);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks against the compiled static categories. The first variable with a matching name
        /// decides the result, and for a sub-variable the result depends on that parent containing
        /// the sub name.
        /// </summary>
        public static bool ContaisVarInfo(ref Extension.VarInfo vi)
        {
            if (vi.Port == 0)
            {
                foreach (List<VariableData> varCat in localVarCats)
                {
                    foreach (var vd in varCat)
                    {
                        if (vd.VariableName == vi.VarName)
                        {
                            if (vi.IsSubVar) return vd.Contais(vi.SubVarName);
                            else return true;
                        }
                    }
                }
            }
            else
            {
                if (portSlaveVarCats.ContainsKey(vi.Port))
                {
                    if (portSlaveVarCats[vi.Port].ContainsKey(vi.Slave))
                    {
                        List<VariableData> vds;
                        for (int index3 = 0; index3 < 4; index3++)
                        {
                            vds = portSlaveVarCats[vi.Port][vi.Slave][index3];
                            if (vds == null) continue;

                            foreach (VariableData vd in vds)
                            {
                                if (vd.VariableName == vi.VarName)
                                {
                                    if (vi.IsSubVar) return vd.Contais(vi.SubVarName);
                                    else return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same check as ContaisVarInfo but against the editable dictionaries, so it gives correct
        /// answers before VarDicSort has been run.
        /// </summary>
        public bool ContaisVarInfo_beforeCompile(ref Extension.VarInfo vi)
        {
            if (vi.Port == 0)
            {
                if (local_data_dic.ContainsKey(vi.VarName))
                    return (vi.IsSubVar) ? local_data_dic[vi.VarName].Contais(vi.SubVarName) : true;
            }
            else
            {
                if (var_data_dic.ContainsKey(vi.Port))
                {
                    if (var_data_dic[vi.Port].ContainsKey(vi.Slave))
                    {
                        if (var_data_dic[vi.Port][vi.Slave].ContainsKey(vi.VarName))
                        {
                            return (vi.IsSubVar) ? var_data_dic[vi.Port][vi.Slave][vi.VarName].Contais(vi.SubVarName) : true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only lpsIndex 0 (press) or 1 (release) is searched. The return value is the position in
        /// that list of the entry bound to screen sid and control cid, which is also its order in
        /// the exported file. Any other index, no match, or a list not yet built returns -1.
        /// </summary>
        public static int GetBindLogicProceesInfo_button(int lpsIndex, int sid, int cid)
        {
            LogicProcessDataStruct lpds;
            for (int index3 = 0; index3 < 2; index3++)
            {
                if (lpsIndex == index3 && lp_cats[index3] != null)
                {
                    for (int index = 0; index < lp_cats[index3].Count(); index++)
                    {
                        lpds = lp_cats[index3][index];
                        if (lpds.UsageType == FunctionType.PressButton || lpds.UsageType == FunctionType.ReleaseButton)
                        {
                            if (lpds.MScreenID == sid && lpds.MControlID == cid) return index;
                        }
                    }
                    break;
                }
            }

            return -1;
        }

        /// <summary>
        /// Defaults to a signed Short. The first port variable with a matching name supplies the
        /// format and sign, whatever port and slave vi names. Local variables are not searched.
        /// </summary>
        public static void GetBindVarValueFormat(Extension.VarInfo vi, out FormatType formatType, out bool signed)
        {
            formatType = FormatType.Short;
            signed = true;
            foreach (var portEntry in portSlaveVarCats)
            {
                foreach (var slaveEntry in portEntry.Value)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        if (slaveEntry.Value[i] == null) continue;

                        foreach (var vd in slaveEntry.Value[i])
                        {
                            if (vd.VariableName == vi.VarName)
                            {
                                formatType = vd.Format;
                                signed = vd.Sign == SignedType.Signed ? true : false;
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first variable added under a name is kept. A later one with the same name is ignored
        /// without notice.
        /// </summary>
        public void AddLocalVar(ref VariableData var)
        {
            if (local_data_dic.ContainsKey(var.VariableName)) return;
            else local_data_dic.Add(var.VariableName, var);
        }

        public bool LocalVarContains(string varName)
        {
            return local_data_dic.ContainsKey(varName);
        }

        /// <summary>
        /// Returns whether the name was present and removed. Binds held by logic processes are not
        /// touched.
        /// </summary>
        public bool RemoveLocalVar(string varName)
        {
            if (local_data_dic.ContainsKey(varName))
            {
                local_data_dic.Remove(varName);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Ignored when the parent is missing. Otherwise the parent variable handles duplicates.
        /// </summary>
        public void AddLocalSubVar(string parentName, ref SubVariableData svd)
        {
            if (local_data_dic.ContainsKey(parentName))
            {
                local_data_dic[parentName].AddSubData(ref svd);
            }
        }

        public void RemoveLocalSubVar(string parentName, string subVarName)
        {
            if (local_data_dic.ContainsKey(parentName))
            {
                local_data_dic[parentName].RemoveSubData(subVarName);
            }
        }

        /// <summary>
        /// Types above 3 are never reported as used. Otherwise the slave's variables are scanned
        /// for one of the same type at address id, and a missing port or slave gives false.
        /// </summary>
        public bool ContainsID(ushort port, ushort slave, VariableNodeType varType, int id)
        {
            int aux = (int)varType;
            if (aux > 3) return false;

            if (var_data_dic.ContainsKey(port))
            {
                Dictionary<ushort, Dictionary<string, VariableData>> s_e_dic = var_data_dic[port];
                if (s_e_dic.ContainsKey(slave))
                {
                    Dictionary<string, VariableData> funcExport = s_e_dic[slave];

                    foreach (var item in funcExport)
                    {
                        if (item.Value.VariableType == varType)
                        {
                            if (item.Value.VariableAddress == id) return true;
                        }
                    }
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Moves the slave's variables to newSlave and tells every logic process bound to them, or
        /// to their sub-variables, about the change. Each variable's SlaveAddress is then updated.
        /// newSlave must not already be a key, because Add throws after oldSlave has already been
        /// removed.
        /// </summary>
        public void ChangeSlaveID(ushort port, ushort oldSlave, ushort newSlave)
        {
            if (var_data_dic.ContainsKey(port))
            {
                Dictionary<ushort, Dictionary<string, VariableData>> s_e_dic = var_data_dic[port];
                if (s_e_dic.ContainsKey(oldSlave))
                {
                    Dictionary<string, VariableData> funcExport = s_e_dic[oldSlave];
                    s_e_dic.Remove(oldSlave);
                    s_e_dic.Add(newSlave, funcExport);

                    foreach (var item in funcExport)
                    {
                        if (item.Value.GetVarAndSubVarLpBinds(out HashSet<int> ids))
                        {
                            foreach (var id in ids)
                            {
                                if (lp_data_dic.ContainsKey(id)) lp_data_dic[id].OnSlaveChanged(oldSlave, newSlave);
                            }
                        }
                        if (item.Value.SlaveAddress != newSlave) item.Value.SlaveAddress = newSlave;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a default protocol entry for a new port. The port and slave dictionaries must
        /// already exist, or the indexer throws. A duplicate name is ignored.
        /// </summary>
        public void AddVarToDic(ushort portId, ushort slaveId, ref VariableData vds)
        {
            if (!port_data_dic.ContainsKey(portId)) port_data_dic.Add(portId, new ProtocolDataStruct(portId));
            if (!var_data_dic[portId][slaveId].ContainsKey(vds.VariableName))
            {
                var_data_dic[portId][slaveId].Add(vds.VariableName, vds);
            }
        }

        /// <summary>
        /// Merges an imported tree, creating ports and slaves as needed. A variable name that
        /// already exists in its slave makes Add throw, and entries added before that point remain.
        /// </summary>
        public void TryAddVars(ref Dictionary<ushort, Dictionary<ushort, Dictionary<string, VariableData>>> dict)
        {
            foreach (var portEntry in dict)
            {
                if (!var_data_dic.ContainsKey(portEntry.Key)) var_data_dic.Add(portEntry.Key, new Dictionary<ushort, Dictionary<string, VariableData>>());
                foreach (var slaveEntry in portEntry.Value)
                {
                    if (!var_data_dic[portEntry.Key].ContainsKey(slaveEntry.Key)) var_data_dic[portEntry.Key].Add(slaveEntry.Key, new Dictionary<string, VariableData>());
                    foreach (var varEntry in slaveEntry.Value)
                    {
                        var_data_dic[portEntry.Key][slaveEntry.Key].Add(varEntry.Key, varEntry.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the port or the node's slave has no dictionary, so callers can test
        /// before calling DeleteVarFromDic.
        /// </summary>
        public bool VarContains(ushort portId, string varName, ref SlaveNode slaveNode)
        {
            if (var_data_dic.ContainsKey(portId))
            {
                if (var_data_dic[portId].ContainsKey(slaveNode.SlaveID))
                {
                    return var_data_dic[portId][slaveNode.SlaveID].ContainsKey(varName);
                }
            }
            return false;
        }

        /// <summary>
        /// The port and slave must exist, since they are indexed directly. Only the name is
        /// removed, and binds are left in place.
        /// </summary>
        public bool DeleteVarFromDic(ushort portId, string varName, ref SlaveNode slaveNode)
        {
            if (var_data_dic[portId][slaveNode.SlaveID].ContainsKey(varName))
            {
                var_data_dic[portId][slaveNode.SlaveID].Remove(varName);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Port 0 routes to the local group. Otherwise the port, slave and parent must all exist.
        /// </summary>
        public void AddSubVarToDic(ushort portId, ushort slaveId, string parentVarName, ref SubVariableData subVar)
        {
            if (portId == 0) AddLocalSubVar(parentVarName, ref subVar);
            else var_data_dic[portId][slaveId][parentVarName].AddSubData(ref subVar);
        }

        /// <summary>
        /// Adds or removes one logic process and keeps its target and condition variable binds in
        /// step. Removal happens only when the ID is present and add is false; addition only when
        /// it is absent and add is true. Other calls do nothing. Bind updates go through the
        /// editor's shared NodeHost rather than through this instance.
        /// </summary>
        public void UpdatLPDic(ref LogicProcessDataStruct data, bool add)
        {
            int id = data.ID;
            if (lp_data_dic.ContainsKey(id))
            {
                if (!add)
                {
                    if (!data.TargetVarInfo.IsEmpty) ModbusEditor.scriptTree.nodeHost.RemoveLpVarBind(data.TargetVarInfo, id);
                    if (!data.CondVarInfo.IsEmpty) ModbusEditor.scriptTree.nodeHost.RemoveLpVarBind(data.CondVarInfo, id);

                    lp_data_dic.Remove(id);
                }
            }
            else
            {
                if (add)
                {
                    if (!data.TargetVarInfo.IsEmpty) ModbusEditor.scriptTree.nodeHost.AddLpVarBind(data.TargetVarInfo, id);
                    if (!data.CondVarInfo.IsEmpty) ModbusEditor.scriptTree.nodeHost.AddLpVarBind(data.CondVarInfo, id);

                    lp_data_dic.Add(id, data);
                }
            }
        }

        /// <summary>
        /// Replaces existing IDs and adds new ones without touching variable binds, unlike
        /// UpdatLPDic with its add flag.
        /// </summary>
        public void AddLps(ref List<LogicProcessDataStruct> datas)
        {
            for (int index1 = 0; index1 < datas.Count; index1++)
            {
                if (lp_data_dic.ContainsKey(datas[index1].ID)) lp_data_dic[datas[index1].ID] = datas[index1];
                else lp_data_dic.Add(datas[index1].ID, datas[index1]);
            }
        }

        public void UpdatLPDic(ref LogicProcessDataStruct data)
        {
            int id = data.ID;
            if (lp_data_dic.ContainsKey(id))
            {
                lp_data_dic[id] = data;
            }
            else
            {
                lp_data_dic.Add(id, data);
            }
        }

        /// <summary>
        /// Removes a sub-variable by the node's name. A missing port, slave or parent leaves
        /// everything unchanged.
        /// </summary>
        public void DeleteSubVarFormDic(ushort portId, ushort slaveId, string varName, ref SubVariableNode svn)
        {
            if (var_data_dic.ContainsKey(portId))
            {
                if (var_data_dic[portId].ContainsKey(slaveId))
                {
                    if (var_data_dic[portId][slaveId].ContainsKey(varName))
                    {
                        var_data_dic[portId][slaveId][varName].RemoveSubData(svn.VarName);
                    }
                    else { }//the data with specified name is not found.
                }
                else { }
            }
            else { }
        }

        /// <summary>
        /// Removing drops the port with all its slaves and variables. port_data_dic is left alone
        /// and has its own removal method.
        /// </summary>
        public void UpdateDataDictionaryByPortLabel(ushort portId, bool add)
        {
            if (add)
            {
                if (!var_data_dic.ContainsKey(portId)) var_data_dic.Add(portId,
                    new Dictionary<ushort, Dictionary<string, VariableData>>());
            }
            else
            {
                if (var_data_dic.ContainsKey(portId)) var_data_dic.Remove(portId);
            }
        }

        /// <summary>
        /// Adding creates any missing port and slave levels. Removing expects the port to exist and
        /// indexes it directly.
        /// </summary>
        public void UpdateDataDictionaryBySlaveID(ushort portId,  ushort slaveId, bool add)
        {
            object obj = new object();
            lock (obj)
            {
                if (add)
                {
                    if (!var_data_dic.ContainsKey(portId)) var_data_dic.Add(portId,
                        new Dictionary<ushort, Dictionary<string, VariableData>>());
                    if (!var_data_dic[portId].ContainsKey(slaveId)) var_data_dic[portId].Add(slaveId,
                        new Dictionary<string, VariableData>());
                }
                else
                {
                    if (var_data_dic[portId].ContainsKey(slaveId)) var_data_dic[portId].Remove(slaveId);
                }
            }
        }

        /// <summary>
        /// Replaces any existing protocol entry, so the last one stored for a port wins.
        /// </summary>
        public void AddProtocolDataToDic(ushort portID, ref ProtocolDataStruct dataStruct)
        {
            if (port_data_dic.ContainsKey(portID))
                port_data_dic[portID] = dataStruct;
            else
                port_data_dic.Add(portID, dataStruct);
        }

        public void RemoveProtocolDataFromDic(ushort portId)
        {
            if (port_data_dic.ContainsKey(portId)) port_data_dic.Remove(portId);
        }

        /// <summary>
        /// Returns the widget for a port variable and caches it in the tree node's Tag, so later
        /// calls reuse it. Node text is synced only when a new widget is made, but UpdateProperty
        /// runs on every call. The port and slave must exist, and the result is null when the name
        /// is missing.
        /// </summary>
        public VariableWidget CheckAndGetVariableWidget(ushort portId, ushort slaveId, ref VariableNode vn)
        {
            VariableWidget vw = null;
            if (var_data_dic[portId][slaveId].ContainsKey(vn.VarName))
            {
                if (vn.Tag == null || !(vn.Tag is VariableWidget))
                {
                    VariableData vdeo = var_data_dic[portId][slaveId][vn.VarName];

                    string text = vdeo.GetNodeText();
                    if (vn.Text != text) vn.Text = text;

                    vw = new VariableWidget(ref vdeo);
                    if (vw != null)
                        vn.Tag = vw;
                }
                else
                {
                    vw = vn.Tag as VariableWidget;
                }
            }

            if (vw != null)
            {
                vw.UpdateProperty();
            }

            return vw;
        }

        /// <summary>
        /// Local counterpart of CheckAndGetVariableWidget. A null entry in local_data_dic yields
        /// null instead of a widget.
        /// </summary>
        public VariableWidget CheckAndGetLocalVariableWidget(ref VariableNode vn)
        {
            VariableWidget vw = null;
            if (local_data_dic.ContainsKey(vn.VarName))
            {
                if (vn.Tag == null || !(vn.Tag is VariableWidget))
                {
                    VariableData vdeo = local_data_dic[vn.VarName];
                    if (vdeo != null)
                    {
                        string text = vdeo.GetNodeText();
                        if (vn.Text != text) vn.Text = text;

                        vw = new VariableWidget(ref vdeo);
                        if (vw != null)
                            vn.Tag = vw;
                    }
                }
                else
                {
                    vw = vn.Tag as VariableWidget;
                }
            }

            if (vw != null)
            {
                vw.UpdateProperty();
            }

            return vw;
        }
        
        /// <summary>
        /// The parent node must be a VariableNode whose variable exists under this port and slave,
        /// since the lookup indexes it directly. The widget is cached in the node's Tag and
        /// refreshed on each call.
        /// </summary>
        public SubVariableWidget CheckAndGetSubVariableWidget(ushort portId, ushort slaveId, ref SubVariableNode svn)
        {
            if (var_data_dic[portId][slaveId][((VariableNode)svn.Parent).VarName].ContainsSubData(svn.VarName, out SubVariableData svd))
            {
                if (svn.Tag == null || !(svn.Tag is SubVariableWidget))
                {
                    SubVariableWidget svw = new SubVariableWidget(ref svd);
                    if (svw != null)
                    {
                        svn.Tag = svw;
                        svw.UpdateProperty();
                        return svw;
                    }
                }
                else
                {
                    SubVariableWidget svw = svn.Tag as SubVariableWidget;
                    svw.UpdateProperty();
                    return svw;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when the parent local variable or its sub-variable is missing. Otherwise it
        /// behaves like the port version.
        /// </summary>
        public SubVariableWidget CheckAndGetLocalSubVariableWidget(string parentVarName, ref SubVariableNode svn)
        {
            if (local_data_dic.ContainsKey(parentVarName) && 
                local_data_dic[parentVarName].ContainsSubData(svn.VarName, out SubVariableData svd))
            {
                if (svn.Tag == null || !(svn.Tag is SubVariableWidget))
                {
                    SubVariableWidget svw = new SubVariableWidget(ref svd);
                    if (svw != null)
                    {
                        svn.Tag = svw;
                        svw.UpdateProperty();
                        return svw;
                    }
                }
                else
                {
                    SubVariableWidget svw = svn.Tag as SubVariableWidget;
                    svw.UpdateProperty();
                    return svw;
                }
            }
            return null;
        }

        /// <summary>
        /// Widgets come from ScriptTreeView.CreateLogicProcessWidget and are cached in the node's
        /// Tag. Null comes back when the ID is unknown or no widget is created for that data.
        /// </summary>
        public LogicProcess_Usage CheckAndGetLPWidget(ref LogicProcessNode lpn)
        {
            LogicProcess_Usage lpw = null;

            var tkey = lpn.LpID;
            if (lp_data_dic.ContainsKey(tkey))
            {
                LogicProcessDataStruct data = lp_data_dic[tkey];
                if (lpn.Tag == null || !(lpn.Tag is LogicProcess_Usage))
                {
                    lpw = ScriptTreeView.CreateLogicProcessWidget(ref data);
                    if (lpw != null)
                    {
                        lpn.Tag = lpw;
                        lpw.UpdateProperty();
                        return lpw;
                    }
                }
                else
                {
                    lpw = lpn.Tag as LogicProcess_Usage;
                    lpw.UpdateProperty();

                    return lpw;
                } 
            }
            return lpw;
        }

        /// <summary>
        /// Despite its name, this overload returns the protocol widget for a port node and caches
        /// it in the Tag like the others.
        /// </summary>
        public ProtocolWidget CheckAndGetLPWidget(ref PortNode pn)
        {
            ProtocolWidget pw = null;

            if (port_data_dic.ContainsKey(pn.PortID))
            {
                ProtocolDataStruct data = port_data_dic[pn.PortID];
                if (pn.Tag == null || !(pn.Tag is ProtocolWidget))
                {
                    pw = new ProtocolWidget(ref data);
                    if (pw != null)
                    {
                        pn.Tag = pw;
                        pw.UpdateProperty();
                        return pw;
                    }
                }
                else
                {
                    pw = pn.Tag as ProtocolWidget;
                    pw.UpdateProperty();
                    return pw;
                }
            }
            return pw;
        }

        /// <summary>
        /// Writes nothing at all when there are no ports, local variables included. Otherwise
        /// locals go under a LocalWidgets element, then each port under protocolWidget with its
        /// slaves as slaveWidget children. A port without protocol settings gets a bare
        /// protocolWidget element carrying only its PortID.
        /// </summary>
        public void WiretXmlNode_port(XmlNode parentNode, ref XmlDocument xd)
        {
            if ( var_data_dic.Count > 0)
            {
                XmlNode localWidgetsXmlNode = xd.CreateElement("LocalWidgets");
                foreach (var item in local_data_dic)
                {
                    item.Value.SaveAsXmlNode(ref localWidgetsXmlNode, ref xd);
                }
                parentNode.AppendChild(localWidgetsXmlNode);

                foreach (var portEntry in var_data_dic)
                {
                    XmlNode protNode;
                    if (port_data_dic.ContainsKey(portEntry.Key))
                        protNode = port_data_dic[portEntry.Key].ToXmlNode("protocolWidget", ref xd);
                    else
                    {
                        XmlAttribute attrPid = xd.CreateAttribute("PortID");
                        attrPid.Value = portEntry.Key.ToString();
                        protNode = xd.CreateElement("protocolWidget");
                        protNode.Attributes.Append(attrPid);
                    }

                    parentNode.AppendChild(protNode);

                    foreach (var slaveEntry in portEntry.Value)
                    {
                        XmlAttribute attrSid = xd.CreateAttribute("slaveID");
                        attrSid.Value = slaveEntry.Key.ToString();
                        XmlNode slaveNode = xd.CreateElement("slaveWidget");
                        slaveNode.Attributes.Append(attrSid);

                        foreach (var varEntry in slaveEntry.Value)
                        {
                            varEntry.Value.SaveAsXmlNode(ref slaveNode, ref xd);
                        }

                        protNode.AppendChild(slaveNode);
                    }

                }
            }
        }

        /// <summary>
        /// One LogicProcessWidget element per entry, in the current lp_data_dic order.
        /// </summary>
        public void WiretXmlNode_instructs(XmlNode parentNode, ref XmlDocument xd)
        {
            foreach (var lp in lp_data_dic)
            {
                parentNode.AppendChild(lp.Value.ToXmlNode("LogicProcessWidget", ref xd));
            }
        }

        /// <summary>
        /// Copies a slave's variables to newSlave through CommonFunctions.Clone and points each
        /// copy's SlaveAddress at newSlave. An existing newSlave dictionary is cleared and
        /// replaced. The source slave must exist.
        /// </summary>
        public void GetVarsClone(ushort port, ushort slave, ushort newSlave)
        {
            var vors = (Dictionary<string, VariableData>)CommonFunctions.Clone(var_data_dic[port][slave]);
            foreach (KeyValuePair<string, VariableData> kv in vors)
            {
                kv.Value.SlaveAddress = newSlave;
            }

            if (var_data_dic[port].ContainsKey(newSlave))
            {
                var_data_dic[port][newSlave].Clear();
                var_data_dic[port][newSlave] = vors;
            }
            else var_data_dic[port].Add(newSlave, vors);
        }

        /// <summary>
        /// Names containing both brackets are left as they are. Otherwise dest_vi is reset from a
        /// VarInfo parsed from the name. A local name clears the sub-variable part. Next, the
        /// parsed port and slave are checked. Failing that, the first port and slave holding the
        /// name is adopted. If the name is found nowhere, dest_vi keeps the parsed values.
        /// </summary>
        public void TryUpdateVarIno(string varName, ref Extension.VarInfo dest_vi)
        {
            if (varName.Contains("[") && varName.Contains("]")) return;

            var temp_vi = new Extension.VarInfo(varName, 1, 1);
            dest_vi.CopyFrom(temp_vi);
            if (local_data_dic.ContainsKey(varName))
            {
                dest_vi.SubVarName = "";
                dest_vi.IsSubVar = false;
            }
            else
            {
                if (var_data_dic.ContainsKey(dest_vi.Port))
                {
                    if (var_data_dic[dest_vi.Port].ContainsKey(dest_vi.Slave))
                    {
                        if (dest_vi.IsSubVar)
                        {
                            if (var_data_dic[dest_vi.Port][dest_vi.Slave].ContainsKey(temp_vi.VarName))
                            {
                                if (var_data_dic[dest_vi.Port][dest_vi.Slave][temp_vi.VarName].ContainsSubVar(temp_vi.SubVarName))
                                {
                                    dest_vi.IsSubVar = true;
                                    return;
                                }
                            }
                        }
                        else
                        {
                            if (var_data_dic[dest_vi.Port][dest_vi.Slave].ContainsKey(temp_vi.VarName))
                            {
                                dest_vi.IsSubVar = false;
                                return;
                            }
                        }
                    }
                }

                // Reached when the parsed port and slave do not hold the name, or lack the
                // sub-variable. The first match in port and slave order wins.
                foreach (var portEntry in var_data_dic)
                {
                    foreach (var slaveEntry in portEntry.Value)
                    {
                        if (slaveEntry.Value.ContainsKey(temp_vi.VarName))
                        {
                            dest_vi.Port = portEntry.Key;
                            dest_vi.Slave = slaveEntry.Key;
                            if (temp_vi.IsSubVar && slaveEntry.Value[temp_vi.VarName].ContainsSubVar(temp_vi.SubVarName)) dest_vi.IsSubVar = true;
                            else
                            {
                                dest_vi.SubVarName = "";
                                dest_vi.IsSubVar = false;
                            }
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records that screen scrId, control ctrId uses the variable or sub-variable vi names. A
        /// missing port, slave or name, and any exception, leave binds unchanged without notice.
        /// </summary>
        public void AddBind(ref Extension.VarInfo targetVarInfo, int scrId, int ctrId)
        {
            try
            {
                if (targetVarInfo.Port == 0)
                {
                    if (local_data_dic.ContainsKey(targetVarInfo.VarName))
                    {
                        if (targetVarInfo.IsSubVar)
                            local_data_dic[targetVarInfo.VarName].TryAddSubVarBind(targetVarInfo.SubVarName, scrId, ctrId);
                        else
                            local_data_dic[targetVarInfo.VarName].AddCtrBind(scrId, ctrId);
                    }
                }
                else
                {
                    if (var_data_dic.ContainsKey(targetVarInfo.Port))
                    {
                        if (var_data_dic[targetVarInfo.Port].ContainsKey(targetVarInfo.Slave))
                        {
                            if (var_data_dic[targetVarInfo.Port][targetVarInfo.Slave].ContainsKey(targetVarInfo.VarName))
                            {
                                if (targetVarInfo.IsSubVar)
                                    var_data_dic[targetVarInfo.Port][targetVarInfo.Slave][targetVarInfo.VarName].
                                        TryAddSubVarBind(targetVarInfo.SubVarName, scrId, ctrId);
                                else
                                    var_data_dic[targetVarInfo.Port][targetVarInfo.Slave][targetVarInfo.VarName].
                                        AddCtrBind(scrId, ctrId);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Skips the change when the info is equal. Otherwise the bind moves from the old variable
        /// to the new one, and the caller's VarInfo is replaced.
        /// </summary>
        public void UpdateControlBind(ref Extension.VarInfo targetVarInfo, Extension.VarInfo newVarInfo, int scrId, int ctrId)
        {
            if (targetVarInfo.IsEqualTo(newVarInfo)) return;

            RemoveBind(targetVarInfo, scrId, ctrId);
            AddBind(ref newVarInfo, scrId, ctrId);
            targetVarInfo = newVarInfo;
        }

        /// <summary>
        /// A local name only gains the bind, and destVarInfo is left as it was. Otherwise "var/sub"
        /// is split on '/'. Example: "Speed/Low" gives var Speed and sub Low. The first port and
        /// slave holding the var are used. If none holds it, the first port key (or 0) and slave 1
        /// are used, and the bind is moved there.
        /// </summary>
        public void TryUpdateControlBind(string varName, ref Extension.VarInfo destVarInfo, int scrId, int ctrId)
        {
            if (local_data_dic.ContainsKey(varName))
            {
                local_data_dic[varName].AddCtrBind(scrId, ctrId);
            }
            else
            {
                var ids = var_data_dic.Keys.ToList();
                ushort port = (ushort)(ids.Count > 0 ? ids[0] : 0), slave = 1;
                bool find = false;
                string subVarName = "";

                if (varName.Contains("/"))
                {
                    var temp_vn = varName.Split('/');
                    varName = temp_vn[0];
                    subVarName = temp_vn[1];
                    find = true;
                }

                bool located = false;
                foreach (var portEntry in var_data_dic)
                {
                    foreach (var slaveEntry in portEntry.Value)
                    {
                        if (slaveEntry.Value.ContainsKey(varName))
                        {
                            port = portEntry.Key;
                            slave = slaveEntry.Key;
                            located = true;
                            break;
                        }
                    }
                    if (located) break;
                }

                var newTorgetVarInfo = new Extension.VarInfo
                {
                    VarName = varName,
                    Port = port,
                    Slave = slave,
                };

                if (find)
                {
                    newTorgetVarInfo.IsSubVar = true;
                    newTorgetVarInfo.SubVarName = subVarName;
                }
                else
                {
                    newTorgetVarInfo.IsSubVar = false; 
                }

                UpdateControlBind(ref destVarInfo, newTorgetVarInfo, scrId, ctrId);
            }
        }

        /// <summary>
        /// Mirror of AddBind. Missing entries are ignored, but there is no exception guard here.
        /// </summary>
        public void RemoveBind(Extension.VarInfo vi, int scrId, int ctrId)
        {
            if (vi.Port == 0)
            {
                if (local_data_dic.ContainsKey(vi.VarName))
                {
                    if (vi.IsSubVar) local_data_dic[vi.VarName].TryRemoveSubVarCtrBind(vi.SubVarName, scrId, ctrId);
                    else local_data_dic[vi.VarName].RemoveCtrBind(scrId, ctrId);
                }
            }
            else
            {
                if (var_data_dic.ContainsKey(vi.Port))
                {
                    if (var_data_dic[vi.Port].ContainsKey(vi.Slave))
                    {
                        if (var_data_dic[vi.Port][vi.Slave].ContainsKey(vi.VarName))
                        {
                            if (vi.IsSubVar) var_data_dic[vi.Port][vi.Slave][vi.VarName].TryRemoveSubVarCtrBind(vi.SubVarName, scrId, ctrId);
                            else var_data_dic[vi.Port][vi.Slave][vi.VarName].RemoveCtrBind(scrId, ctrId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spreads screen binds found by each logic process onto variables. lp_cats must be built
        /// first, because a null slot would throw.
        /// </summary>
        public void CheckSrcBindsByLp()
        {
            foreach (var item in lp_cats)
            {
                foreach (LogicProcessDataStruct _lp in item)
                {
                    _lp.CheckScrBindByVarInfo(out Dictionary<Extension.VarInfo, List<Extension.VarInfo>> incAddBinds, out List<Extension.BindScrVarInfo> incNewBinds);

                    foreach (var bind in incAddBinds)
                    {
                        AddScrBind(bind.Key, bind.Value);
                    }

                    foreach (var bind in incNewBinds)
                    {
                        AddScrBind(bind);
                    }
                }
            }
        }
        /// <summary>
        /// Only port variables are searched, so a bind naming a local variable is dropped.
        /// </summary>
        public void AddScrBind(Extension.BindScrVarInfo vi)
        {
            if (var_data_dic.ContainsKey(vi.Port))
            {
                if (var_data_dic[vi.Port].ContainsKey(vi.Slave))
                {
                    if (var_data_dic[vi.Port][vi.Slave].ContainsKey(vi.varName))
                    {
                        var_data_dic[vi.Port][vi.Slave][vi.varName].TryAddBind(vi.screen);
                    }
                }
            }
        }

        /// <summary>
        /// Copies every control bound to vi's variable onto each listed variable that exists.
        /// Nothing happens if vi's own variable is not found.
        /// </summary>
        public void AddScrBind(Extension.VarInfo vi, List<Extension.VarInfo> list)
        {
            VariableData vd = null;

            if (var_data_dic.ContainsKey(vi.Port))
            {
                if (var_data_dic[vi.Port].ContainsKey(vi.Slave))
                {
                    if (var_data_dic[vi.Port][vi.Slave].ContainsKey(vi.VarName))
                    {
                        vd = var_data_dic[vi.Port][vi.Slave][vi.VarName];
                    }
                }
            }

            if (vd != null)
            {
                foreach (var item in list)
                {
                    if (var_data_dic.ContainsKey(item.Port))
                    {
                        if (var_data_dic[item.Port].ContainsKey(item.Slave))
                        {
                            if (var_data_dic[item.Port][item.Slave].ContainsKey(item.VarName))
                            {
                                var_data_dic[item.Port][item.Slave][item.VarName].AddBindCtrs(vd.GetBindCtrs());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Normalises vi to where its name actually lives. A local gets port and slave 0. Otherwise
        /// the first port and slave holding the name are used. The sub part is cleared when that
        /// variable does not contain it. A name found nowhere leaves vi untouched.
        /// </summary>
        public void CheckControlBindVarInfo(ref Extension.VarInfo vi)
        {
            if (local_data_dic.ContainsKey(vi.VarName))
            {
                if(vi.IsSubVar && !local_data_dic[vi.VarName].Contais(vi.SubVarName))
                {
                    vi.IsSubVar = false; vi.SubVarName = "";
                }
                vi.Port = 0; vi.Slave = 0;
            }
            else
            {
                foreach (var portEntry in var_data_dic)
                {
                    foreach (var slaveEntry in portEntry.Value)
                    {
                        if (slaveEntry.Value.ContainsKey(vi.VarName))
                        {
                            if (!slaveEntry.Value[vi.VarName].Contais(vi.SubVarName))
                            {
                                vi.IsSubVar = false; vi.SubVarName = "";
                            }
                            vi.Port = portEntry.Key;
                            vi.Slave = slaveEntry.Key;

                            return;
                        }
                    }
                }
            }
        }

        public void CheckLpVarBind()
        {
            foreach (var item in lp_data_dic)
            {
                item.Value.CheckLpVarBind();
            }
        }

        /// <summary>
        /// An unparseable or empty string adds no bind.
        /// </summary>
        public void UpdateLpVarBind(string varStr, int lpId)
        {
            var vi = Extension.VarInfo.GetVarInfo(varStr);
            if (vi.IsEmpty) return;
            AddLpVarBind(vi, lpId);
        }

        /// <summary>
        /// Reverses AddLpVarBind for the same VarInfo. Missing levels are ignored.
        /// </summary>
        public void RemoveLpVarBind(Extension.VarInfo vi, int lpId)
        {
            if (vi.Port == 0)
            {
                if (local_data_dic.ContainsKey(vi.VarName))
                {
                    if (vi.IsSubVar)
                    {
                        local_data_dic[vi.VarName].TryRemoveLpVarBind(vi.SubVarName, lpId);
                    }
                    else
                    {
                        local_data_dic[vi.VarName].RemoveLpBind(lpId);
                    }
                }
            }
            else
            {
                if (var_data_dic.ContainsKey(vi.Port))
                {
                    if (var_data_dic[vi.Port].ContainsKey(vi.Slave))
                    {
                        if (var_data_dic[vi.Port][vi.Slave].ContainsKey(vi.VarName))
                        {
                            if (vi.IsSubVar)
                            {
                                var_data_dic[vi.Port][vi.Slave][vi.VarName].TryRemoveLpVarBind(vi.SubVarName, lpId);
                            }
                            else
                            {
                                var_data_dic[vi.Port][vi.Slave][vi.VarName].RemoveLpBind(lpId);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records lpId on the variable, or on its sub-variable when vi names one, so renames and
        /// slave changes can reach the logic process later.
        /// </summary>
        public void AddLpVarBind(Extension.VarInfo vi, int lpId)
        {
            if (vi.Port == 0)
            {
                if (local_data_dic.ContainsKey(vi.VarName))
                {
                    if (vi.IsSubVar)
                    {
                        local_data_dic[vi.VarName].TryAddLpVarBind(vi.SubVarName, lpId);
                    }
                    else
                    {
                        local_data_dic[vi.VarName].AddLpBind(lpId);
                    }
                }
            }
            else
            {
                if (var_data_dic.ContainsKey(vi.Port))
                {
                    if (var_data_dic[vi.Port].ContainsKey(vi.Slave))
                    {
                        if (var_data_dic[vi.Port][vi.Slave].ContainsKey(vi.VarName))
                        {
                            if (vi.IsSubVar)
                            {
                                var_data_dic[vi.Port][vi.Slave][vi.VarName].TryAddLpVarBind(vi.SubVarName, lpId);
                            }
                            else
                            {
                                var_data_dic[vi.Port][vi.Slave][vi.VarName].AddLpBind(lpId);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Either side may be empty, so this also serves a pure add or a pure removal.
        /// </summary>
        public void UpdateLpVarBind(Extension.VarInfo old_info, Extension.VarInfo new_info, int lpId)
        {
            if (!old_info.IsEmpty) RemoveLpVarBind(old_info, lpId);
            if (!new_info.IsEmpty) AddLpVarBind(new_info, lpId);
        }

        /// <summary>
        /// Swaps both the variables and the protocol settings of two ports. When only one side has
        /// data, it moves to the other id. Example: port 1 with data and an empty port 2 leaves the
        /// data under 2 and nothing under 1. Ids stored inside the moved objects are not changed
        /// here.
        /// </summary>
        public void SwitchPortNodes(ushort sourcePort, ushort targetPort)
        {
            if (var_data_dic.ContainsKey(sourcePort))
            {
                var srcvs = var_data_dic[sourcePort];

                if (var_data_dic.ContainsKey(targetPort))
                {
                    var desvs = var_data_dic[targetPort];

                    var_data_dic.Remove(sourcePort);
                    var_data_dic[targetPort] = srcvs;

                    var_data_dic.Add(sourcePort, desvs);
                }
                else
                {
                    var_data_dic.Remove(sourcePort);
                    var_data_dic.Add(targetPort, srcvs);
                }
            }
            else
            {
                if (var_data_dic.ContainsKey(targetPort))
                {
                    var desvs = var_data_dic[targetPort];

                    var_data_dic.Remove(targetPort);
                    var_data_dic.Add(sourcePort, desvs);
                }
            }

            if (port_data_dic.ContainsKey(sourcePort))
            {
                var src = port_data_dic[sourcePort];

                if (port_data_dic.ContainsKey(targetPort))
                {
                    var des = port_data_dic[targetPort];

                    port_data_dic.Remove(sourcePort);
                    port_data_dic[targetPort] = src;

                    port_data_dic.Add(sourcePort, des);
                }
                else
                {
                    port_data_dic.Remove(sourcePort);
                    port_data_dic.Add(targetPort, src);
                }
            }
            else
            {
                if (port_data_dic.ContainsKey(targetPort))
                {
                    var des = port_data_dic[targetPort];

                    port_data_dic.Remove(targetPort);
                    port_data_dic.Add(sourcePort, des);
                }
            }
        }
        
        /// <summary>
        /// Renames a variable only when its old key exists and newName is free in the same group.
        /// Locals are picked by IsLocalVar, not by port. After the move it updates VariableName and
        /// renames the reference in every bound logic process that still exists. The returned IDs
        /// are those processes, and the list is empty when no rename happened.
        /// </summary>
        public List<int> Rename_varData(ref VariableData vd, string newName, ushort port, ushort slave)
        {
            bool rename_done = false;
            var idsToRename = new List<int>();
            if (vd.IsLocalVar)
            {
                if (local_data_dic.ContainsKey(vd.VariableName) && !local_data_dic.ContainsKey(newName))
                {
                    if (local_data_dic.Remove(vd.VariableName))
                    {
                        local_data_dic.Add(newName, vd);
                        rename_done = true;
                    }
                }
            }
            else
            {
                if (var_data_dic.ContainsKey(port))
                {
                    if (var_data_dic[port].ContainsKey(slave))
                    {
                        if (!var_data_dic[port][slave].ContainsKey(newName))
                        {
                            if (var_data_dic[port][slave].ContainsKey(vd.VariableName))
                            {
                                if (var_data_dic[port][slave].Remove(vd.VariableName))
                                {
                                    var_data_dic[port][slave].Add(newName, vd);
                                    rename_done = true;
                                }
                            }
                        }
                    }
                }
            }

            if (rename_done)
            {
                string oldName = vd.VariableName;
                vd.VariableName = newName;
                foreach (var item in vd.GetLpBinds())
                {
                    if (lp_data_dic.ContainsKey(item))
                    {
                        lp_data_dic[item].Rename(oldName, newName, false);
                        idsToRename.Add(item);
                    }
                }
            }

            return idsToRename;
        }        
        
        /// <summary>
        /// Same rule for sub-variables: the parent must exist and must not already contain newName.
        /// Bound logic processes are renamed with the sub-variable flag set.
        /// </summary>
        public List<int> Rename_subVarData(ref SubVariableData svd, string parentName, string newName, ushort port, ushort slave)
        {
            bool rename_done = false;
            List<int> idsToRename = new List<int>();
            if (port == 0)
            {
                if (local_data_dic.ContainsKey(parentName) && !local_data_dic[parentName].Contais(newName))
                {
                    local_data_dic[parentName].Rename_subVar(svd.VariableName, newName);
                    rename_done = true;
                }
            }
            else
            {
                if (var_data_dic.ContainsKey(port))
                {
                    if (var_data_dic[port].ContainsKey(slave))
                    {
                        if (var_data_dic[port][slave].ContainsKey(parentName))
                        {
                            if (!var_data_dic[port][slave][parentName].Contais(newName))
                            {
                                var_data_dic[port][slave][parentName].Rename_subVar(svd.VariableName, newName);
                                rename_done = true;
                            }
                        }
                    }
                }
            }

            if (rename_done)
            {
                string oldName = svd.VariableName;
                svd.VariableName = newName;
                foreach (var item in svd.GetLpBinds())
                {
                    if (lp_data_dic.ContainsKey(item))
                    {
                        lp_data_dic[item].Rename(oldName, newName, true);
                        idsToRename.Add(item);
                    }
                }
            }

            return idsToRename;
        }

        /// <summary>
        /// Rebuilds var_data_dic in ascending port and slave order, with each slave's variables
        /// ordered by type index and then address. Example: a coil at 5 and a holding register at 1
        /// keep that order, because the coil's type index is lower.
        /// </summary>
        public void VarStuctsSort()
        {
            if (var_data_dic.Count > 0)
            {
                var new_vards_dic = new Dictionary<ushort, Dictionary<ushort, Dictionary<string, VariableData>>>();

                List<ushort> inids;//internal id list.
                var ids = var_data_dic.Keys.ToList();
                ids.Sort();

                foreach (var id in ids)
                {
                    new_vards_dic.Add(id, new Dictionary<ushort, Dictionary<string, VariableData>>());
                    inids = var_data_dic[id].Keys.ToList();
                    inids.Sort();

                    foreach (var slaveId in inids)
                    {
                        new_vards_dic[id].Add(slaveId, var_data_dic[id][slaveId].OrderBy(o => o.Value.VarTypeIndex)
                        .ThenBy(o => o.Value.VariableAddress).ToDictionary(o => o.Key, o => o.Value));
                    }
                }

                var_data_dic.Clear();
                var_data_dic = new_vards_dic;
            }
        }

        /// <summary>
        /// Ignored when the parent local variable is missing. Otherwise the parent reorders its two
        /// sub-variables.
        /// </summary>
        public void SwitchSubVar_local(string parentName, string destVarName, string targetVarName)
        {
            if (local_data_dic.ContainsKey(parentName))
            {
                local_data_dic[parentName].SwitchSubVarPos(destVarName, targetVarName);
            }
        }

        /// <summary>
        /// Moves a variable between slaves, renaming its key; port 0 is the local group, kept in
        /// local_data_dic.
        /// </summary>
        public void SwitchVar(ushort sourcePort, ushort sourceSlave, string oldVarName, ushort targetPort,
            ushort targetSlave, string newVarName)
        {
            // Port 0 takes variables from the local group. For other ports the source is null when
            // the port or slave is missing, and the move is skipped.
            var src_s_dic = sourcePort == 0 ? local_data_dic : null;
            if (sourcePort != 0 && var_data_dic.ContainsKey(sourcePort))
            {
                if (var_data_dic[sourcePort].ContainsKey(sourceSlave))
                {
                    src_s_dic = var_data_dic[sourcePort][sourceSlave];
                }
            }
            if (src_s_dic != null && src_s_dic.ContainsKey(oldVarName))
            {
                // Target containers are created even if the move is then skipped because
                // newVarName is taken.
                if (targetPort != 0)
                {
                    if (!var_data_dic.ContainsKey(targetPort))
                        var_data_dic.Add(targetPort,
                            new Dictionary<ushort, Dictionary<string, VariableData>>());
                    if (!var_data_dic[targetPort].ContainsKey(targetSlave))
                        var_data_dic[targetPort].Add(targetSlave,
                            new Dictionary<string, VariableData>());
                }

                var des_s_dic = targetPort == 0 ? local_data_dic : var_data_dic[targetPort][targetSlave];
                // A name clash at the target leaves the variable in its source group under its old
                // name.
                if (!des_s_dic.ContainsKey(newVarName))
                {
                    VariableData vds = src_s_dic[oldVarName];
                    src_s_dic.Remove(oldVarName);
                    des_s_dic.Add(newVarName, vds);

                    // SlaveAddress follows the move only for port targets; a variable moved into
                    // the local group keeps its old value.
                    if (targetPort != 0 && vds.SlaveAddress != targetSlave) vds.SlaveAddress = targetSlave;
                }
            }
        }
        /// <summary>
        /// Adds each port of second that first lacks. Ports already in first keep their slaves
        /// untouched, with no slave-level merge. first is changed in place and returned, and a null
        /// first becomes a new empty dictionary.
        /// </summary>
        public Dictionary<ushort, Dictionary<ushort, List<VariableData>[]>> MergeDictionary(
            Dictionary<ushort, Dictionary<ushort, List<VariableData>[]>> first,
            Dictionary<ushort, Dictionary<ushort, List<VariableData>[]>> second)
        {
            if (first == null) first = new Dictionary<ushort, Dictionary<ushort, List<VariableData>[]>>();

            if (second == null) return first;

            foreach (var key in second.Keys)
            {
                if (!first.ContainsKey(key))
                    first.Add(key, second[key]);
            }

            return first;
        }

        /// <summary>
        /// Reorders the requested group before returning it, locals by name and port groups by
        /// address, and stores the reordered copy back. A missing port or slave returns null.
        /// </summary>
        public Dictionary<string, VariableData> GetGroupVars(ushort port, ushort slave)
        {
            if (port == 0)
            {
                local_data_dic = local_data_dic.OrderBy(k => k.Key).ToDictionary(k => k.Key, k => k.Value);
                return local_data_dic;
            }

            if (var_data_dic.ContainsKey(port))
            {
                if (var_data_dic[port].ContainsKey(slave))
                {
                    var_data_dic[port][slave] = var_data_dic[port][slave].OrderBy(k => k.Value.VariableAddress).ToDictionary(k => k.Key, k => k.Value);
                    return var_data_dic[port][slave];
                }
            }
            return null;
        }

        /// <summary>
        /// True only when there are no local variables and no port entries at all. A port with no
        /// slaves still counts as non-empty.
        /// </summary>
        public bool NameLibIsEmpty()
        {
            return (local_data_dic.Count < 1 && var_data_dic.Count < 1);
        }
    }
}
