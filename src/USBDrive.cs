using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Management;
using System.Text;


    /// <summary>
    /// Class that supports access to raw USBDrive
    /// </summary>
    public class USBDrive
    {
        #region USBDrive functions

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr CreateFile
        (
            string lpFileName,
            uint dwDesiredAccess,
            int dwShareMode,
            IntPtr lpSecurityAttributes,
            int dwCreationDisposition,
            int dwFlagsAndAttributes,
            IntPtr hTemplateFile
        );

        [DllImport("kernel32", SetLastError = true)]
        static extern bool DeviceIoControl
        (
            IntPtr hDevice,
            uint dwIoControlCode,
            IntPtr lpInBuffer,
            int nInBufferSize,
            IntPtr lpOutBuffer,
            int nOutBufferSize,
            out int lpBytesReturned,
            IntPtr lpOverlapped
        );

        [DllImport("kernel32")]
        internal static extern int CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll")]
        static extern bool DefineDosDevice(uint dwFlags, string lpDeviceName, StringBuilder lpTargetPath);

        [DllImport("Kernel32.dll")]
        internal static extern uint QueryDosDevice([In] string lpDeviceName, [Out] StringBuilder lpTargetPath, int ucchMax);

        [DllImport("kernel32.dll")]
        private static extern bool GetVolumeNameForVolumeMountPoint(
        string lpszVolumeName,
        StringBuilder uniqueVolumeName,
        int uniqueNameBufferCapacity
        );

        [DllImport("kernel32.dll")]
        private static extern bool DeleteVolumeMountPoint(string lpszVolumeMountPoint);

        [DllImport("kernel32.dll")]
        private static extern bool SetVolumeMountPoint(string lpszVolumeMountPoint, string lpszVolumeName);

        #endregion //USBDrive functions

        /// <summary>
        /// This holds the device target between removeDosDevice and addDosDevice calls.
        /// </summary>
        private StringBuilder _USBNtDeviceName = new StringBuilder(MAX_PATH);
        /// <summary>
        /// This holds the volume GUID name between delMountPoint and addMountPoint calls.
        /// </summary>
        private StringBuilder _vol_name = new StringBuilder(MAX_PATH);

        #region USBDrive constants

        static int MAX_PATH = 1024;
        internal static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        // device paths and letters
        string _driveNumber;
        string _driveLetter;
        string _serialNumber;

        // handles
        IntPtr _deviceHandle = INVALID_HANDLE_VALUE;

        #region Win32 API Constants

        // device access
        internal const int FILE_SHARE_READ = 0x00000001;
        internal const int FILE_SHARE_WRITE = 0x00000002;

        internal const uint GENERIC_READ = 0x80000000;
        internal const uint GENERIC_WRITE = 0x40000000;
        internal const int OPEN_EXISTING = 3;

        // device types
        const uint FILE_DEVICE_DISK = 0x00000007;
        const uint FILE_DEVICE_FILE_SYSTEM = 0x00000009;
        const uint METHOD_BUFFERED = 0;
        const uint FILE_ANY_ACCESS = 0;

        static uint CTL_CODE(uint DeviceType, uint Function, uint Method, uint Access)
        {
            // This packs an I/O control code in the standard Windows layout: device type in bits
            // 16 and up, access in bits 14-15, function in bits 2-13 and method in bits 0-1. For
            // example, CTL_CODE(9, 6, 0, 0) = 0x90000 | 0x18 = 0x90018.
            return (((DeviceType) << 16) | ((Access) << 14) | ((Function) << 2) | (Method));
        }


        /// <summary>
        /// These codes evaluate to 0x90018 for lock and 0x9001C for unlock.
        /// </summary>
        static uint FSCTL_LOCK_VOLUME = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 6, METHOD_BUFFERED, FILE_ANY_ACCESS);
        static uint FSCTL_UNLOCK_VOLUME = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 7, METHOD_BUFFERED, FILE_ANY_ACCESS);

        /// <summary>
        /// This evaluates to 0x90020.
        /// </summary>
        static uint FSCTL_DISMOUNT_VOLUME = CTL_CODE(FILE_DEVICE_FILE_SYSTEM, 8, METHOD_BUFFERED, FILE_ANY_ACCESS);

        /// <summary>
        /// This evaluates to 0x70000. DISK_GEOMETRY must keep its field order and sizes, because
        /// the driver's output is read straight into it.
        /// </summary>
        static uint IOCTL_DISK_GET_DRIVE_GEOMETRY = CTL_CODE(FILE_DEVICE_DISK, 0, METHOD_BUFFERED, FILE_ANY_ACCESS);

        const uint DDD_RAW_TARGET_PATH = 0x00000001;
        const uint DDD_REMOVE_DEFINITION = 0x00000002;
        const uint DDD_EXACT_MATCH_ON_REMOVE = 0x00000004;

        #endregion

        #region Win32 API Structures

        public struct DISK_GEOMETRY
        {
            public Int64 Cylinders;
            public int MediaType;
            public int TracksPerCylinder;
            public int SectorsPerTrack;
            public int BytesPerSector;
        }

        struct PREVENT_MEDIA_REMOVAL
        {
            bool PreventMediaRemoval;
        }

        #endregion

        #endregion

        #region Convert function

        private string hex2bin(string hexvalue)
        {
            return Convert.ToString(Convert.ToInt32(hexvalue, 16), 2);
        }

        private string bin2hex(string binvalue)
        {
            return Convert.ToString(Convert.ToInt32(binvalue, 2), 16);
        }

        private string dec2hex(long decvalue)
        {
            return Convert.ToString(decvalue, 16);
        }

        private byte dec2byte(long decvalue)
        {
            return Convert.ToByte(decvalue);
        }

        private byte hex2byte(string hexvalue)
        {
            return Convert.ToByte(Convert.ToInt32(hexvalue, 16));
        }

        #endregion

        #region prepare Bootsector

        /// <summary>
        /// 
        /// MBR Main Boot Record FAT32
        /// 
        /// 446 = Bootable flag = 0x00 disabled 0x80 enabled
        /// 
        /// //start block usually 0 + 1
        /// 447 = starting head
        /// 448 = starting sector sectornumber is stored in the 6 least significant bits and the 2 most significant bits are the cylinder related))
        /// 449 = starting cylinder
        /// 
        /// 450 = Partition Type = 0x0C is normal
        /// 451 = ending head
        /// 
        /// //Size block
        /// 452 = ending sector
        /// 453 = ending cylinder
        /// 454 = starting sector (occupied)
        /// 455 = Boot code
        /// 456 = Boot code (NOT IMPLEMENTED)
        /// 457 = Boot code (NOT IMPLEMENTED)
        /// 
        /// //Last Byte (4 Byte Long) calculation  -2 = 512 byte per sector -4 = 4 byte  long
        /// 458 = Complete Block size in byte
        /// 459 = Complete Block size in byte
        /// 460 = Complete Block size in byte
        /// 461 = Complete Block size in byte
        /// 
        /// 510 = Offset 0X55 //End of MB
        /// 511 = Offset 0XAA //End of MB
        /// </summary>
        /// <returns>Bootsector in Byte Array</returns>
        public byte[] prepareFAT32MBR()
        {
            // The sector is always 512 bytes. When the handle is not open, or any geometry value
            // is zero or negative, it comes back all zero, with no 0x55AA signature.
            byte[] Bootsector = new byte[512];///512 Byte Bootsector
            int blkcount = 0;

            if (_deviceHandle != INVALID_HANDLE_VALUE)
            {
                // Each getter below sends its own geometry request on the same handle, so the
                // three values come from three separate calls.
                Int64 cylinders = getCylinders();
                Int64 tracksPerCylinder = getTracksPerCylinder();
                Int64 sectorsPerTrack = getSectorsPerTrack();


                // The getters return -1 on failure. This check keeps the packing below from seeing
                // a negative or zero value.
                if ((cylinders > 0) && (tracksPerCylinder > 0) && (sectorsPerTrack > 0))
                {

                    //MBR CONFIGURATION CONSTRUCT
                    //446 BOOTABLE
                    //MBR FLAG SHOULD BE '00000000' TO DISABLE AND '10000000' TO ENABLE PARTITION
                    Bootsector[446] = 0;

                    //START BLOCK
                    //OFF 447 = STARTING HEADER
                    Bootsector[447] = 1;

                    //OFF 448 = STARTING CYLINDER CAN ONLY COUNT TO '00111111' 
                    Bootsector[448] = 1;

                    //OFF 449 = STARTING CYLINDER CAN ONLY COUNT TO '11111111' (COMPLEX BINARY CALCULATION)
                    Bootsector[449] = 0;

                    //END BLOCK
                    //OFF 450 = HEX = 0C THIS IS FAT32 '0000 1100'
                    Bootsector[450] = 12;

                    //OFF 451 = ENDING HEADER
                    Bootsector[451] = dec2byte(tracksPerCylinder - 1);

                    //OFF 452 = STARTING CYLINDER MUST BE SPLITTED INTO 2 PARTS. 
                    //FIRST PART IS THE LEFT OVER BEEN THE BIG AMOUNT OF 8 BITS OF THE TOTAL OF 10 BITS. (HERE CALCULATION IS DONE TO CONVERT INTO BINARY)
                    //SECOND PART IS THE LAST 2 BITS FROM THE 10 TOTAL BITS NUMBER REPRESENTATION (HERE CONVERTION IS DONE TO CONVERT INTO BINARY).
                    //MERGE TOGETHER PART ONE AND TWO FOR HEX NUMBER. (3 COMPLEX STAGE PROCESS BEGIN...)

                    // The ending cylinder is the last one, at most 1023, the highest that CHS holds.
                    string DecBinValu = hex2bin(dec2hex(Math.Min(cylinders - 1, 1023)));
                    // Both values are turned into binary strings by way of hex. For example, the
                    // last of 200 cylinders, 199, becomes "c7" and then "11000111", and 63 sectors
                    // per track becomes "3f" and then "111111".
                    string SecBinValu = hex2bin(dec2hex(sectorsPerTrack));

                    string FirstBinValu = null;
                    string SecondBinValu = null;

                    // Cylinder values of 9 or 10 bits are split. The low 8 bits go into
                    // SecondBinValu. The high 1 or 2 bits are placed in front of the sector bits
                    // in FirstBinValu. For example, cylinder 500 is "111110100", so SecondBinValu
                    // is "11110100" and FirstBinValu is "1" followed by the sector bits.
                    if ((DecBinValu.Length > 8) && ((DecBinValu.Length) <= 10))
                    {
                        SecondBinValu = DecBinValu.Substring(DecBinValu.Length - 8, 8);
                        FirstBinValu = DecBinValu.Substring(0, DecBinValu.Length - 8) + SecBinValu;
                    }
                    else
                    {
                        // Up to 8 bits of cylinders fit in one byte, so the sector bits stand
                        // alone. For example, 200 cylinders and 63 sectors give 0xC7 at offset 453
                        // and 0x3F at offset 452. The cap above keeps every value within 10 bits.
                        if ((DecBinValu.Length) <= 8)
                        {
                            SecondBinValu = DecBinValu.Substring(0, DecBinValu.Length);
                            FirstBinValu = SecBinValu;
                        }
                    }

                    // hex2byte goes through Convert.ToByte, which throws OverflowException for any
                    // value above 255.
                    Bootsector[452] = hex2byte(bin2hex(FirstBinValu));
                    Bootsector[453] = hex2byte(bin2hex(SecondBinValu));

                    //OFF 454 = STARTING SECTOR MOVE ON
                    Bootsector[454] = hex2byte(dec2hex(sectorsPerTrack));

                    Bootsector[455] = 0;

                    Bootsector[456] = 0;

                    Bootsector[457] = 0;


                    //CALCULATE PARTITION SIZE IN SECTORS
                    // The partition starts at sector sectorsPerTrack, so those sectors are left out.
                    Int64 sectors = cylinders * tracksPerCylinder * sectorsPerTrack - sectorsPerTrack;


                    string hexstr = dec2hex(sectors);
                    // The hex string is padded to an even length so it splits into whole byte
                    // pairs. For example, "1f4000" stays as it is, while "f4240" becomes "0f4240".
                    if (hexstr.Length % 2 != 0)
                    {
                        hexstr = "0" + hexstr;
                    }

                    // CALCULATE BACKWARDS
                    for (int counter = hexstr.Length - 2; counter >= 0 && blkcount < 4; counter -= 2)
                    {
                        Bootsector[458 + blkcount] = dec2byte(Convert.ToInt32(hexstr.Substring(counter, 2), 16));
                        blkcount++;
                    }

                    //OFF 510 0X55 OFF 511 0XAA
                    Bootsector[510] = 0X55;
                    Bootsector[511] = 0XAA;

                }

            }

            return Bootsector;

        }

        #endregion
        /// <summary>

        /// methode that returns drivename of a given serialnumber
        /// </summary>
        public string getDriveLetterBySerialNumber(string serialNumber)
        {
            // The serial number is upper-cased before matching. The result is null when no USB
            // disk has this serial number or the disk has no letter.
            _serialNumber = serialNumber.ToUpper();
            matchSerialNumber();
            return _driveLetter;
        }

        public string getDriveNumberByDriveLetter(string driveLetter)
        {
            // A bare letter such as "e" becomes "E:", which is the form WMI uses for a logical
            // disk ID.
            _driveLetter = driveLetter.ToUpper();

            if (!_driveLetter.Contains(":"))
            {
                _driveLetter = _driveLetter + ":";
            }

            matchDriveLetter();
            return _driveNumber;
        }

        public string getSerialNumberByDriveLetter(string driveLetter)
        {
            _driveLetter = driveLetter.ToUpper();

            if (!_driveLetter.Contains(":"))
            {
                _driveLetter = _driveLetter + ":";
            }

            matchDriveLetter();
            return _serialNumber;
        }

        public ArrayList USBlist;

        /// <summary>
        /// list of drive letters on USB or SCSI disks
        /// </summary>
        public ArrayList getUSBDriveList()
        {
            USBlist = new ArrayList();


            try
            {
                ManagementObjectSearcher searcher =
                new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDiskToPartition");

                foreach (ManagementObject partition in searcher.Get())
                {

                    // The WMI reference holds its key in quotes. For example,
                    // Win32_LogicalDisk.DeviceID="E:" gives "E:". The Contains check keeps one
                    // entry per letter.
                    string Dependent = getValueInQuotes((partition["Dependent"]).ToString());

                    if (!(USBlist.Contains(Dependent)))
                    {
                        String Antecedent = getValueInQuotes(partition["Antecedent"].ToString());

                        string[] splitValues = Antecedent.Split(',');

                        // The antecedent looks like "Disk #1, Partition #0". The part before the
                        // comma is "Disk #1", and removing the six characters "Disk #" leaves "1".
                        string disknumber = (splitValues[0].Remove(0, 6)).Trim();

                        ManagementObjectSearcher disksearcher =
                        new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");

                        //visit each 
                        foreach (ManagementObject disk in disksearcher.Get())
                        {
                            // SCSI is accepted here along with USB. The match methods below accept
                            // USB only, so a SCSI letter from this list maps to no serial number.
                            if ((disk["Name"].ToString() == "\\\\.\\PHYSICALDRIVE" + disknumber)
                                &&
                                ((disk["InterfaceType"].ToString() == "USB")
                                ||
                                (disk["InterfaceType"].ToString() == "SCSI")))
                            {

                                USBlist.Add(Dependent);


                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                // The exception is rethrown unchanged, so callers see the WMI failure itself.
                throw;

            }

            return USBlist;
        }

        /// <summary>
        /// create new device Handle
        /// </summary>
        public bool createDevHandle(string driveLetter)
        {
            _driveLetter = driveLetter.ToUpper();

            if (!_driveLetter.Contains(":"))
            {
                _driveLetter = _driveLetter + ":";
            }

            // \\.\H:

            string volumePath = string.Format(@"\\.\{0}", _driveLetter);

            // The volume is opened by its letter, for example \\.\E:, and not by its physical
            // drive. The handle is read only and shares read and write access, so other openers
            // are not blocked. A handle still open from an earlier call is closed first.
            closeDevHandle();
            _deviceHandle = CreateFile(volumePath, GENERIC_READ, FILE_SHARE_READ | FILE_SHARE_WRITE,
                                 IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);

            //check if Handle is Valid
            if (_deviceHandle != INVALID_HANDLE_VALUE)
            {

                return true;
            }

            return false;
        }

        /// <summary>
        /// Close open handles, and close usb drive
        /// </summary>
        public void closeDevHandle()
        {
            // The field is reset after closing, so a second call, or a later lock, dismount or
            // geometry call, finds no open handle.
            if (_deviceHandle != INVALID_HANDLE_VALUE)
            {
                CloseHandle(_deviceHandle);
                _deviceHandle = INVALID_HANDLE_VALUE;
            }
        }

        /// <summary>
        /// get size of one drivesector in byte
        /// </summary>
        public int getSectorSize()
        {
            DISK_GEOMETRY diskGeometry = new DISK_GEOMETRY();

            IntPtr lpOutBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(diskGeometry));
            Marshal.StructureToPtr(diskGeometry, lpOutBuffer, false);
            int bytesReturned;


            if (_deviceHandle != INVALID_HANDLE_VALUE)
            {

                bool result = DeviceIoControl(_deviceHandle, IOCTL_DISK_GET_DRIVE_GEOMETRY,
                                         IntPtr.Zero, 0, lpOutBuffer,
                                         Marshal.SizeOf(typeof(DISK_GEOMETRY)),
                                         out bytesReturned, IntPtr.Zero);

                // The structure is read back even when the call fails, but it is only used when
                // result is true. -1 marks a failure or a handle that is not open.
                DISK_GEOMETRY geometry = (DISK_GEOMETRY)Marshal.PtrToStructure(lpOutBuffer, typeof(DISK_GEOMETRY));
                Marshal.FreeHGlobal(lpOutBuffer);

                if (result)
                {
                    return geometry.BytesPerSector;
                }
                else return -1;

            }
            else
            {
                Marshal.FreeHGlobal(lpOutBuffer);
                return -1;
            }

        }

        /// <summary>
        /// get the number of sectors on the drive
        /// </summary>
        public Int64 getSectorNumbers()
        {
            DISK_GEOMETRY diskGeometry = new DISK_GEOMETRY();

            IntPtr lpOutBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(diskGeometry));
            Marshal.StructureToPtr(diskGeometry, lpOutBuffer, false);
            int bytesReturned;

            if (_deviceHandle != INVALID_HANDLE_VALUE)
            {

                bool result = DeviceIoControl(_deviceHandle, IOCTL_DISK_GET_DRIVE_GEOMETRY,
                                         IntPtr.Zero, 0, lpOutBuffer,
                                         Marshal.SizeOf(typeof(DISK_GEOMETRY)),
                                         out bytesReturned, IntPtr.Zero);

                DISK_GEOMETRY geometry = (DISK_GEOMETRY)Marshal.PtrToStructure(lpOutBuffer, typeof(DISK_GEOMETRY));
                Marshal.FreeHGlobal(lpOutBuffer);

                if (result)
                {
                    // Cylinders is a 64-bit value, so the product is computed in 64 bits. For
                    // example, 1000 * 64 * 32 = 2,048,000 sectors.
                    return (geometry.Cylinders * geometry.TracksPerCylinder * geometry.SectorsPerTrack);
                }
                else return -1;

            }
            else
            {
                Marshal.FreeHGlobal(lpOutBuffer);
                return -1;
            }

        }
        /// <summary>
        /// get number of cylinders on the drive
        /// </summary>
        public Int64 getCylinders()
        {
            DISK_GEOMETRY diskGeometry = new DISK_GEOMETRY();

            IntPtr lpOutBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(diskGeometry));
            Marshal.StructureToPtr(diskGeometry, lpOutBuffer, false);
            int bytesReturned;

            if (_deviceHandle != INVALID_HANDLE_VALUE)
            {

                bool result = DeviceIoControl(_deviceHandle, IOCTL_DISK_GET_DRIVE_GEOMETRY,
                                         IntPtr.Zero, 0, lpOutBuffer,
                                         Marshal.SizeOf(typeof(DISK_GEOMETRY)),
                                         out bytesReturned, IntPtr.Zero);

                DISK_GEOMETRY geometry = (DISK_GEOMETRY)Marshal.PtrToStructure(lpOutBuffer, typeof(DISK_GEOMETRY));
                Marshal.FreeHGlobal(lpOutBuffer);

                if (result)
                {
                    return (geometry.Cylinders);
                }
                else return -1;

            }
            else
            {
                Marshal.FreeHGlobal(lpOutBuffer);
                return -1;
            }

        }
        /// <summary>
        /// get number of tracks per cylinders on the drive
        /// </summary>
        public Int64 getTracksPerCylinder()
        {
            DISK_GEOMETRY diskGeometry = new DISK_GEOMETRY();

            IntPtr lpOutBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(diskGeometry));
            Marshal.StructureToPtr(diskGeometry, lpOutBuffer, false);
            int bytesReturned;

            if (_deviceHandle != INVALID_HANDLE_VALUE)
            {

                bool result = DeviceIoControl(_deviceHandle, IOCTL_DISK_GET_DRIVE_GEOMETRY,
                                         IntPtr.Zero, 0, lpOutBuffer,
                                         Marshal.SizeOf(typeof(DISK_GEOMETRY)),
                                         out bytesReturned, IntPtr.Zero);

                DISK_GEOMETRY geometry = (DISK_GEOMETRY)Marshal.PtrToStructure(lpOutBuffer, typeof(DISK_GEOMETRY));
                Marshal.FreeHGlobal(lpOutBuffer);

                if (result)
                {
                    return (geometry.TracksPerCylinder);
                }
                else return -1;

            }
            else
            {
                Marshal.FreeHGlobal(lpOutBuffer);
                return -1;
            }

        }
        /// <summary>
        /// get number of tracksPrSector on the drive
        /// </summary>
        public Int64 getSectorsPerTrack()
        {
            DISK_GEOMETRY diskGeometry = new DISK_GEOMETRY();

            IntPtr lpOutBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(diskGeometry));
            Marshal.StructureToPtr(diskGeometry, lpOutBuffer, false);
            int bytesReturned;

            if (_deviceHandle != INVALID_HANDLE_VALUE)
            {

                bool result = DeviceIoControl(_deviceHandle, IOCTL_DISK_GET_DRIVE_GEOMETRY,
                                         IntPtr.Zero, 0, lpOutBuffer,
                                         Marshal.SizeOf(typeof(DISK_GEOMETRY)),
                                         out bytesReturned, IntPtr.Zero);

                DISK_GEOMETRY geometry = (DISK_GEOMETRY)Marshal.PtrToStructure(lpOutBuffer, typeof(DISK_GEOMETRY));
                Marshal.FreeHGlobal(lpOutBuffer);

                if (result)
                {
                    return (geometry.SectorsPerTrack);
                }
                else return -1;

            }
            else
            {
                Marshal.FreeHGlobal(lpOutBuffer);
                return -1;
            }
        }

        /// <summary>
        /// Lock the drive
        /// </summary>
        public bool lockVolume()
        {
            bool returnVal = false;

            if (_deviceHandle != INVALID_HANDLE_VALUE)
            {
                int lpBytesReturned;
                // The volume can only be locked while no other handle has files open on it. The
                // result is false when the handle is not open.
                returnVal =
                 DeviceIoControl(_deviceHandle, FSCTL_LOCK_VOLUME, IntPtr.Zero, 0,
                     IntPtr.Zero, 0, out lpBytesReturned, IntPtr.Zero);
            }

            return returnVal;
        }

        /// <summary>
        /// unlock the drive
        /// </summary>
        public bool unlockVolume()
        {
            bool returnVal = false;

            if (_deviceHandle != INVALID_HANDLE_VALUE)
            {
                int lpBytesReturned;
                returnVal =
                DeviceIoControl(_deviceHandle, FSCTL_UNLOCK_VOLUME, IntPtr.Zero, 0,
                    IntPtr.Zero, 0, out lpBytesReturned, IntPtr.Zero);
            }

            return returnVal;
        }

        /// <summary>
        /// dismount the drive
        /// </summary>
        public bool dismountVolume()
        {
            bool returnVal = false;

            if (_deviceHandle != INVALID_HANDLE_VALUE)
            {
                int lpBytesReturned;
                // Dismounting forces the file system off the volume, so files still open through
                // other handles stop working.
                returnVal =
                DeviceIoControl(_deviceHandle, FSCTL_DISMOUNT_VOLUME, IntPtr.Zero, 0,
                    IntPtr.Zero, 0, out lpBytesReturned, IntPtr.Zero);
            }

            return returnVal;
        }

        public void removeDosDevice(string driveLetter)
        {
            _driveLetter = driveLetter.ToUpper();

            uint retval = QueryDosDevice(_driveLetter, _USBNtDeviceName, MAX_PATH);
            if (retval != 0)
            {
                // The exact-match removal needs the same target text that QueryDosDevice just
                // returned. That target stays in _USBNtDeviceName, so addDosDevice can restore it
                // later.
                DefineDosDevice(DDD_RAW_TARGET_PATH | DDD_REMOVE_DEFINITION | DDD_EXACT_MATCH_ON_REMOVE, _driveLetter, _USBNtDeviceName);
            }

        }

        public void addDosDevice(string driveLetter)
        {
            StringBuilder sb = new StringBuilder(MAX_PATH);

            _driveLetter = driveLetter.ToUpper();

            uint retval = QueryDosDevice(_driveLetter, sb, MAX_PATH);
            if (retval == 0)
            {
                // The letter is only redefined when it is currently unmapped. The target reused
                // here is the one saved by the last removeDosDevice call on this instance, so
                // removeDosDevice must run first.
                DefineDosDevice(DDD_RAW_TARGET_PATH, _driveLetter, _USBNtDeviceName);
            }

        }

        public void delMountPoint(string driveLetter)
        {
            driveLetter = driveLetter.ToUpper() + "\\";

            // The volume GUID name is saved in _vol_name before the mount point is deleted,
            // because after deletion it can no longer be looked up from the letter. addMountPoint
            // depends on this saved name.
            GetVolumeNameForVolumeMountPoint(driveLetter, _vol_name, _vol_name.Capacity);
            DeleteVolumeMountPoint(driveLetter);
        }

        public void addMountPoint(string driveLetter)
        {
            // The mount point API expects a trailing backslash, for example "E:\". The volume name
            // comes from the last delMountPoint call on this instance.
            driveLetter = driveLetter.ToUpper() + "\\";

            SetVolumeMountPoint(driveLetter, _vol_name.ToString());
        }


        #region internal access only functions

        /// <summary>
        /// search for a given driveletter
        /// </summary>
        private void matchDriveLetter()
        {
            try
            {
                ManagementObjectSearcher searcher =
                new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDiskToPartition");

                foreach (ManagementObject partition in searcher.Get())
                {

                    string Dependent = getValueInQuotes((partition["Dependent"]).ToString());

                    String Antecedent = getValueInQuotes(partition["Antecedent"].ToString());

                    string[] splitValues = Antecedent.Split(',');

                    string disknumber = (splitValues[0].Remove(0, 6)).Trim();

                    // Only the first partition whose letter matches is used. Both fields are
                    // cleared on each non-matching row, so they end up null when no letter
                    // matches.
                    if (Dependent == _driveLetter)
                    {

                        _driveNumber = disknumber;

                        ManagementObjectSearcher disksearcher =
                        new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");

                        //visit each 
                        foreach (ManagementObject disk in disksearcher.Get())
                        {
                            // The single & evaluates both sides on every disk. Only a USB disk
                            // yields a serial number, so a SCSI disk leaves _serialNumber null.
                            if ((disk["Name"].ToString() == "\\\\.\\PHYSICALDRIVE" + disknumber)
                                &
                                (disk["InterfaceType"].ToString() == "USB"))
                            {

                                
                                _serialNumber = parseSerialFromDeviceID( disk["PNPDeviceID"].ToString());
                                  break;

                            }
                            else
                                _serialNumber = null;
                        }
                       
                        break;
                    }
                    else
                    {
                        _driveNumber = null;
                        _serialNumber = null;
                    }

                }
            }
            catch (System.Exception)
            {
                throw;

            }
        }

        /// <summary>
        /// search for a given serialnumber
        /// </summary>
        private void matchSerialNumber()
        {
            try
            {
                ManagementObjectSearcher disksearcher =
                new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");

                //visit each 
                foreach (ManagementObject disk in disksearcher.Get())
                {
                    string serialNumber =
                    parseSerialFromDeviceID(disk["PNPDeviceID"].ToString());

                    string DiskName = disk["Name"].ToString();

                    // The serial number is compared in upper case, because the caller upper-cases
                    // it. A device ID serial in lower case never matches.
                    if ((serialNumber == _serialNumber)
                        &
                        (disk["InterfaceType"].ToString() == "USB"))
                    {
                        ManagementObjectSearcher searcher =
                        new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDiskToPartition");

                        foreach (ManagementObject partition in searcher.Get())
                        {
                            String Antecedent = getValueInQuotes(partition["Antecedent"].ToString());

                            string[] splitValues = Antecedent.Split(',');

                            string disknumber = (splitValues[0].Remove(0, 6)).Trim();

                            // The first partition on the matching disk supplies the letter, so a
                            // disk with several letters returns only one of them.
                            if (DiskName == "\\\\.\\PHYSICALDRIVE" + disknumber)
                            {

                                _driveLetter = getValueInQuotes((partition["Dependent"]).ToString());
                                break;
                            }
                            else
                                _driveLetter = null;
                        }

                        break;

                    }
                    else
                        _driveLetter = null;

                }
            }
            catch (System.Exception)
            {
                throw;

            }
        }

        private string getValueInQuotes(string inValue)
        {
            // The input must contain at least two double quotes. Without them, Substring gets a
            // negative length and throws.
            int posFrom = inValue.IndexOf("\"");

            int posTo = inValue.IndexOf("\"", posFrom + 1);

            return inValue.Substring(posFrom + 1, posTo - posFrom - 1);
        }

        private string parseSerialFromDeviceID(string deviceId)
        {
            // The serial number is taken from the last backslash segment, up to the first '&'. For
            // example, "USBSTOR\DISK&X\ABC123&0" gives "ABC123". A segment with no '&' is returned
            // whole.
            string[] splitDeviceId = deviceId.Split('\\');

            int arrayLen = splitDeviceId.Length - 1;

            string[] serialArray = splitDeviceId[arrayLen].Split('&');

            return serialArray[0];
        }
        #endregion
    }
