using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace Extension
{
    public static class CommonFunctions
    {
        /// <summary>
        /// Applies the resources named after the control ("okButton.Text", ...) to it and to all
        /// of its child controls.
        /// </summary>
        public static void ApplyResource(Control control, ref ComponentResourceManager crm)
        {
            crm.ApplyResources(control, control.Name);
            foreach (Control child in control.Controls)
            {
                ApplyResource(child, ref crm);
            }
        }
    }

    /// <summary>
    /// Writes "key=value" lines under "[section]" headers, keeping the rest of the file.
    /// </summary>
    public static class INIHelper
    {
        public static void Write(string section, string key, string value, string path)
        {
            var lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            int start = lines.FindIndex(l => l.Trim() == "[" + section + "]");
            if (start < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            else
            {
                int end = start + 1;
                while (end < lines.Count && !lines[end].TrimStart().StartsWith("["))
                {
                    end++;
                }
                int at = lines.FindIndex(start + 1, end - start - 1, l => l.Split('=')[0].Trim() == key);
                if (at >= 0)
                {
                    lines[at] = key + "=" + value;
                }
                else
                {
                    lines.Insert(end, key + "=" + value);
                }
            }
            File.WriteAllLines(path, lines);
        }
    }

    public static class CRC
    {
        /// <summary>
        /// CRC-16/Modbus of the first len bytes: start at 0xFFFF, shift right, XOR 0xA001.
        /// </summary>
        public static ushort CRC16(byte[] buf, int len)
        {
            ushort crc = 0xFFFF;
            for (int j = 0; j < len; j++)
            {
                crc = (ushort)(buf[j] ^ crc);
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 0x0001) == 1 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
