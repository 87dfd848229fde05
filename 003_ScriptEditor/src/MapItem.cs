/*
 * Writes a nested binary map of ports, screens, slaves and variable types through a BinaryWriter.
 * Each container class keeps a counter that AddItem raises together with its child list, plus an
 * offset given at construction that is written as stored and never computed here. WriteHead emits
 * the container's own 12-byte record, and Write emits every child head and then every child body.
 * GetSize returns the bytes Write would emit. A container with no children writes nothing and
 * reports 0. PortData and SlaveData form a separate path: variable lists are packed into bytes
 * when a SlaveData is built, and PortData writes the port and slave count, then every slave head,
 * then every slave's bytes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Extension;

namespace ScriptEditor
{
    /// <summary>
    /// Screen-level entry that groups SlaveMapItem children under a screen id; its head holds the
    /// screen id, the child count and the stored offset.
    /// </summary>
    public class LayerVarMapItem
    {
        protected int screenId;
        /// <summary>
        /// AddItem keeps this equal to list.Count, and Write indexes list up to this value.
        /// </summary>
        protected uint slaveItemCount;
        protected uint slaveDataOffset;
        protected List<SlaveMapItem> list = new List<SlaveMapItem>();

        public LayerVarMapItem(int scrId, uint offset)
        {
            this.screenId = scrId;
            this.slaveDataOffset = offset;
        }

        /// <summary>
        /// 设备写入
        /// </summary>
        /// <param name="item"></param>
        public void AddItem(SlaveMapItem item)
        {
            this.slaveItemCount++;
            this.list.Add(item);
        }

        /// <summary>
        /// Counts 12 bytes per child head, since SlaveMapItem.WriteHead writes three 4-byte values,
        /// plus each child's own size; its own head is not included. For example, two slaves of
        /// size 40 and 64 give 2*12+40+64 = 128.
        /// </summary>
        public uint GetSize()
        {
            if (slaveItemCount != 0)
            {
                uint size = slaveItemCount * 12;
                foreach (var item in list)
                {
                    size += item.GetSize();
                }
                return size;
            }
            else
                return 0;
        }

        /// <summary>
        /// Writes 12 bytes, or nothing when there are no children, which matches GetSize returning
        /// 0.
        /// </summary>
        public void WriteHead(ref BinaryWriter bw)
        {
            if (slaveItemCount != 0)
            {
                // LayerHead
                bw.Write(screenId);
                bw.Write(slaveItemCount);
                bw.Write(slaveDataOffset);
            }
        }

        /// <summary>
        /// Child heads go out first as one run of 12-byte records, then the child bodies in the
        /// same order, so the i-th head matches the i-th body.
        /// </summary>
        public void Write(ref BinaryWriter bw)
        {
            if (slaveItemCount != 0)
            {
                // LayerHead
                for (int i = 0; i < slaveItemCount; i++)
                {
                    list[i].WriteHead(ref bw);
                }

                // LayerData
                for (int i = 0; i < slaveItemCount; i++)
                {
                    list[i].Write(ref bw);
                }
            }
        }
    }

    /// <summary>
    /// Port holding a fixed number of SlaveData slots; the array is sized from count and filled by
    /// the caller through the public data field.
    /// </summary>
    public struct PortData
    {
        private ushort port;
        private int slaveCount;
        public SlaveData[] data;

        public PortData(ushort portId, int count)
        {
            this.port = portId;
            this.slaveCount = count;
            this.data = new SlaveData[count];
        }

        /// <summary>
        /// 获得Port下的数据量
        /// </summary>
        /// <returns></returns>
        public uint GetSize()
        {
            // The size is 8 bytes for the port number and slave count that Write puts first, plus
            // each slave's size. A default PortData has a null array and reports 0.
            uint size = 0;
            if (data != null)
            {
                // Port下的数据量 = 处理具体内容的数据量 + (Port编号:int + 挂载设备数量:int)
                size += sizeof(int) + sizeof(int);
                foreach (var item in this.data)
                {
                    size += item.GetSize();
                }
            }
            return size;
        }

        /// <summary>
        /// 写入端口数据
        /// </summary>
        /// <param name="bw"></param>
        public void Write(ref BinaryWriter bw)
        {
            // Because port is a ushort, port - 1 is computed as an int and written as 4 bytes;
            // port 1 is stored as 0.
            bw.Write(port - 1);
            bw.Write(slaveCount);
            // Loops run to slaveCount, which the constructor set equal to the array length.
            for (int i = 0; i < slaveCount; i++)
            {
                this.data[i].WriteHead(ref bw);
            }
            for (int i = 0; i < slaveCount; i++)
            {
                this.data[i].WriteData(ref bw);
            }
        }
    }

    /// <summary>
    /// Port-level container whose children are LayerVarMapItem entries.
    /// </summary>
    public class PortMapItem
    {
        protected UInt32 portIndex = 0;
        protected UInt32 scrItemCount = 0;
        protected UInt32 scrDataOffset = 0;
        protected List<LayerVarMapItem> list = new List<LayerVarMapItem>();

        public PortMapItem(ushort port, List<LayerVarMapItem> listIn, uint offset)
        {
            // Stores a 0-based index, so port 3 becomes 2.
            portIndex = (uint)(port - 1);
            this.list = listIn;
            // The supplied list object is kept, not a new one, so later AddItem calls grow the
            // caller's list and this count together.
            scrItemCount = (listIn == null ? (uint)0 : (uint)listIn.Count);
            scrDataOffset = offset;

        }

        /// <summary>
        /// 设备写入
        /// </summary>
        /// <param name="item"></param>
        public void AddItem(LayerVarMapItem item)
        {
            this.scrItemCount++;
            this.list.Add(item);
        }

        public UInt32 GetSize()
        {
            if (scrItemCount != 0)
            {
                // Counts 12 bytes per LayerVarMapItem head plus each layer's own size.
                UInt32 size = scrItemCount * 12;
                foreach (var item in list)
                {
                    size += item.GetSize();
                }
                return size;
            }
            else
                return 0;
        }

        public void WriteHead(ref BinaryWriter bw)
        {
            if (scrItemCount != 0)
            {
                // Casting to Int32 writes the same 4 bytes as the uint value.
                bw.Write((Int32)portIndex);
                bw.Write(scrItemCount);
                bw.Write(scrDataOffset);
            }
        }

        public void Write(ref BinaryWriter bw)
        {
            if (scrItemCount != 0)
            {
                // PortHead
                for (int i = 0; i < scrItemCount; i++)
                {
                    list[i].WriteHead(ref bw);
                }

                // PortData
                for (int i = 0; i < scrItemCount; i++)
                {
                    list[i].Write(ref bw);
                }
            }
        }
    }

    /// <summary>
    /// Same port record as PortMapItem, but its children are SlaveMapItem entries directly, with no
    /// screen level between.
    /// </summary>
    public class PortMapItem2
    {
        protected UInt32 portIndex = 0;
        protected UInt32 slaveItemCount = 0;
        protected UInt32 slaveDataOffset = 0;
        protected List<SlaveMapItem> list = new List<SlaveMapItem>();
        
        public PortMapItem2(ushort port_num, uint offset)
        {
            // A ushort minus 1u is computed as a uint, so port 1 gives index 0.
            portIndex = port_num - 1u;
            slaveItemCount = 0;
            slaveDataOffset = offset;
        }

        /// <summary>
        /// 设备写入
        /// </summary>
        /// <param name="item"></param>
        public void AddItem(SlaveMapItem item)
        {
            this.slaveItemCount++;
            this.list.Add(item);
        }

        public UInt32 GetSize()
        {
            if (slaveItemCount != 0)
            {
                UInt32 size = slaveItemCount * 12;
                foreach (var item in list)
                {
                    size += item.GetSize();
                }
                return size;
            }
            else
                return 0;
        }

        public void WriteHead(ref BinaryWriter bw)
        {
            if (slaveItemCount != 0)
            {
                // PortHead
                bw.Write(portIndex);
                bw.Write(slaveItemCount);
                bw.Write(slaveDataOffset);
            }
        }

        public void Write(ref BinaryWriter bw)
        {
            if (slaveItemCount != 0)
            {
                // PortHead
                for (int i = 0; i < slaveItemCount; i++)
                {
                    list[i].WriteHead(ref bw);
                }

                // PortData
                for (int i = 0; i < slaveItemCount; i++)
                {
                    list[i].Write(ref bw);
                }
            }
        }
    }

    /// <summary>
    /// SlaveHeadItem列表
    /// </summary>
    public struct SlaveData
    {
        private ushort slaveIndex;
        /// <summary>
        /// dataSize and varTypeCount are fixed when the constructor packs the data, and WriteHead
        /// writes them as they were then.
        /// </summary>
        private int dataSize;
        private int varTypeCount;
        private byte[] data;

        /// <summary>
        /// Packs all variable arrays immediately; a failed pack throws its own error.
        /// </summary>
        public SlaveData(ushort slaveId, ref List<VariableData>[] varArrays)
        {
            this.slaveIndex = slaveId;
            data = WriteVarArrays(ref varArrays, out varTypeCount);
            dataSize = data.Length;
        }

        /// <summary>
        /// Three 4-byte values, which are the 12 bytes GetSize adds before the packed data.
        /// </summary>
        public void WriteHead(ref BinaryWriter bw)
        {
            bw.Write((int)slaveIndex);
            bw.Write(dataSize);
            bw.Write(varTypeCount);
        }

        public uint GetSize()
        {
            uint size = 0;
            if (data != null)
            {
                size += 12;
                size += (uint)data.Length;
            }
            return size;
        }

        public void WriteData(ref BinaryWriter bw)
        {
            if (data != null)
                bw.Write(this.data);
        }

        /// <summary>
        /// Treats each list in varArrays as one variable type. For every non-empty type it emits a
        /// 12-byte header (type, count, offset) followed by that type's block. Empty types emit
        /// nothing and are left out of varTypeCount.
        /// </summary>
        static public byte[] WriteVarArrays(ref List<VariableData>[] varArrays, out int varTypeCount)
        {
            varTypeCount = 0;
            try
            {
                int i, j;
                int varTypeNum = varArrays.Length;//变量类型总数
                int[] varType_t = new int[varTypeNum];//数组变量类型
                int[] varCount_t = new int[varTypeNum];//各变量类型计数
                uint[] dataOffset_t = new uint[varTypeNum];//数据偏移
                List<byte[]> list = new List<byte[]>();//各类型数据流

                for (i = 0; i < varTypeNum; i++)
                {
                    // A null entry in varArrays throws here and goes to the catch below.
                    int nVarCount = varArrays[i].Count;
                    varCount_t[i] = nVarCount;
                    if (nVarCount > 0)
                    {
                        // The whole list takes its type from its first entry.
                        varType_t[i] = (int)varArrays[i][0].VariableType;
                        // 目的变量的数据字段开始地址
                        uint dataAddr = (uint)(nVarCount * VariableData.GetSize());
                        // Additional data starts right after all fixed records of this type; with
                        // 3 variables and a 16-byte record this is 48. Both cursors start there
                        // and are passed by ref through all later passes, so they keep advancing
                        // instead of being reset.
                        uint dataOffset = dataAddr;
                        uint posIndex = dataAddr;

                        // 计算各变量附加数据偏移，并保存至subId
                        for (j = 0; j < nVarCount; j++)
                        {
                            varArrays[i][j].UpdateSubVarPos(ref posIndex, ref dataOffset, varType_t[i]);
                        }

                        // 获取变量的附加数据二进制
                        MemoryStream subVbStream = new MemoryStream();
                        byte[] subVb;
                        using (BinaryWriter subBw = new BinaryWriter(subVbStream))
                        {
                            // 变量附加数据：BOOL、SystemInfo
                            for (j = 0; j < nVarCount; j++)
                            {
                                // Additional data goes to its own stream because in the final
                                // block it must follow the records and sub-variable data, which
                                // are written later.
                                varArrays[i][j].WriteAddition(subBw, ref posIndex, ref dataOffset);
                            }

                            // 变量子变量附加数据
                            for (j = 0; j < nVarCount; j++)
                            {
                                varArrays[i][j].WriteSubVarAddition(subBw, ref posIndex, ref dataOffset);
                            }
                            // The bytes are copied out inside the using block because disposing
                            // the BinaryWriter also closes the MemoryStream.
                            subVb = new byte[subVbStream.Length];
                            subVbStream.Seek(0, SeekOrigin.Begin);
                            subVbStream.Read(subVb, 0, (int)subVbStream.Length);
                        }

                        // 变量类型数据
                        MemoryStream vbStream = new MemoryStream();
                        byte[] vb;
                        using (BinaryWriter bw = new BinaryWriter(vbStream))
                        {
                            // 变量属性数据
                            for (j = 0; j < nVarCount; j++)
                            {
                                // Each type block holds every variable's record, then every
                                // variable's sub-variable data, then the additional bytes gathered
                                // above.
                                varArrays[i][j].Write(bw);
                            }

                            // 变量子变量数据
                            for (j = 0; j < nVarCount; j++)
                            {
                                varArrays[i][j].WriteSubVar(bw);
                            }

                            // 变量附加数据
                            bw.Write(subVb);
                            vb = new byte[vbStream.Length];
                            vbStream.Seek(0, SeekOrigin.Begin);
                            vbStream.Read(vb, 0, (int)vbStream.Length);
                        }

                        // 静态变量数据
                        dataOffset_t[i] = dataOffset;
                        list.Add(vb);
                    }
                    else
                    {
                        varType_t[i] = 0;
                        dataOffset_t[i] = 0;
                        // A placeholder that keeps list indices aligned with varArrays; it is
                        // never written because this type's count is zero.
                        list.Add(new byte[1]);
                    }
                }

                MemoryStream stream = new MemoryStream();
                byte[] result;
                using (BinaryWriter bw = new BinaryWriter(stream))
                {
                    // Counted again here so the value equals the number of headers actually
                    // written.
                    varTypeCount = 0;
                    for (i = 0; i < varTypeNum; i++)
                    {
                        if (varCount_t[i] > 0)
                        {
                            ++varTypeCount;
                            bw.Write(varType_t[i]);
                            bw.Write(varCount_t[i]);
                            // For example, a final dataOffset of 200 is stored as 212, the extra
                            // 12 being the type, count and offset fields of this header.
                            bw.Write(dataOffset_t[i] + 12);// 偏移需要加变量头大小
                            // 写各类型变量流
                            bw.Write(list[i]);
                        }
                    }
                    result = new byte[stream.Length];
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.Read(result, 0, (int)stream.Length);
                }

                return result;
            }
            catch (Exception error)
            {
                // On any failure the error is printed and passed on to the caller.
                Console.WriteLine("WriteVarArrays : " + error.ToString());
                // A bare throw passes the same exception on with its original stack trace.
                throw;
            }
        }
    }

    /// <summary>
    /// Slave-level container of VarTypeMapItem children. Its head stores the slave number as given,
    /// not reduced by 1 as port indices are.
    /// </summary>
    public class SlaveMapItem
    {
        protected uint slaveIndex = 0;
        protected uint varTypeCount = 0;
        protected uint varTypeDataOffset = 0;
        protected List<VarTypeMapItem> list = new List<VarTypeMapItem>();

        public SlaveMapItem(ushort slave, uint offset)
        {
            this.slaveIndex = slave;
            this.varTypeCount = 0;
            this.varTypeDataOffset = offset;
        }

        /// <summary>
        /// 设备写入
        /// </summary>
        /// <param name="item"></param>
        public void AddItem(VarTypeMapItem item)
        {
            this.varTypeCount++;
            this.list.Add(item);
        }

        public uint GetSize()
        {
            if (varTypeCount != 0)
            {
                // Counts 12 bytes per VarTypeMapItem head plus each child's own size, the same
                // pattern as the other containers.
                uint size = varTypeCount * 12;
                foreach (var item in list)
                {
                    size += item.GetSize();
                }
                return size;
            }
            else
                return 0;
        }

        public void WriteHead(ref BinaryWriter bw)
        {
            if (varTypeCount != 0)
            {
                // SlaveHead
                bw.Write(slaveIndex);
                bw.Write(varTypeCount);
                bw.Write(varTypeDataOffset);
            }
        }

        /// <summary>
        /// Writes child heads first and then child bodies, and writes nothing when the count is
        /// zero.
        /// </summary>
        public void Write(ref BinaryWriter bw)
        {
            if (varTypeCount != 0)
            {
                // SlaveHead
                for (int i = 0; i < varTypeCount; i++)
                {
                    list[i].WriteHead(ref bw);
                }

                // SlaveData
                for (int i = 0; i < varTypeCount; i++)
                {
                    list[i].Write(ref bw);
                }
            }
        }
    }
}
