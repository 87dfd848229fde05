/*
 * Lets a property grid edit a variable reference through a modal dialog. The grid asks
 * GetEditStyle for the style and then calls EditValue, which gets the Windows Forms editor
 * service. EditValue shows a message when ModbusEditor reports no names and otherwise opens
 * VarSelectDialog with the current value. Choosing OK returns a VarInfo built from the dialog's
 * selection; any other outcome returns the original value, so the property stays unchanged.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using Extension;
using System.Windows.Forms;
using System.Windows.Forms.Design;


namespace ScriptEditor
{
    public class VarSelector : UITypeEditor
    {
        public static ushort selectedPort;
        public static ushort selectedSlave;

        public VarSelector() : base()
        {
        }

        /// <summary>
        /// 由UITypeEditor调用，返回编辑框的类型
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // 表示模式对话框  
            return UITypeEditorEditStyle.Modal;
        }
        /// <summary>
        /// 由UITypeEditor调用，以获取变量  
        /// </summary>
        /// <param name="context"></param>
        /// <param name="provider"></param>
        /// <param name="value">变量</param>  
        /// <returns></returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // 使用当前的编辑器服务，
            // 服务提供者的实例通过调用GetService方法获得编辑器.  
            IWindowsFormsEditorService editorService =
                (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            // Without the editor service no dialog is shown and the value comes back unchanged.
            if (editorService != null)
            {
                VarInfo varInfo = null;
                if (ModbusEditor.NameLibIsEmpty())
                {
                    MessageBox.Show("尚未定义变量，请添加变量！");
                }
                else
                {
                    using (VarSelectDialog dlg = new VarSelectDialog(value))
                    {
                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            // Returning from inside the using block still disposes the dialog
                            // before the new VarInfo reaches the grid.
                            varInfo = new VarInfo(dlg.selectedVarInfo);
                            return varInfo;
                        }
                    }
                }
            }
            return value;
        }
        //是否启用自画  
        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            // Returning false means the grid draws no small preview beside the value.
            return false;
        }
    }
}
