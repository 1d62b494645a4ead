using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlbeVio;
using Xunit;

public class WriteTests
{
    const long MiB = 1024 * 1024;
    const long Cylinder = 512 * 63 * 255;
    /// <summary>
    /// The confirmation text must match exactly; every write test expects it first.
    /// </summary>
    const string Confirm = "All files in \"E:\" will be deleted!\nAre you sure?";

    static byte[] Image(int length)
    {
        // The pattern changes with each 512-byte sector, so a shifted sector fails the compare.
        return Enumerable.Range(0, length).Select(i => (byte)(i * 13 + i / 512)).ToArray();
    }

    /// <summary>
    /// Opens Form1 with the stick at E: chosen, the image path typed and Verify ticked.
    /// </summary>
    static Form1 Chosen(string image)
    {
        Form1 form = Ui.Open();
        Ui.Click(form, "UsbDriveLetter_DropDown");
        Ui.Get<ComboBox>(form, "UsbDriveLetter").SelectedIndex = 0;
        Ui.Get<TextBox>(form, "ImagePathTextBox").Text = image;
        Ui.Get<CheckBox>(form, "VerifyDataCheckBox").Checked = true;
        return form;
    }

    /// <summary>
    /// Packs the folder's files with 7za into the archive and returns its path. PPMd unpacks
    /// slowly, so an entry behind a large one takes seconds to come out.
    /// </summary>
    static string Pack(string content, string archive)
    {
        // "." packs the whole folder, so entry names inside the archive have no folder prefix.
        Process.Start(new ProcessStartInfo("7za", "a -bd -m0=PPMd \"" + archive + "\" .") { WorkingDirectory = content, UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit();
        return archive;
    }

    [Fact]
    public void PlainImageIsWrittenAndVerified()
    {
        string disks = Disks.Make(64 * MiB, "1 USB E:");
        string image = Path.Combine(disks, "plain.img");
        File.WriteAllBytes(image, Image((int)MiB));
        using (var form = Chosen(image))
        {
            Assert.Equal(new[] { Confirm, "Flash success!" }, Ui.Click(form, "WriteImageButton_Click"));
            Assert.Equal("Flashing success!", Ui.Get<ToolStripStatusLabel>(form, "toolStripStatusLabel1").Text);
        }
        Assert.Equal(File.ReadAllBytes(image), File.ReadAllBytes(Path.Combine(disks, "PHYSICALDRIVE1")).Take((int)MiB));
    }

    [Fact]
    public void LinuxArchiveWritesItsImageAndCopiesOem()
    {
        string disks = Disks.Make(64 * MiB, "1 USB E:");
        string content = Directory.CreateDirectory(Path.Combine(disks, "content")).FullName;
        File.WriteAllText(Path.Combine(content, "image_format"), "Linux");
        // The Linux route looks for this exact file name inside the archive.
        File.WriteAllBytes(Path.Combine(content, "vessapp2000_nvr_target_install_usb_raw.img"), Image((int)MiB));
        Directory.CreateDirectory(Path.Combine(content, "oem", "conf"));
        File.WriteAllText(Path.Combine(content, "oem", "conf", "site.txt"), "site");
        // Named to come before image_format, which then takes some seconds to unpack.
        byte[] data = new byte[12 * MiB];
        // The fixed seed keeps the archive the same from run to run. The Base64 text comes to 16
        // MiB.
        new Random(1).NextBytes(data);
        File.WriteAllText(Path.Combine(content, "data.txt"), Convert.ToBase64String(data));
        string archive = Pack(content, Path.Combine(disks, "linux.7z"));
        // E: here is a relative folder on Mono. It is cleared so that the oem copy checked below
        // comes from this run.
        if (Directory.Exists("E:"))
            Directory.Delete("E:", true);

        using (var form = Chosen(archive))
            Assert.Equal(new[] { Confirm, "Flash success!" }, Ui.Click(form, "WriteImageButton_Click"));

        Assert.Equal(Image((int)MiB), File.ReadAllBytes(Path.Combine(disks, "PHYSICALDRIVE1")).Take((int)MiB));
        Assert.Equal("site", File.ReadAllText("E:/oem/conf/site.txt"));
    }

    [Fact]
    public void WriteChecksStickAndImage()
    {
        string disks = Disks.Make(Cylinder, "1 USB E:");
        string large = Path.Combine(disks, "large.img");
        // The image is one sector larger than the stick's single cylinder, so the capacity check
        // must reject it.
        using (FileStream file = File.Create(large))
            file.SetLength(Cylinder + 512);

        using (var form = Ui.Open())
            Assert.Equal(new[] { "Please select a USB drive first!" }, Ui.Click(form, "WriteImageButton_Click"));
        using (var form = Chosen(""))
            Assert.Equal(new[] { "Please select an install image." }, Ui.Click(form, "WriteImageButton_Click"));
        using (var form = Chosen(large))
            Assert.Equal(new[] { Confirm, "The capacity of target USB is too small.", "Flash failed!" }, Ui.Click(form, "WriteImageButton_Click"));
        // The rejected write must leave the disk untouched.
        Assert.All(File.ReadAllBytes(Path.Combine(disks, "PHYSICALDRIVE1")), b => Assert.Equal(0, b));
    }

    [Fact]
    public void LanguageArchiveRunsNtfsScriptThenStopsAtDriveInfo()
    {
        string disks = Disks.Make(Cylinder, "1 USB E:");
        string content = Directory.CreateDirectory(Path.Combine(disks, "content")).FullName;
        File.WriteAllText(Path.Combine(content, "image_format"), "Language");
        File.WriteAllText(Path.Combine(content, "setup.txt"), "setup");
        string archive = Pack(content, Path.Combine(disks, "language.7z"));

        using (var form = Chosen(archive))
        {
            // Mono's DriveInfo rejects the letter "E:" once diskpart and the 30 s wait are done.
            var stop = Assert.Throws<TargetInvocationException>(() => Ui.Click(form, "WriteImageButton_Click"));
            Assert.IsType<ArgumentException>(stop.InnerException);
            Assert.Contains("System.IO.DriveInfo", stop.InnerException.StackTrace);
        }
        // The language route formats NTFS with the label LANGPKGIMG and marks the partition
        // active.
        var script = new[] { "sel dis 1", "clean", "create par pri", "format quick fs=ntfs label=LANGPKGIMG", "assign letter=E", "active", "exit" };
        Assert.Equal(script, File.ReadAllLines(Path.Combine(disks, "log")));
    }

    [Fact]
    public void NtfsRouteStopsWhenDiskpartFails()
    {
        string disks = Disks.Make(Cylinder, "1 USB E:");
        string content = Directory.CreateDirectory(Path.Combine(disks, "content")).FullName;
        File.WriteAllText(Path.Combine(content, "image_format"), "Windows");
        string archive = Pack(content, Path.Combine(disks, "windows.7z"));

        using (var form = Chosen(archive))
        {
            // The stick is pulled out: diskpart refuses "sel dis 1".
            File.Delete(Path.Combine(disks, "PHYSICALDRIVE1"));
            Assert.Equal(new[] { Confirm, "Clean USB failed!" }, Ui.Click(form, "WriteImageButton_Click"));
        }
        // Diskpart refused the first line, so no script line was logged.
        Assert.False(File.Exists(Path.Combine(disks, "log")));
    }

    [Fact]
    public void VmsScriptLeavesOutActive()
    {
        string disks = Disks.Make(Cylinder, "1 USB E:");
        using (var form = Chosen(""))
        {
            // OS type 4 makes the script leave out "active".
            form.gImg_OS_Type = 4;
            // These fields are static, so their values carry over to later tests in the same
            // process.
            Form1.usb_label_string = "VMS_img";
            Form1.gdrive_number = "1";
            Ui.Call(form, "CleanPartitionAndActive");
        }
        var script = new[] { "sel dis 1", "clean", "create par pri", "format quick fs=ntfs label=VMS_img", "assign letter=E", "exit" };
        Assert.Equal(script, File.ReadAllLines(Path.Combine(disks, "log")));
    }
}
