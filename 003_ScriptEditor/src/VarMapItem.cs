/*
 * One address range for the output map: a start address and a continuity count, written as two
 * unsigned 32-bit values.
 */
using System;
using System.IO;

namespace ScriptEditor
{
    public class VarMapItem
    {
        protected uint address = 0;
        protected uint continuity = 1;

        /// <summary>
        /// new VariableMapItem(length, address)
        /// </summary>
        /// <param name="length"></param>
        /// <param name="addr"></param>
        public VarMapItem(int length, int addr)
        {
            // A length below 1 is stored as 1, so every range covers at least one unit.
            continuity = length < 1 ? 1u : (uint)length;
            address = (uint)addr;
        }

        public uint GetSize()
        {
            return 2 * sizeof(UInt32);
        }

        public void Write(ref BinaryWriter bw)
        {
            bw.Write(address);
            bw.Write(continuity);
        }
    }
}
