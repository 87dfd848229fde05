/*
 * Exposes one port's protocol settings in the property grid, with each property reading and
 * writing the matching field of protocolBase. PropertySorter puts the rows in PropertyOrder order.
 * Changing Protocol runs UpdateProperty and then refreshes the grid, so the Slave row appears or
 * disappears straight away.
 */
using System;
using System.ComponentModel;

namespace ScriptEditor
{
    /// <summary>
    /// Property-grid object of a port: its Modbus settings, read from and written to the
    /// ProtocolDataStruct in protocolBase.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(PropertySorter))]
    public class ProtocolWidget : BaseWidget
    {
        /// <summary>
        /// Every property getter and setter goes through this object; no values are stored on the
        /// widget itself.
        /// </summary>
        public ProtocolDataStruct protocolBase;

        public ProtocolWidget(ref ProtocolDataStruct data)
        {
            // Only stores the reference; nothing is changed and UpdateProperty is not run here.
            protocolBase = data;
        }

        [Browsable(true)]
        [GlobalizedCategory("ProtocolSettings")]
        [PropertyOrder(1)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public ProtocolType Protocol
        {
            get { return protocolBase.Protocol; }
            set
            {
                protocolBase.Protocol = value;
                // Must run before the grid refresh, so the refresh shows the new Slave visibility.
                UpdateProperty();
                ModbusEditor.propertyGrid.Refresh();
            }
        }

        /// <summary>
        /// The panel's own address when it is the Modbus slave.
        /// </summary>
        [Browsable(true)]
        [GlobalizedCategory("ProtocolSettings")]
        [PropertyOrder(2)]
        public ushort Slave
        {
            get { return protocolBase.Slave; }
            // Values above 255 are stored as 255; for example, 300 becomes 255.
            set { protocolBase.Slave = value > 255 ? (ushort)255 : value; }
        }

        [Browsable(true)]
        [GlobalizedCategory("ProtocolSettings")]
        [PropertyOrder(3)]
        public uint CycleTime
        {
            get { return protocolBase.CycleTime; }
            set { protocolBase.CycleTime = value; }
        }

        [Browsable(true)]
        [GlobalizedCategory("ProtocolSettings")]
        [PropertyOrder(4)]
        public uint DelayTime
        {
            get { return protocolBase.DelayTime; }
            set { protocolBase.DelayTime = value; }
        }

        [Browsable(true)]
        [GlobalizedCategory("ProtocolSettings")]
        [PropertyOrder(5)]
        public uint ResponseTimeout
        {
            get { return protocolBase.ResponseTimeout; }
            set { protocolBase.ResponseTimeout = value; }
        }

        [Browsable(true)]
        [GlobalizedCategory("ProtocolSettings")]
        [PropertyOrder(6)]
        public uint MultiRead
        {
            get { return protocolBase.MultiRead; }
            set { protocolBase.MultiRead = value; }
        }

        [Browsable(true)]
        [GlobalizedCategory("ProtocolSettings")]
        [PropertyOrder(7)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public DisableEnableType ScreenOptimize
        {
            get { return protocolBase.ScreenOptimize; }
            set { protocolBase.ScreenOptimize = value; }
        }

        [Browsable(true)]
        [GlobalizedCategory("ProtocolSettings")]
        [PropertyOrder(8)]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public SaveDataType SaveData
        {
            get { return protocolBase.SaveData; }
            set { protocolBase.SaveData = value; }
        }

        /// <summary>
        /// The slave address is used only when the panel is the Modbus slave.
        /// </summary>
        public override void UpdateProperty()
        {
            base.UpdateProperty();
            // Slave is browsable only while Protocol equals ProtocolType.ModbusSlave; it is
            // re-evaluated on every UpdateProperty call.
            PropertyHelper.SetPropertyBrowsable(this, "Slave", protocolBase.Protocol == ProtocolType.ModbusSlave);
        }
    }
}
