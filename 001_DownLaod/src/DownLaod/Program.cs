/*
 * Starts the Windows Forms application and passes the command-line arguments to DownLoad, where
 * the first one names the project folder.
 */
using System;
using System.Windows.Forms;

namespace DownLaod
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new DownLoad(args));
        }
    }
}
