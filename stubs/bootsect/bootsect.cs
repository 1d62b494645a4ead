// Stand-in for bootsect.exe, which Form1 runs as "/nt60 <L>:" to put NTFS boot code on the stick.
// It writes no boot code: for a letter of the stand-in disks (STUB_DISKS, README) it appends the
// command to their log and exits 0; an unknown letter exits 1.
using System;
using System.IO;

static class Bootsect
{
    static int Main(string[] args)
    {
        string disks = Environment.GetEnvironmentVariable("STUB_DISKS");
        if (args.Length != 2 || args[0] != "/nt60" || string.IsNullOrEmpty(disks)
            || !File.Exists(Path.Combine(disks, args[1].TrimEnd('\\'))))
        {
            Console.WriteLine("bootsect: unknown volume " + string.Join(" ", args));
            return 1;
        }
        File.AppendAllText(Path.Combine(disks, "log"), "bootsect " + string.Join(" ", args) + "\n");
        Console.WriteLine("Successfully updated NTFS bootcode on " + args[1]);
        return 0;
    }
}
