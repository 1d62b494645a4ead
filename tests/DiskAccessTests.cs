using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlbeVio;
using Xunit;

public class DiskAccessTests
{
    /// <summary>
    /// One cylinder of 255 heads × 63 sectors × 512 bytes = 8,225,280 bytes.
    /// </summary>
    const long Cylinder = 512 * 63 * 255;

    [Fact]
    public void HandleOnALetterGivesGeometryAndLocks()
    {
        // Only whole cylinders count. The 4096 bytes past eight cylinders are dropped, giving 8 ×
        // 255 × 63 = 128,520 sectors.
        Disks.Make(8 * Cylinder + 4096, "1 USB E:");
        var drive = new USBDrive();
        Assert.True(drive.createDevHandle("e"));
        Assert.Equal(512, drive.getSectorSize());
        Assert.Equal(8 * 255 * 63, drive.getSectorNumbers());
        Assert.True(drive.lockVolume());
        Assert.True(drive.dismountVolume());
        Assert.True(drive.unlockVolume());
        drive.closeDevHandle();
    }

    [Fact]
    public void NoHandleGivesFailures()
    {
        Disks.Make(Cylinder, "1 USB E:");
        var drive = new USBDrive();
        // F: has no entry in the disk folder, so after the failed handle every call reports -1 or
        // false and the MBR stays all zero.
        Assert.False(drive.createDevHandle("F:"));
        Assert.Equal(-1, drive.getSectorSize());
        Assert.Equal(-1, drive.getSectorNumbers());
        Assert.False(drive.lockVolume());
        Assert.False(drive.dismountVolume());
        Assert.False(drive.unlockVolume());
        Assert.All(drive.prepareFAT32MBR(), b => Assert.Equal(0, b));
    }

    /// <summary>
    /// Each entry holds status 00, start CHS 0/1/1, type 0C, end CHS, start LBA 63 and size =
    /// cylinders × 16,065 − 63. For 8 cylinders the size is 128,457 (C9-F5-01-00, little-endian).
    /// The end cylinder has 10 bits, so 300 packs 299 as 7F-2B and 2000 is capped at 1023 (FF-FF).
    /// </summary>
    [Theory]
    [InlineData(8, "00-01-01-00-0C-FE-3F-07-3F-00-00-00-C9-F5-01-00")]
    [InlineData(300, "00-01-01-00-0C-FE-7F-2B-3F-00-00-00-ED-89-49-00")]
    [InlineData(2000, "00-01-01-00-0C-FE-FF-FF-3F-00-00-00-91-43-EA-01")]
    public void Fat32MbrPacksTheGeometry(long cylinders, string partition)
    {
        Disks.Make(cylinders * Cylinder, "1 USB E:");
        var drive = new USBDrive();
        drive.createDevHandle("E:");
        byte[] mbr = drive.prepareFAT32MBR();
        drive.closeDevHandle();
        Assert.Equal(512, mbr.Length);
        Assert.Equal(partition, BitConverter.ToString(mbr, 446, 16));
        Assert.Equal(0x55, mbr[510]);
        Assert.Equal(0xAA, mbr[511]);
    }

    [Fact]
    public void LettersGoAndComeBackToTheSameDisk()
    {
        Disks.Make(Cylinder, "1 USB E:", "2 USB F:");
        var drive = new USBDrive();
        // The letter must lead back to the same disk number after removal, both through DOS
        // devices and through mount points.
        drive.removeDosDevice("E:");
        Assert.Null(drive.getDriveNumberByDriveLetter("E:"));
        drive.addDosDevice("E:");
        Assert.Equal("1", drive.getDriveNumberByDriveLetter("E:"));

        drive.delMountPoint("F:");
        Assert.Null(drive.getDriveNumberByDriveLetter("F:"));
        drive.addMountPoint("F:");
        Assert.Equal("2", drive.getDriveNumberByDriveLetter("F:"));
    }

    static RawReadWrite Writer(string device, byte[] image, List<string> messages, List<string> percents)
    {
        string path = Path.Combine(Environment.GetEnvironmentVariable("STUB_DISKS"), "image.img");
        File.WriteAllBytes(path, image);
        var writer = new RawReadWrite { device_path = device, image_path = path, sector_size = 512,
                                        sector_count = image.Length / 512, doVerify = true };
        writer.msgEvent += messages.Add;
        writer.progEvent += percents.Add;
        return writer;
    }

    [Fact]
    public void RawWriteCopiesAndVerifiesTheImage()
    {
        string disks = Disks.Make(Cylinder, "1 USB E:");
        // Each sector gets a different pattern, so a misplaced or repeated sector fails the
        // compare. The extra 512 bytes leave a last sector past whole mebibytes.
        byte[] image = Enumerable.Range(0, 3 * 1024 * 1024 + 512).Select(i => (byte)(i * 7 + i / 512)).ToArray();
        var messages = new List<string>();
        var percents = new List<string>();
        var writer = Writer(@"\\.\PhysicalDrive1", image, messages, percents);

        writer.doReadWrite();

        Assert.True(writer.isDone);
        Assert.Equal("100", percents.Last());
        // With Verify on, the verify notice is the only message, so any error text would show up
        // here.
        Assert.Equal(new[] { "Verifying..." }, messages);
        Assert.Equal(image, File.ReadAllBytes(Path.Combine(disks, "PHYSICALDRIVE1")).Take(image.Length));
    }

    [Fact]
    public void RawWriteToAnUnknownDeviceFails()
    {
        Disks.Make(Cylinder, "1 USB E:");
        var messages = new List<string>();
        // No disk file exists for drive 9, so opening fails and the message echoes the path as
        // given.
        var writer = Writer(@"\\.\physicaldrive9", new byte[1024], messages, new List<string>());

        writer.doReadWrite();

        Assert.False(writer.isDone);
        Assert.Equal(new[] { @"Cannot open \\.\physicaldrive9" }, messages);
    }
}
