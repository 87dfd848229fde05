using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ScriptEditor
{
    /// <summary>
    /// One lvm.bin entry: a StructSize-byte record (address, locate info, name offset, name
    /// length) and the name bytes, NUL-terminated and padded to 4 bytes. The name offset counts
    /// from the start of the slave's data, where the records come first and the names follow.
    /// </summary>
    public class VarLocateMaps
    {
        public static int StructSize = 16;

        protected int address;
        protected int varLocInfo;
        protected int nameOffset;
        protected byte[] name;

        /// <summary>
        /// strOffset is where this entry's name goes; it moves past the name.
        /// </summary>
        public VarLocateMaps(string varName, int addr, int locInfo, ref int strOffset)
        {
            address = addr;
            varLocInfo = locInfo;
            byte[] text = Encoding.Default.GetBytes(varName ?? "");
            name = new byte[(text.Length + 4) & ~3];
            text.CopyTo(name, 0);
            nameOffset = strOffset;
            strOffset += name.Length;
        }

        public int GetSize()
        {
            return StructSize + name.Length;
        }

        public void WriteStruct(ref BinaryWriter bw)
        {
            bw.Write(address);
            bw.Write(varLocInfo);
            bw.Write(nameOffset);
            bw.Write(name.Length);
        }

        public void WriteName(ref BinaryWriter bw)
        {
            bw.Write(name);
        }
    }

    /// <summary>
    /// A slave's entries: a 12-byte head (slave, entry count, data offset), then its data, the
    /// entry records followed by their names.
    /// </summary>
    public class SlaveLocateMaps
    {
        protected int slaveIndex;
        protected int dataOffset;
        protected List<VarLocateMaps> list = new List<VarLocateMaps>();

        /// <summary>
        /// offset is the running data offset where this slave's data starts.
        /// </summary>
        public SlaveLocateMaps(ushort slave, ref int offset)
        {
            slaveIndex = slave;
            dataOffset = offset;
        }

        /// <summary>
        /// Adds an entry and moves the running data offset past it.
        /// </summary>
        public void AddMaps(VarLocateMaps item, ref int offset)
        {
            list.Add(item);
            offset += item.GetSize();
        }

        public void AddMaps(List<VarLocateMaps> items, ref int offset)
        {
            foreach (var item in items)
                AddMaps(item, ref offset);
        }

        public void WriteHead(ref BinaryWriter bw)
        {
            bw.Write(slaveIndex);
            bw.Write(list.Count);
            bw.Write(dataOffset);
        }

        public void Write(ref BinaryWriter bw)
        {
            foreach (var item in list)
                item.WriteStruct(ref bw);
            foreach (var item in list)
                item.WriteName(ref bw);
        }
    }

    /// <summary>
    /// A port's record in lvm.bin: 12 bytes (port index, slave count, data offset); its slave heads
    /// and slave data are written after all port records.
    /// </summary>
    public class PortLocateMaps
    {
        protected int portIndex;
        protected int slaveCount;
        protected int dataOffset;
        protected List<SlaveLocateMaps> list = new List<SlaveLocateMaps>();

        public PortLocateMaps(int port, int count, int offset)
        {
            portIndex = port;
            slaveCount = count;
            dataOffset = offset;
        }

        public void AddSlaveMap(SlaveLocateMaps item)
        {
            list.Add(item);
        }

        public void Write(ref BinaryWriter bw)
        {
            bw.Write(portIndex);
            bw.Write(slaveCount);
            bw.Write(dataOffset);
        }

        public void WriteSlaveHeads(ref BinaryWriter bw)
        {
            foreach (var item in list)
                item.WriteHead(ref bw);
        }

        public void WriteSlaveDatas(ref BinaryWriter bw)
        {
            foreach (var item in list)
                item.Write(ref bw);
        }
    }
}
