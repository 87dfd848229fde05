/*
 * Groups the ranges of one variable type: a header of type, range count and data offset, followed
 * by the ranges themselves. A type with no ranges writes no header and reports size 0.
 */
using System.Collections.Generic;
using System.IO;

namespace ScriptEditor
{
    public class VarTypeMapItem
    {
        protected uint varType = 0;
        protected uint mapItemCount = 0;
        protected uint typeDataOffset = 0;
        protected List<VarMapItem> list = new List<VarMapItem>();

        /// <summary>
        /// VariableTypeMapItem
        /// </summary>
        /// <param name="var_type"></param>
        /// <param name="offset"></param>
        public VarTypeMapItem(int var_type, uint offset)
        {
            varType = (uint)var_type;
            mapItemCount = 0;
            typeDataOffset = offset;
        }

        public void AddItem(VarMapItem item)
        {
            // mapItemCount grows with each AddItem and bounds the loop in Write.
            ++mapItemCount;
            list.Add(item);
        }

        public void WriteHead(ref BinaryWriter bw)
        {
            if (mapItemCount != 0) {
                bw.Write(varType);
                bw.Write(mapItemCount);
                bw.Write(typeDataOffset);
            }
        }

        public void Write(ref BinaryWriter bw)
        {
            for (int i = 0; i < mapItemCount; ++i) {
                list[i].Write(ref bw);
            }
        }

        public uint GetSize()
        {
            // Counts the size of the ranges only, not the header: three ranges give 3 × 8 = 24
            // bytes.
            if (mapItemCount != 0) {
                uint size = 0;
                foreach (var v in list) {
                    size += v.GetSize();
                }

                return size;
            }

            return 0;
        }
    }
}
