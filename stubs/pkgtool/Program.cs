// Stand-in for the panel vendor's pkgtool.exe, which is not part of this project. It takes the
// arguments DownLoad's createPkg passes and packs the named files into the -o file:
//
//   -p -o <file> [--format-partition]
//   [--nand-unformatted-data0 <file>] [--nand-unformatted-data1-pos <hex>]
//   [--nand-unformatted-data1 <file>] [--nand-partiton0-dir <folder>]
//   [--nand-partiton0-size <hex>] ... [--nand-partiton3-size <hex>]
//
// Package layout (little-endian, strings as BinaryWriter writes them: length, then UTF-8):
//   "STUBPKG1"                       8 ASCII bytes
//   int32 flags                      bit 0: --format-partition
//   int64 partition sizes 0..3       0 where not given
//   int32 entry count, then per entry:
//     string name                    "data0:<file>", "data1:<file>" or "p0:<path under the folder, '/'-separated>"
//     int64 position                 byte position of an unformatted entry, -1 for a partition file
//     int32 length, then the bytes
// An unknown option, or an input file or folder that is missing, ends it with exit code 1 and
// no package written.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace PkgTool
{
    static class Program
    {
        static int Main(string[] args)
        {
            string output = null, data0 = null, data1 = null, partitionDir = null;
            long data1Pos = 0;
            bool format = false;
            var partitionSizes = new long[4];
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string a = args[i];
                    if (a == "-p") continue;
                    if (a == "--format-partition") { format = true; continue; }
                    if (i + 1 >= args.Length) throw new ArgumentException("missing value for " + a);
                    string v = args[++i];
                    if (a == "-o") output = v;
                    else if (a == "--nand-unformatted-data0") data0 = v;
                    else if (a == "--nand-unformatted-data1") data1 = v;
                    else if (a == "--nand-unformatted-data1-pos") data1Pos = Hex(v);
                    else if (a == "--nand-partiton0-dir") partitionDir = v;
                    else if (a.StartsWith("--nand-partiton") && a.EndsWith("-size") && a.Length == "--nand-partiton0-size".Length
                        && a[15] >= '0' && a[15] <= '3')
                        partitionSizes[a[15] - '0'] = Hex(v);
                    else throw new ArgumentException("unknown option " + a);
                }
                if (output == null) throw new ArgumentException("no -o file");

                var entries = new List<KeyValuePair<string, long>>();
                var contents = new List<byte[]>();
                if (data0 != null) { entries.Add(new KeyValuePair<string, long>("data0:" + data0, 0)); contents.Add(ReadInput(data0)); }
                if (data1 != null) { entries.Add(new KeyValuePair<string, long>("data1:" + data1, data1Pos)); contents.Add(ReadInput(data1)); }
                if (partitionDir != null)
                {
                    string dir = partitionDir.TrimEnd('\\', '/');
                    if (!Directory.Exists(dir)) throw new IOException("partition folder not found: " + partitionDir);
                    var files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
                    files.Sort(StringComparer.Ordinal);
                    foreach (string file in files)
                    {
                        string rel = file.Substring(dir.Length).TrimStart('\\', '/').Replace('\\', '/');
                        entries.Add(new KeyValuePair<string, long>("p0:" + rel, -1));
                        contents.Add(File.ReadAllBytes(file));
                    }
                }

                using (var w = new BinaryWriter(File.Create(output), Encoding.UTF8))
                {
                    w.Write(Encoding.ASCII.GetBytes("STUBPKG1"));
                    w.Write(format ? 1 : 0);
                    foreach (long size in partitionSizes) w.Write(size);
                    w.Write(entries.Count);
                    for (int i = 0; i < entries.Count; i++)
                    {
                        w.Write(entries[i].Key);
                        w.Write(entries[i].Value);
                        w.Write(contents[i].Length);
                        w.Write(contents[i]);
                    }
                }
                Console.WriteLine("pkgtool (stand-in): wrote " + output + " with " + entries.Count + " entries");
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("pkgtool (stand-in): " + ex.Message);
                return 1;
            }
        }

        static byte[] ReadInput(string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("input not found: " + path);
            return File.ReadAllBytes(path);
        }

        static long Hex(string v)
        {
            return long.Parse(v.StartsWith("0x") ? v.Substring(2) : v, NumberStyles.HexNumber);
        }
    }
}
