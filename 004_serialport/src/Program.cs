using System;
using System.Windows.Forms;

namespace serialport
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
            // The optional arguments are the port settings: port, baud rate, data bits, parity and
            // stop bits. The constructor closes the window when another copy is running.
            MainWindow window = new MainWindow(args);
            if (!window.IsDisposed)
                Application.Run(window);
        }
    }
}
