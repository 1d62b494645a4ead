using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class UsbTests
{
    const long MiB = 1024 * 1024;

    [Fact]
    public void DropDownListsUsbAndScsiLetters()
    {
        // Only USB and SCSI disks are listed; the IDE disk at G: is left out.
        Disks.Make(MiB, "1 USB E:", "2 SCSI F:", "3 IDE G:");
        using (var form = Ui.Open())
        {
            Assert.Empty(Ui.Click(form, "UsbDriveLetter_DropDown"));
            Assert.Equal(new[] { "E:", "F:" }, Ui.Get<ComboBox>(form, "UsbDriveLetter").Items.Cast<string>());
        }
    }

    [Fact]
    public void DropDownWithNoStickAsksForOne()
    {
        Disks.Make(MiB);
        using (var form = Ui.Open())
        {
            Assert.Equal(new[] { "Please insert a USB flash drive." }, Ui.Click(form, "UsbDriveLetter_DropDown"));
            Assert.Empty(Ui.Get<ComboBox>(form, "UsbDriveLetter").Items);
        }
    }

    [Fact]
    public void LookUpsByLetterAndSerialNumber()
    {
        Disks.Make(MiB, "1 USB E:", "2 SCSI F:");
        var drive = new USBDrive();
        // Letter lookups ignore case and accept a letter without its colon. Serial lookups ignore
        // case too.
        Assert.Equal("1", drive.getDriveNumberByDriveLetter("e"));
        Assert.Equal("SN1", drive.getSerialNumberByDriveLetter("e"));
        // F: is a SCSI disk, so it has no serial number here.
        Assert.Null(drive.getSerialNumberByDriveLetter("F:"));
        Assert.Equal("E:", drive.getDriveLetterBySerialNumber("sn1"));
        Assert.Null(drive.getDriveLetterBySerialNumber("SN9"));
        // Z has no entry in the disk folder, so the lookup gives null.
        Assert.Null(drive.getDriveNumberByDriveLetter("Z"));
    }

    [Fact]
    public void ResetMakesOneFat32PartitionWithTheLetterKept()
    {
        string disks = Disks.Make(MiB, "1 USB E:");
        // The disk is filled with 7s so the check below shows that the reset wiped it to zero.
        File.WriteAllBytes(Path.Combine(disks, "PHYSICALDRIVE1"), Enumerable.Repeat((byte)7, (int)MiB).ToArray());
        using (var form = Ui.Open())
        {
            Ui.Click(form, "UsbDriveLetter_DropDown");
            Ui.Get<ComboBox>(form, "UsbDriveLetter").SelectedIndex = 0;

            Assert.Equal(new[] { "Reset USB success!\n" }, Ui.Click(form, "ResetUsbButton_Click"));

            Assert.Equal("Reset USB success!", Ui.Get<ToolStripStatusLabel>(form, "toolStripStatusLabel1").Text);
            // Reading through E: shows that the letter still points at the disk after the reset.
            byte[] disk = File.ReadAllBytes(Path.Combine(disks, "E:"));
            Assert.Equal(MiB, disk.Length);
            Assert.All(disk, b => Assert.Equal(0, b));
            // The diskpart script as logged. The letter is taken from the chosen E:.
            Assert.Equal(new[] { "sel dis 1", "clean", "create par pri", "format quick fs=fat32", "assign letter=E", "exit" },
                         File.ReadAllLines(Path.Combine(disks, "log")));
        }
    }

    [Fact]
    public void ResetReportsAFailedDiskpart()
    {
        string disks = Disks.Make(MiB, "1 USB E:");
        using (var form = Ui.Open())
        {
            Ui.Click(form, "UsbDriveLetter_DropDown");
            Ui.Get<ComboBox>(form, "UsbDriveLetter").SelectedIndex = 0;
            // The stick is pulled out: diskpart refuses "sel dis 1".
            File.Delete(Path.Combine(disks, "PHYSICALDRIVE1"));

            Assert.Equal(new[] { "Format aborted!\n" }, Ui.Click(form, "ResetUsbButton_Click"));
            Assert.Equal("Format aborted!", Ui.Get<ToolStripStatusLabel>(form, "toolStripStatusLabel1").Text);
        }
    }

    [Fact]
    public void ResetWithNoStickChosenAsksForOne()
    {
        string disks = Disks.Make(MiB, "1 USB E:");
        using (var form = Ui.Open())
        {
            Assert.Equal(new[] { "Please select a USB drive first!" }, Ui.Click(form, "ResetUsbButton_Click"));
            // No log means diskpart never ran.
            Assert.False(File.Exists(Path.Combine(disks, "log")));
        }
    }
}
