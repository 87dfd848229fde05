/*
 * Wraps a slave ID for property-grid editing and caps it at 255. The constructor raises initID so
 * its value is stored directly. Later edits ask the script tree to change the ID and keep the new
 * value only when that succeeds; otherwise a message box is shown.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ScriptEditor
{
    [Serializable]
    public class SlaveWidget
    {
        protected bool initID = false;
        private UInt16 mSlave = 1;

        public SlaveWidget(UInt16 id)
        {
            // This keeps construction clear of the tree check and its message box.
            initID = true;
            Slave = id;
            initID = false;
        }

        [Browsable(true)]
        [Category("从机")]
        public UInt16 Slave
        {
            get
            {
                return mSlave;
            }
            set
            {
                // A value of 300 is stored as 255.
                if (value > 255) value = 255;

                if (initID)
                    mSlave = value;
                else
                {
                    if (ModbusEditor.scriptTree.TryChangeSlaveId(mSlave, value) == true)
                        mSlave = value;
                    else
                    {
                        MessageBox.Show("未能切换从机ID，请确保从机号唯一...");
                    }
                }
            }
        }
    }
}
