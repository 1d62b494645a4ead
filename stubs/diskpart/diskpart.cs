// Stand-in for Windows' diskpart.exe, found on PATH (stubs/run puts stubs/bin/path there).
// "diskpart /s <script>" carries out the script's commands on the stand-in disks of STUB_DISKS
// (README): sel dis <n>, clean (zeroes the disk, size kept, and drops its letters), create par pri,
// format quick fs=<fs> [label=<label>], assign letter=<L> (makes the link "<L>:"), active, exit.
// It prints a line and appends the command to the log for each; an unknown disk or command stops
// it with exit code 1. No file system is made: the disk only holds zeros after clean.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

static class DiskPart
{
    [DllImport("libc")]
    static extern int symlink(string target, string linkpath);

    [DllImport("libc")]
    static extern int readlink(string path, byte[] buffer, int size);

    static int Main(string[] args)
    {
        string disks = Environment.GetEnvironmentVariable("STUB_DISKS") ?? "";
        if (args.Length != 2 || args[0].ToLower() != "/s")
        {
            Console.WriteLine("Usage: diskpart /s <script>");
            return 1;
        }

        string disk = null;
        foreach (string line in File.ReadAllLines(args[1]))
        {
            string command = line.Trim();
            string[] words = command.ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            if (words[0] == "exit")
            {
                Log(disks, command, "Leaving DiskPart...");
                return 0;
            }
            if (words[0] == "sel" && words.Length == 3 && words[1] == "dis")
            {
                disk = "PHYSICALDRIVE" + words[2];
                if (disks == "" || !File.Exists(Path.Combine(disks, disk)))
                    return Fail("The disk you specified is not valid: " + words[2]);
                Log(disks, command, "Disk " + words[2] + " is now the selected disk.");
            }
            else if (disk == null)
                return Fail("There is no disk selected.");
            else if (command.ToLower() == "clean")
            {
                using (FileStream stream = new FileStream(Path.Combine(disks, disk), FileMode.Open, FileAccess.Write))
                {
                    long size = stream.Length;
                    stream.SetLength(0);
                    stream.SetLength(size);
                }
                foreach (string link in Directory.GetFileSystemEntries(disks, "?:"))
                {
                    if (LinkTarget(link) == disk)
                        File.Delete(link);
                }
                Log(disks, command, "DiskPart succeeded in cleaning the disk.");
            }
            else if (words[0] == "assign" && words.Length == 2 && words[1].StartsWith("letter="))
            {
                string link = Path.Combine(disks, command.Substring(command.IndexOf('=') + 1).Trim().ToUpper() + ":");
                if (LinkTarget(link) != null)
                    return Fail("The drive letter is in use: " + Path.GetFileName(link));
                symlink(disk, link);
                Log(disks, command, "DiskPart successfully assigned the drive letter.");
            }
            else if (command.ToLower() == "create par pri" || command.ToLower() == "active"
                     || (words[0] == "format" && words.Length >= 3 && words[1] == "quick" && words[2].StartsWith("fs=")))
                Log(disks, command, "DiskPart succeeded: " + command);
            else
                return Fail("Unknown command: " + command);
        }
        return 0;
    }

    /// <summary>
    /// The disk that a letter link names, or null for no link.
    /// </summary>
    static string LinkTarget(string link)
    {
        byte[] target = new byte[1024];
        int length = readlink(link, target, target.Length);
        return length < 0 ? null : Path.GetFileName(Encoding.UTF8.GetString(target, 0, length));
    }

    static void Log(string disks, string command, string message)
    {
        Console.WriteLine(message);
        File.AppendAllText(Path.Combine(disks, "log"), command + "\n");
    }

    static int Fail(string message)
    {
        Console.WriteLine("DiskPart has encountered an error: " + message);
        return 1;
    }
}
