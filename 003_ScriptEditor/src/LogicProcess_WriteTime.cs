/*
 * Edits a write time step with a slave address, a register address and a cycle, all read and
 * written straight through lpBase. The DefaultValue attributes only tell the property grid which
 * values to treat as defaults for bold display and Reset; they do not set the fields.
 */
using Extension;
using System;
using System.ComponentModel;

namespace ScriptEditor
{
    [Serializable()]
    [TypeConverter(typeof(PropertySorter))]
    public class LogicProcess_WriteTime : LogicProcess_exc_cond
    {
        public LogicProcess_WriteTime(ref LogicProcessDataStruct data)
        {
            lpBase = data;
            UsageType = data.UsageType;
        }
        public LogicProcess_WriteTime() { }

        [Browsable(true), DefaultValue(1), GlobalizedCategory("Usage"), PropertyOrder(3)]
        public int SlaveAddress
        {
            get { return lpBase.MSlaveAddress; }
            set { lpBase.MSlaveAddress = value; }
        }

        [Browsable(true), DefaultValue(0), GlobalizedCategory("Usage"), PropertyOrder(5)]
        public int RegistorAddress
        {
            get { return lpBase.MAddress; }
            set { lpBase.MAddress = value; }
        }


        [Browsable(true), GlobalizedCategory("Usage"), PropertyOrder(7)]
        public int Cycle
        {
            get { return lpBase.MCycle; }
            set { lpBase.MCycle = value; }
        }


    }
}
