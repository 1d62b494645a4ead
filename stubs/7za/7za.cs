// Stand-in for 7-Zip's 7za.exe, which Form1 embeds and runs to list and unpack archives.
// It hands its arguments to Debian's 7za (package p7zip-full); output and exit code pass through.
using System.Diagnostics;
using System.Linq;

static class SevenZa
{
    static int Main(string[] args)
    {
        ProcessStartInfo psi = new ProcessStartInfo("7za", string.Join(" ", args.Select(a => "\"" + a + "\"")));
        psi.UseShellExecute = false;
        using (Process p = Process.Start(psi))
        {
            p.WaitForExit();
            return p.ExitCode;
        }
    }
}
