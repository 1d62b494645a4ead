using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// A fresh folder of stand-in disks (README), named by STUB_DISKS for this process and the tools
/// it starts. Each disk is "<n> <InterfaceType> <letter>", a sparse file of the given size whose
/// serial number is SN<n>. The folder of the test before is deleted.
/// </summary>
static class Disks
{
    static string last;

    [DllImport("libc")]
    static extern int symlink(string target, string linkpath);

    public static string Make(long size, params string[] disks)
    {
        if (last != null)
            Directory.Delete(last, true);
        string folder = last = Path.Combine(Path.GetTempPath(), "albevio-disks-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        List<string> lines = new List<string>();
        foreach (string disk in disks)
        {
            string[] fields = disk.Split(' ');
            using (FileStream file = File.Create(Path.Combine(folder, "PHYSICALDRIVE" + fields[0])))
                file.SetLength(size);
            lines.Add(fields[0] + " " + fields[1] + @" USBSTOR\DISK&VEN_GENERIC&PROD_FLASH\SN" + fields[0] + "&0");
            symlink("PHYSICALDRIVE" + fields[0], Path.Combine(folder, fields[2]));
        }
        File.WriteAllLines(Path.Combine(folder, "disks"), lines);
        Environment.SetEnvironmentVariable("STUB_DISKS", folder);
        return folder;
    }
}
