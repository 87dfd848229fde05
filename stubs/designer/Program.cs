// Stand-in for the panel designer, which hosts the Modbus editor and is not part of this
// project. It does only the designer's part around the editor:
//   designer.exe <project folder>
// restores the port settings text from <folder>/ports.txt, opens ModbusEditor with
// <folder>/project.xml loaded when there is one, and when the editor closes saves the project
// XML and the port settings text, compiles the project into the folder (VarDicSort + Export:
// mb.bin, the logic files, lvm.bin...) and writes the ports ini <folder>/ports.ini. DownLoad
// then packs the folder.
using System;
using System.IO;
using System.Windows.Forms;
using Extension;
using ScriptEditor;

namespace Designer
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 0 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: designer.exe <project folder>");
                return 2;
            }
            string folder = Path.GetFullPath(args[0]);
            string portsFile = Path.Combine(folder, "ports.txt");
            string projectFile = Path.Combine(folder, "project.xml");
            string iniFile = Path.Combine(folder, "ports.ini");

            Application.EnableVisualStyles();
            using (ComPortManager ports = new ComPortManager())
            {
                if (File.Exists(portsFile))
                    ports.UpdatePorts(File.ReadAllText(portsFile).Trim());
                ModbusEditor editor = new ModbusEditor();
                if (File.Exists(projectFile))
                    ModbusEditor.scriptTree.LoadXmlFile(projectFile);
                Application.Run(editor);

                try
                {
                    ModbusEditor.scriptTree.SaveToXmlFile(projectFile);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("save failed: " + ex.Message);
                    return 1;
                }
                File.WriteAllText(portsFile, ComPortManager.GetPortLabelStr());
                Console.WriteLine("wrote " + projectFile + " and " + portsFile);
                string error = "";
                if (!ModbusEditor.scriptTree.nodeHost.VarDicSort() || !ModbusEditor.scriptTree.nodeHost.Export(ref folder, ref error))
                {
                    Console.Error.WriteLine("export failed: " + error);
                    return 1;
                }
                Console.WriteLine("exported into " + folder);
                if (File.Exists(iniFile))
                    File.Delete(iniFile);
                ports.WriteToIni("Ports", iniFile, ModbusEditor.scriptTree.varTopNode.GetProtocolInfo());
                Console.WriteLine("wrote " + iniFile);
            }
            return 0;
        }
    }
}
