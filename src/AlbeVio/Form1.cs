/*
 * Writes an install image to the USB stick chosen in the drop-down, by one of two routes. A Write
 * click first extracts the embedded 7-Zip and bootsect tools into the Temp folder and lists the
 * image with 7za to see whether it is a 7z archive. If it is, the click reads an image_format
 * marker from the archive to set gImg_OS_Type. A plain image, or a 7z of type 2, is written sector
 * by sector through USBDrive and RawReadWrite. Other 7z images get one NTFS partition from
 * diskpart, then 7za extracts onto it and bootsect rewrites its boot code. Long steps run on
 * worker threads while the UI thread pumps messages, with results passed back in fields such as
 * gErrorFlag, and Reset uses a diskpart script to leave one FAT32 partition.
 */
using System;
using System.Management;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Windows.Forms;

namespace AlbeVio
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// The three tool paths below point into the Temp folder. WriteImageButton_Click writes the
        /// tools there before it uses them, and deletes them again at CleanExit.
        /// </summary>
        public static string genv_temp_path = Environment.GetEnvironmentVariable("Temp");
        public static string gsevenza_path = Path.Combine(genv_temp_path, "7za.exe");
        public static string gsevenzg_path = Path.Combine(genv_temp_path, "7zG.exe");
        public static string gbootsect_path = Path.Combine(genv_temp_path, "bootsect.exe");
        /// <summary>
        /// Holds the image path wrapped in double quotes, so it can be placed straight into 7za
        /// command lines even when the path contains spaces.
        /// </summary>
        public static string gimagefile_path = "";
        public static string usb_label_string = "";
        /// <summary>
        /// These two fields are the only inputs unzip_file reads. The caller sets both before it
        /// starts the extraction thread.
        /// </summary>
        public static string g7z_source_file = "";
        public static string g7z_target_folder = "";
        /// <summary>
        /// Physical disk number that the diskpart methods put after "sel dis". Each of those
        /// methods does nothing when it is null.
        /// </summary>
        public static string gdrive_number = "";

        /// <summary>
        /// Holds the diskpart exit code, or 1 when the process could not be run. A clean method
        /// writes it on a worker thread, and the UI thread reads it only after that thread has
        /// ended.
        /// </summary>
        public static int gErrorFlag = 0;

        /// <summary>
        /// rw_usb_target is the \\.\physicaldriveN path built in the Write click. rw_usb_image
        /// follows the text box through ImagePathTextBox_TextChanged, except on the type 2 route,
        /// where it is replaced by the extracted file.
        /// </summary>
        private string rw_usb_target = null;
        private string rw_usb_image = null;
        /// <summary>
        /// 512 is only a starting value. WriteRawImageToUSB replaces it with
        /// usb_drive.getSectorSize() before any sector count is worked out.
        /// </summary>
        private long rw_sector_size = 512;
        private long rw_image_size = 0;
        private long rw_sector_count = 0;
        private USBDrive usb_drive = new USBDrive();
        public int format_progress = 0;

        public int gOS_Type = 0;
        /// <summary>
        /// Set in Form1_Load. A value of 1 allows the diskpart routes in the Write and Reset
        /// clicks.
        /// </summary>
        public int gOS_DiskPartSupport = 0;

        /// <summary>
        /// gImg_Format_Type is -1 for a plain image and 1 for a 7z archive. gImg_OS_Type is -1 when
        /// no marker was read, otherwise 1 to 4 for the keys searched. CleanExit sets both back to
        /// -1, so every click probes the image again.
        /// </summary>
        public int gImg_Format_Type = -1;
        public int gImg_OS_Type = -1;

        public Form1()
        {
            InitializeComponent();
            // The window title is set here, after InitializeComponent has built the controls.
            this.Text = "Image Writer 2.0.7";
        }

        /// <summary>
        /// Copies a manifest resource into a file at path, replacing any file already there. The
        /// whole stream is read into one buffer sized from the stream's length.
        /// </summary>
        private void ExtractResource(string resource, string path)
        {
            Stream s = this.GetType().Assembly.GetManifestResourceStream(resource);
            byte[] b = new byte[(int)s.Length];
            s.Read(b, 0, b.Length);
            File.WriteAllBytes(path, b);
        }

        /// <summary>
        /// Works as a toggle. If the box already holds a path, the click only clears it, which also
        /// empties rw_usb_image through TextChanged; otherwise it opens a dialog filtered to .img
        /// files.
        /// </summary>
        private void SelectImageButton_Click(object sender, EventArgs e)
        {
            if (ImagePathTextBox.Text.Length > 0)
            {
                ImagePathTextBox.Clear();
                return;
            }
            OpenFileDialog fdlg = new OpenFileDialog();
            fdlg.Title = "Select install image";
            fdlg.Filter = "Image Files (*.img)|*.img";
            
            fdlg.FilterIndex = 1;
            fdlg.RestoreDirectory = true;
            ImagePathTextBox.Clear();
            if (fdlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && fdlg.FileName.Length > 0)
            {
                ImagePathTextBox.Clear();
                ImagePathTextBox.Text = fdlg.FileName;
            }
            return;
        }

        /// <summary>
        /// Rebuilds the list each time it opens, so drives plugged in since the last opening
        /// appear. Each entry is the ToString of an item from getUSBDriveList.
        /// </summary>
        private void UsbDriveLetter_DropDown(object sender, EventArgs e)
        {
            ArrayList all_usb_list;
            UsbDriveLetter.Items.Clear();
            all_usb_list = usb_drive.getUSBDriveList();

            if (all_usb_list.Count > 0)
            {
                for (int i = 0; i < all_usb_list.Count; i++)
                {
                    UsbDriveLetter.Items.Add(all_usb_list[i].ToString());
                }
            }
            else
                MessageBox.Show("Please insert a USB flash drive.");

        }

        /// <summary>
        /// Shows each output line from format or diskpart in the status label. A null Data marks
        /// the end of the stream and leaves the label unchanged.
        /// </summary>
        private void ResetProgHandler(Object sendingProcess, DataReceivedEventArgs data)
        {
            if (data.Data != null)
            {
                toolStripStatusLabel1.Text = "[Waiting]" + data.Data;
            }

            Application.DoEvents();
        }

        /// <summary>
        /// Estimates extraction progress from how far free space on the target drive has dropped,
        /// checking every 500 ms until unzip_th ends. For example, a 2,000,000,000-byte source with
        /// 500,000,000 bytes used so far gives 25%. The caller's UI thread stays inside this loop,
        /// so the loop pumps messages itself.
        /// </summary>
        public void unzip_file_progress(Thread unzip_th)
        {
            DriveInfo MyDrive = new DriveInfo(UsbDriveLetter.Text);
            Int64 Avail_start = MyDrive.AvailableFreeSpace;
            Int64 Avail_curr;
            Int64 Avail_Diff;
            int temp_progress;

            while (unzip_th.IsAlive == true)
            {
                this.Update();
                Application.DoEvents();
                Avail_curr = MyDrive.AvailableFreeSpace;

                Avail_Diff = Avail_start - Avail_curr;
                temp_progress = (int)((Avail_Diff * 100) / g7z_source_file_size);

                // Extracted data can be larger than the compressed source, so the percentage is
                // capped at 100.
                if (temp_progress > 100)
                    temp_progress = 100;

                progress.prog_bar.Value = temp_progress;
                progress.prog_label.Text = temp_progress + "%";

                // For the same reason, the byte count shown in the status label is clamped to the
                // source size.
                if (Avail_Diff > g7z_source_file_size)
                    Avail_Diff = g7z_source_file_size;

                toolStripStatusLabel1.Text = "[Flashing]" + Avail_Diff + "/" + g7z_source_file_size;
                Thread.Sleep(500);

            }

        }

        /// <summary>
        /// Set from the image file's length in the Write click. unzip_file_progress uses it as the
        /// 100% mark.
        /// </summary>
        public static long g7z_source_file_size = 0;
        /// <summary>
        /// Runs 7za "x" on g7z_source_file into g7z_target_folder and blocks until it exits, so it
        /// is started on a worker thread. The exit code is not read, and any exception from
        /// starting the process is caught and discarded.
        /// </summary>
        public void unzip_file()
        {
            Process p = new Process();
            try
            {
                p.StartInfo.FileName = gsevenza_path;
                // In 7-Zip syntax the -o switch takes the folder with no space in between. The
                // caller has already quoted both paths.
                p.StartInfo.Arguments = " x " + g7z_source_file + " -o" + g7z_target_folder;

                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;

                p.Start();
                p.WaitForExit();

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs FORMAT.COM to make a FAT32 volume, using /Y so it does not prompt and adding /Q
        /// when the quick box is ticked. It returns format's exit code, or 1 after an error box
        /// when the process cannot be started.
        /// </summary>
        private int FormatUSB()
        {
            int exit_code = 0;
            try
            {
                Process format_proc = new Process();
                format_proc.StartInfo.FileName = "FORMAT.COM";

                if (QuickFormatCheckBox.Checked == true)
                {
                    // Adds a colon when the drive text has none: "E" becomes "E:", while "E:" is
                    // kept as it is.
                    if (UsbDriveLetter.Text.Contains(":") == false)
                    {
                        format_proc.StartInfo.Arguments = "/Y /Q /FS:FAT32 " + UsbDriveLetter.Text + ":";
                    }
                    else
                    {
                        format_proc.StartInfo.Arguments = "/Y /Q /FS:FAT32 " + UsbDriveLetter.Text;
                    }
                }
                else
                {
                    if (UsbDriveLetter.Text.Contains(":") == false)
                    {
                        format_proc.StartInfo.Arguments = "/Y /FS:FAT32 " + UsbDriveLetter.Text + ":";
                    }
                    else
                    {
                        format_proc.StartInfo.Arguments = "/Y /FS:FAT32 " + UsbDriveLetter.Text;
                    }
                }

                format_proc.StartInfo.UseShellExecute = false;
                format_proc.StartInfo.CreateNoWindow = true;
                // Output is redirected and handed line by line to ResetProgHandler, which starts
                // once BeginOutputReadLine is called.
                format_proc.StartInfo.RedirectStandardOutput = true;

                format_proc.OutputDataReceived += new DataReceivedEventHandler(ResetProgHandler);

                format_proc.Start();
                format_proc.BeginOutputReadLine();
                format_proc.WaitForExit();

                exit_code = format_proc.ExitCode;

            }
            catch (Exception e)
            {
                MessageBox.Show("Create format process failed!\n" + e.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }

            return exit_code;
        }

        /// <summary>
        /// Writes a diskpart script that selects disk gdrive_number, wipes it, creates one primary
        /// partition, quick-formats it as FAT32 and reassigns the drive letter. It then runs
        /// diskpart /s and stores the exit code in gErrorFlag. ResetUsbButton_Click runs it on a
        /// worker thread.
        /// </summary>
        private void CleanPartition()
        {
            string inputfile = Path.Combine(genv_temp_path, "diskpart_script");
            if (gdrive_number == null)
            {
            }
            else
            {
                try
                {
                    // Removes any script left over from an earlier run. File.Delete does not throw
                    // when the file is missing.
                    File.Delete(inputfile);
                    string drivename = UsbDriveLetter.Text;
                    // drivename[0] keeps only the letter: drive text "F:" gives the script line
                    // "assign letter=F".
                    string[] lines ={"sel dis " + gdrive_number, 
                    "clean", "create par pri", "format quick fs=fat32",
                    "assign letter=" + drivename[0], "exit"};


                    File.WriteAllLines(inputfile, lines);

                    Process p = new Process();
                    p.StartInfo.FileName = "diskpart.exe";
                    p.StartInfo.Arguments = "/s \"" + inputfile + "\"";

                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.RedirectStandardOutput = true;

                    p.OutputDataReceived += new DataReceivedEventHandler(ResetProgHandler);
                    // Lines reach the handler on the form's thread, which pumps while this runs.
                    p.SynchronizingObject = this;

                    p.Start();
                    p.BeginOutputReadLine();
                    p.WaitForExit();
                    gErrorFlag = p.ExitCode;

                    // The script is removed only after a normal run. When an exception is thrown,
                    // it stays in Temp until the next call deletes it.
                    File.Delete(inputfile);

                }
                catch (Exception e)
                {
                    gErrorFlag = 1;
                    MessageBox.Show("Clean partition process failed!\n" + e.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Same sequence as CleanPartition but formats NTFS with usb_label_string. Type 4 leaves
        /// out "active"; every other type marks the partition active. The result goes to
        /// gErrorFlag, as in CleanPartition.
        /// </summary>
        private void CleanPartitionAndActive()
        {
            string inputfile = Path.Combine(genv_temp_path, "diskpart_script");
            if (gdrive_number == null)
            {
            }
            else
            {
                try
                {
                    File.Delete(inputfile);
                    string drivename = UsbDriveLetter.Text;
                    if (gImg_OS_Type == 4)
                    {
                        string[] lines ={"sel dis " + gdrive_number, 
                        "clean", "create par pri", "format quick fs=ntfs label=" + usb_label_string,
                        "assign letter=" + drivename[0], "exit"};
                        File.WriteAllLines(inputfile, lines);
                    }
                    else
                    {
                        string[] lines ={"sel dis " + gdrive_number, 
                        "clean", "create par pri", "format quick fs=ntfs label=" + usb_label_string,
                        "assign letter=" + drivename[0], "active", "exit"};

                        File.WriteAllLines(inputfile, lines);
                    }




                    // Output is not redirected here, so no diskpart lines reach the status label
                    // during this clean.
                    Process p = new Process();
                    p.StartInfo.FileName = "diskpart.exe";
                    p.StartInfo.Arguments = "/s \"" + inputfile + "\"";

                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;

                    p.Start();
                    p.WaitForExit();
                    gErrorFlag = p.ExitCode;

                    File.Delete(inputfile);

                }
                catch (Exception e)
                {
                    gErrorFlag = 1;
                    MessageBox.Show("Clean partition process failed!\n" + e.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Runs the same diskpart sequence as CleanPartitionAndActive, but with the fixed label
        /// LANGPKGIMG and the partition always marked active. Output is redirected and read, but no
        /// handler is attached, so the lines are dropped.
        /// </summary>
        private void CleanPartitionAndActiveForLanguagePackage()
        {
            string inputfile = Path.Combine(genv_temp_path, "diskpart_script");
            if (gdrive_number == null)
            {
            }
            else
            {
                try
                {
                    File.Delete(inputfile);
                    string drivename = UsbDriveLetter.Text;
                    string[] lines ={"sel dis " + gdrive_number, 
                    "clean", "create par pri", "format quick fs=ntfs label=LANGPKGIMG",
                    "assign letter=" + drivename[0], "active", "exit"};

                    File.WriteAllLines(inputfile, lines);
                    Process p = new Process();
                    p.StartInfo.FileName = "diskpart.exe";
                    p.StartInfo.Arguments = "/s \"" + inputfile + "\"";

                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.RedirectStandardOutput = true;

                    p.Start();
                    p.BeginOutputReadLine();
                    p.WaitForExit();
                    gErrorFlag = p.ExitCode;

                    File.Delete(inputfile);

                }
                catch (Exception e)
                {
                    gErrorFlag = 1;
                    MessageBox.Show("Clean partition process failed!\n" + e.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Erases nothing itself. It returns 2 when no target is set or the user answers No, 1 when
        /// the device handle cannot be created, and 0 with a handle left open in usb_drive.
        /// WriteRawImageToUSB needs that open handle.
        /// </summary>
        int WipeOutUSBDevice()
        {
            DialogResult uresult;
            bool result;

            if (rw_usb_target == null)
            {
                MessageBox.Show("Please select a USB drive first!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return 2;
            }

            uresult = MessageBox.Show("All files in \"" + UsbDriveLetter.Text + "\" will be deleted!\nAre you sure?",
                                         "Confirm format",
                                         MessageBoxButtons.YesNo,
                                         MessageBoxIcon.Question);

            if (uresult == DialogResult.No)
            {
                return 2;
            }

            //
            // create device handle
            //
            result = usb_drive.createDevHandle(UsbDriveLetter.Text);
            if (!result)
            {
                MessageBox.Show("Cannot create device handle on target volume.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }



            return 0;
        }

        public RawWriteProgress progress;
        /// <summary>
        /// Needs the handle opened by WipeOutUSBDevice, and closes it on every path that returns.
        /// The sector count uses integer division: 1,000,000,000 bytes / 512 gives 1,953,125
        /// sectors, and any remainder smaller than one sector is not counted. After the size checks
        /// it locks and dismounts the volume, then RawReadWrite copies the data on a worker thread.
        /// It returns 0 only when that object reports isDone.
        /// </summary>
        int WriteRawImageToUSB()
        {
            rw_image_size = 0;
            rw_sector_count = 0;

            rw_sector_size = usb_drive.getSectorSize();

            FileInfo fileinfo = new FileInfo(rw_usb_image);
            rw_image_size = fileinfo.Length;

            rw_sector_count = rw_image_size / rw_sector_size;

            long number_of_sectors;
            number_of_sectors = usb_drive.getSectorNumbers();

            // Capacity is compared in sectors. An image of 1,953,125 sectors is refused when the
            // disk reports fewer than that.
            if (number_of_sectors < rw_sector_count)
            {
                usb_drive.closeDevHandle();
                MessageBox.Show("The capacity of target USB is too small.");
                return 1;
            }

            // An image smaller than one sector gives a count of zero, for example 300 / 512 = 0,
            // and is refused here.
            if ((rw_image_size < 1) || (rw_sector_count < 1))
            {
                usb_drive.closeDevHandle();
                MessageBox.Show("Invalid install image.");
                return 1;
            }

            //
            // Lock volume
            //
            if (usb_drive.lockVolume() == false)
            {
                //
                // lock volume error!
                //
                usb_drive.closeDevHandle();
                MessageBox.Show("Target USB volume cannot be locked.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }

            //
            // Dismount volume
            //
            if (usb_drive.dismountVolume() == false)
            {
                //
                // Dismount volume error!
                //
                usb_drive.unlockVolume();
                usb_drive.closeDevHandle();
                MessageBox.Show("Target USB volume cannot be unmounted.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }

            RawReadWrite RawReadWriteObj;
            try
            {
                RawReadWriteObj = new RawReadWrite();
                RawReadWriteObj.device_path = rw_usb_target;
                RawReadWriteObj.image_path = rw_usb_image;
                RawReadWriteObj.sector_count = rw_sector_count;
                RawReadWriteObj.sector_size = rw_sector_size;
                if (VerifyDataCheckBox.Checked == true)
                {
                    RawReadWriteObj.doVerify = true;
                }
                else
                {
                    RawReadWriteObj.doVerify = false;
                }

                // Routes the worker's messages and percentages into RawWriteProgress. Of the two,
                // only set hands its work over to the UI thread through Invoke.
                RawReadWriteObj.msgEvent += new RawReadWrite.outputEventHandler(progress.show);
                RawReadWriteObj.progEvent += new RawReadWrite.outputEventHandler(progress.set);

                ThreadStart myThreadDelegate = new ThreadStart(RawReadWriteObj.doReadWrite);
                Thread childThread = new Thread(myThreadDelegate);

                panel1.Enabled = false;

                progress.show("Flashing...");
                childThread.Start();
                // Spins until the thread reports alive or has already ended, so the next loop cannot
                // see IsAlive false before the thread has started.
                while (childThread.IsAlive == false && childThread.Join(0) == false)
                {
                }

                // Pumps messages with no pause until the worker ends. This lets the Invoke calls
                // made from progress.set run on this thread while the write goes on.
                while (childThread.IsAlive == true)
                {
                    this.Update();
                    Application.DoEvents();
                }
            }
            catch (Exception e)
            {
                usb_drive.unlockVolume();
                usb_drive.closeDevHandle();

                MessageBox.Show("Write device failed!\n" + e.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }

            panel1.Enabled = true;

            usb_drive.unlockVolume();
            usb_drive.closeDevHandle();

            // Whether the write succeeded is taken from RawReadWrite's isDone flag, not from the
            // absence of an exception.
            if (RawReadWriteObj.isDone == true)
                return 0;

            return 1;
        }

        /// <summary>
        /// Drives the whole write. It resolves the physical disk, extracts the tools, probes the
        /// image type and then takes the plain, raw-7z or NTFS route. Every early exit jumps to
        /// CleanExit, so the tool files are deleted and the panel is re-enabled whichever way the
        /// click ends.
        /// </summary>
        private void WriteImageButton_Click(object sender, EventArgs e)
        {

            rw_usb_target = null;
            string usb_drive_number = null;
            int format_count = 0;
            ProcessStartInfo pr_psi = new ProcessStartInfo();

            DebugTextBox.Clear();
            // Each click creates a fresh RawWriteProgress, wired to the status label, the progress
            // bar and the percent label.
            progress = new RawWriteProgress();
            progress.msg_label = toolStripStatusLabel1;
            progress.prog_bar = InstallProgressBar;
            progress.prog_label = label2;
            progress.reset();


            panel1.Enabled = false;

            gimagefile_path = "\"" + ImagePathTextBox.Text + "\"";

            // When the file does not exist, g7z_source_file_size keeps the value left by the
            // previous click.
            if (File.Exists(ImagePathTextBox.Text))
            {
                FileInfo fileinfo = new FileInfo(ImagePathTextBox.Text);
                g7z_source_file_size = fileinfo.Length;
            }

            //
            // Check the selected Daive Letter and Create device path
            //
            if (UsbDriveLetter.SelectedIndex != -1)
            {
                // A null number means the drive can no longer be mapped to a physical disk. The
                // selection is cleared, and the click stops.
                usb_drive_number = usb_drive.getDriveNumberByDriveLetter(UsbDriveLetter.Text);
                if (usb_drive_number == null)
                {
                    UsbDriveLetter.SelectedIndex = -1;

                    MessageBox.Show("Please insert a USB flash drive.");

                    goto CleanExit;
                }

                rw_usb_target = @"\\.\physicaldrive" + usb_drive_number;

                DebugTextBox.Text = rw_usb_target;

            }
            else
            {
                MessageBox.Show("Please select a USB drive first!");
                goto CleanExit;
            }

            //Extract embedded resource
            ExtractResource("AlbeVio.EmbedRes.7za.exe", gsevenza_path);
            ExtractResource("AlbeVio.EmbedRes.7zG.exe", gsevenzg_path);
            ExtractResource("AlbeVio.EmbedRes.bootsect.exe", gbootsect_path);

            //
            // Check the 7z file
            //
            pr_psi.FileName = gsevenza_path;
            // "l" lists the archive's contents. Only when the output contains "Type = 7z" is the
            // image treated as 7z; otherwise gImg_Format_Type stays -1 and the file goes down the
            // plain-image route.
            pr_psi.Arguments = " l " + gimagefile_path;
            pr_psi.UseShellExecute = false;
            pr_psi.CreateNoWindow = true;
            pr_psi.RedirectStandardOutput = true;
            using (Process pr_proc_start = Process.Start(pr_psi))
            using (StreamReader reader = pr_proc_start.StandardOutput)
            {
                // read out put result and check
                string result = reader.ReadToEnd();
                // find the key character
                string find_k = "Type = 7z";
                int i = result.IndexOf(find_k);
                if (i != -1)
                {
                    gImg_Format_Type = 1;
                }

                // Puts the match index and the format type into the status label.
                toolStripStatusLabel1.Text = Convert.ToString(i) + "  " + Convert.ToString(gImg_Format_Type);
            }

            //
            // Determine Image Type
            //

            if (gImg_Format_Type == 1)//7z
            {
                // Extracts only the entry named image_format into Temp and searches its text. The
                // keys are checked in a fixed order and a later match overwrites an earlier one,
                // so text holding both "Windows" and "Language" gives type 3.
                string temp_file = Path.Combine(genv_temp_path, "image_format");
                string windows_key = "Windows";
                string linux_key = "Linux";
                string language_key = "Language";
                string vms_key = "VMStoGo";
                pr_psi.FileName = gsevenza_path;
                pr_psi.Arguments = " x " + gimagefile_path + " image_format -o\"" + genv_temp_path + "\"";
                pr_psi.UseShellExecute = false;
                pr_psi.CreateNoWindow = true;
                pr_psi.RedirectStandardOutput = true;
                using (Process proc = Process.Start(pr_psi))
                {
                    // Waits for 7za to exit, reading its output first so a full pipe cannot stall
                    // it. If the marker file is not present afterwards, gImg_OS_Type stays -1 and
                    // the image takes the NTFS route with the install_img label.
                    proc.StandardOutput.ReadToEnd();
                    proc.WaitForExit();

                    if (File.Exists(temp_file))
                    {
                        string format_text = File.ReadAllText(temp_file);

                        int i = format_text.IndexOf(windows_key);
                        if (i != -1)
                        {
                            gImg_OS_Type = 1;
                        }

                        i = format_text.IndexOf(linux_key);
                        if (i != -1)
                        {
                            gImg_OS_Type = 2;
                        }

                        i = format_text.IndexOf(language_key);
                        if (i != -1)
                        {
                            gImg_OS_Type = 3;
                        }

                        i = format_text.IndexOf(vms_key);
                        if (i != -1)
                        {
                            gImg_OS_Type = 4;
                        }
                    }
                }
                // The marker file is removed whether or not it was found. File.Delete does not
                // throw when it is missing.
                File.Delete(temp_file);
            }

            //
            // Flashing
            //
            if (gImg_Format_Type == -1)// old img format
            {
                // On this route rw_usb_image is the text-box path. WipeOutUSBDevice asks for
                // confirmation and opens the handle, and WriteRawImageToUSB then copies the file
                // as it is.
                if ((rw_usb_image == null) || (rw_usb_image.Length == 0))
                {
                    MessageBox.Show("Please select an install image.");

                    goto CleanExit;
                }

                //Format USB
                int ret;
                ret = WipeOutUSBDevice();
                if (ret > 0)
                {
                    // A return of 2 means the user cancelled or no drive was set, so only a return
                    // of 1 shows "Clean USB failed!".
                    if (ret == 1)
                    {
                        MessageBox.Show("Clean USB failed!");

                        goto CleanExit;
                    }

                    goto CleanExit;
                }

                //Write to USB
                ret = WriteRawImageToUSB();
                if (ret > 0)
                {
                    if (ret == 1)
                    {
                        MessageBox.Show("Flash failed!");

                        goto CleanExit;
                    }
                    goto CleanExit;
                }

            }
            else
            {
                if (gImg_Format_Type == 1)//7z
                {
                    //////////////////////////////////////////////////////////////////////////////////////
                    //Raw image uncompress
                    if (gImg_OS_Type == 2)
                    {
                        // For type 2, the handle is opened first and the whole archive is
                        // extracted into a Temp folder. A fixed file from that folder is then
                        // written raw, and its oem folder is copied to the stick.
                        string source_path = Path.Combine(genv_temp_path, "ptemp_image_folder");

                        int ret;
                        ret = WipeOutUSBDevice();
                        if (ret > 0)
                        {
                            if (ret == 1)
                            {
                                MessageBox.Show("Clean USB failed!");
                            }
                            goto CleanExit;
                        }

                        // Any earlier extraction folder is removed first, so old files are not
                        // mixed in with the new ones.
                        if (Directory.Exists(source_path))
                        {
                            DeleteDirectory(source_path);
                        }

                        Directory.CreateDirectory(source_path);

                        g7z_source_file = gimagefile_path;
                        g7z_target_folder = "\"" + source_path + "\"";

                        ThreadStart unzip_th = new ThreadStart(unzip_file);
                        Thread childThread = new Thread(unzip_th);

                        childThread.Start();
                        while (childThread.IsAlive == false && childThread.Join(0) == false)
                        {
                        }

                        // No size estimate is made on this route. The bar cycles from 1 to 100
                        // every 50 ms only to show that 7za is still running.
                        for (int i = 0; childThread.IsAlive == true; )
                        {
                            this.Update();
                            Application.DoEvents();

                            ++i;
                            if (i > 100)
                                i = 1;

                            progress.prog_bar.Value = i;

                            Thread.Sleep(50);
                        }


                        rw_usb_image = Path.Combine(genv_temp_path, "ptemp_image_folder\\vessapp2000_nvr_target_install_usb_raw.img");
                        if ((rw_usb_image == null) || (rw_usb_image.Length == 0))
                        {
                            MessageBox.Show("Please select an install image.");

                            goto CleanExit;
                        }

                        //Write to USB
                        ret = WriteRawImageToUSB();
                        if (ret > 0)
                        {
                            if (ret == 1)
                            {
                                MessageBox.Show("Flash failed!");

                                goto CleanExit;
                            }
                            goto CleanExit;
                        }

                        //////////////////////
                        //  Copye oem folder
                        //////////////////////
                        string oemfolder_path = Path.Combine(genv_temp_path, "ptemp_image_folder\\oem");
                        // The path is the drive text plus a separator, so "E:" gives "E:\oem".
                        string usboemfolder_path = UsbDriveLetter.Text + Path.DirectorySeparatorChar + "oem";
                        toolStripStatusLabel1.Text = "Copy OEM folder to USB...";
                        System.IO.Directory.CreateDirectory(usboemfolder_path);
                        CopyFolder(oemfolder_path, usboemfolder_path);
                        toolStripStatusLabel1.Text = usboemfolder_path + ",  " + UsbDriveLetter.Text;

                        //delete files
                        DeleteDirectory(source_path);

                    }
                    else
                    {
                        ////////////////////////////////////////////////////////////////////////////////////////
                        //OS:WINDOWS

                        //Check windows version
                        if (gOS_DiskPartSupport != 1)
                        {
                            OperatingSystem os = Environment.OSVersion;

                            MessageBox.Show("Doesn't support this image type on windows version %s", os.Version.ToString());
                            goto CleanExit;

                        }

                        // This route does not go through WipeOutUSBDevice, so it asks for
                        // confirmation itself.
                        DialogResult uresult = MessageBox.Show("All files in \"" + UsbDriveLetter.Text + "\" will be deleted!\nAre you sure?",
                                                     "Confirm format",
                                                     MessageBoxButtons.YesNo,
                                                     MessageBoxIcon.Question);

                        if (uresult == DialogResult.No)
                        {
                            goto CleanExit;
                        }

                        // Hands the disk number to CleanPartitionAndActive through the shared
                        // field before the thread starts.
                        gdrive_number = usb_drive_number;

                        // Picks the volume label: LANGPKGIMG for type 3, VMS_img for type 4 and
                        // install_img for all other types, including -1 when no marker was read.
                        if (gImg_OS_Type == 3)//lang package
                        {
                            usb_label_string = "LANGPKGIMG";
                        }
                        else if (gImg_OS_Type == 4)//vms backup
                        {
                            usb_label_string = "VMS_img";
                        }
                        else
                        {
                            usb_label_string = "install_img";
                        }

                        ThreadStart clean_th = new ThreadStart(CleanPartitionAndActive);
                        Thread childThread = new Thread(clean_th);

                        childThread.Start();
                        while (childThread.IsAlive == false && childThread.Join(0) == false)
                        {
                        }

                        // While diskpart runs, the status label shows "[Format]" followed by 1 to
                        // 16 dots, changing every 500 ms. format_count goes up before the dots are
                        // drawn and is reset to 0 after it passes 15, so the next tick shows one
                        // dot again.
                        for (int i = 0; childThread.IsAlive == true; ++i)
                        {
                            this.Update();
                            Application.DoEvents();

                            toolStripStatusLabel1.Text = "[Format]";

                            ++format_count;

                            for (int j = 0; j < format_count; ++j)
                                toolStripStatusLabel1.Text += ".";

                            if (format_count > 15)
                                format_count = 0;

                            Thread.Sleep(500);
                        }

                        // gErrorFlag is read only here, after the clean thread has ended.
                        if (gErrorFlag != 0)
                        {
                            MessageBox.Show("Clean USB failed!");
                            goto CleanExit;
                        }


                        // The UI thread sleeps for 30 seconds here without pumping messages, so
                        // the window does not repaint during the wait.
                        Thread.Sleep(30000);

                        g7z_source_file = gimagefile_path;
                        // The target is the drive root, so "E:" gives "E:\".
                        g7z_target_folder = UsbDriveLetter.Text + @"\";
                        ThreadStart unzip_th = new ThreadStart(unzip_file);
                        Thread childThread2 = new Thread(unzip_th);

                        childThread2.Start();
                        while (childThread2.IsAlive == false && childThread2.Join(0) == false)
                        {
                        }

                        // Blocks here, showing free-space progress, until the extraction thread
                        // ends.
                        unzip_file_progress(childThread2);

                        //Change boot code to NTFS type
                        if (gImg_OS_Type != 4)
                        {
                            ExtractResource("AlbeVio.EmbedRes.bootsect.exe", "bootsect.exe");
                            ProcessStartInfo psi = new ProcessStartInfo();
                            psi.CreateNoWindow = true;
                            psi.UseShellExecute = false;
                            psi.FileName = gbootsect_path;
                            psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                            psi.Arguments = "/nt60 " + UsbDriveLetter.Text;

                            using (Process ps = Process.Start(psi))
                            {
                                ps.WaitForExit();
                            }
                            File.Delete("bootsect.exe");
                        }


                    }
                }
            }

            // Reached only when no branch has jumped to CleanExit, so the bar is set to full here.
            progress.set("100");
            progress.show("Flashing success!");

            MessageBox.Show("Flash success!");

        // Every path through the click ends here. The tool files are deleted, the type fields are
        // reset so the next click probes again, and the panel is re-enabled.
        CleanExit:
            //Cleanup 7zexe
            File.Delete(gsevenza_path);
            File.Delete(gsevenzg_path);
            File.Delete(gbootsect_path);


            gImg_Format_Type = -1;
            gImg_OS_Type = -1;

            panel1.Enabled = true;

        }

        private void ImagePathTextBox_TextChanged(object sender, EventArgs e)
        {
            // Keeps rw_usb_image in step with the box, whether the path came from the dialog or
            // was typed by hand.
            rw_usb_image = ImagePathTextBox.Text;
        }

        /// <summary>
        /// Deletes a folder tree depth-first. Each file's attributes are set to Normal first so
        /// read-only files can be deleted, and Directory.Delete with recursive set to false
        /// succeeds because the loops have already emptied the folder.
        /// </summary>
        public static void DeleteDirectory(string target_dir)
        {
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }

            Directory.Delete(target_dir, false);
        }

        /// <summary>
        /// Copies a folder tree, creating destination folders as needed. File.Copy is called
        /// without overwrite, so it throws if a destination file already exists.
        /// </summary>
        public static void CopyFolder(string sourceFolder, string destFolder)
        {
            if (!Directory.Exists(destFolder))
                Directory.CreateDirectory(destFolder);
            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);
                File.Copy(file, dest);
            }
            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                string dest = Path.Combine(destFolder, name);
                CopyFolder(folder, dest);
            }
        }

        /// <summary>
        /// Resets the stick to one FAT32 partition through CleanPartition on a worker thread.
        /// CleanPartition shows its own error box when diskpart cannot run, and leaves diskpart's
        /// exit code in gErrorFlag.
        /// </summary>
        private void ResetUsbButton_Click(object sender, EventArgs e)
        {
            panel1.Enabled = false;
            if (UsbDriveLetter.SelectedIndex != -1)
            {

                //
                //Reset USB by diskpart
                //
                string usb_drive_number = null;
                usb_drive_number = usb_drive.getDriveNumberByDriveLetter(UsbDriveLetter.Text);
                if (usb_drive_number == null)
                {
                    UsbDriveLetter.SelectedIndex = -1;

                    MessageBox.Show("Please insert a USB flash drive.");

                    panel1.Enabled = true;
                    return;
                }
                DebugTextBox.Text = @"\\.\physicaldrive" + usb_drive_number;

                int ret = 0;
                // When diskpart support is not 1, ret is set to 1 and "Format aborted!" is shown
                // without touching the disk.
                if (gOS_DiskPartSupport == 1)
                {
                    gdrive_number = usb_drive_number;
                    ThreadStart threadDelegate = new ThreadStart(CleanPartition);
                    Thread th = new Thread(threadDelegate);

                    th.Start();
                    while (th.IsAlive == false && th.Join(0) == false)
                    {
                    }
                    // Pumping messages here lets CleanPartition's output lines, handed to the form
                    // through SynchronizingObject, reach the status label.
                    for (int i = 0; th.IsAlive == true; ++i)
                    {
                        this.Update();
                        Application.DoEvents();
                    }

                    // gErrorFlag is read only after the clean thread has ended, so it holds this
                    // run's exit code or 1.
                    ret = gErrorFlag;
                }
                else
                {
                    ret = 1;
                }

                if (ret == 0)
                {
                    toolStripStatusLabel1.Text = "Reset USB success!";
                    MessageBox.Show("Reset USB success!\n", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    toolStripStatusLabel1.Text = "Format aborted!";
                    MessageBox.Show("Format aborted!\n", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                panel1.Enabled = true;
            }
            else
            {
                MessageBox.Show("Please select a USB drive first!");
                panel1.Enabled = true;
            }
        }

        /// <summary>
        /// Works out diskpart support from the OS major version, with 6 or above counting as
        /// supported, and then sets the flag to 1 anyway. After load the flag is therefore 1
        /// whatever the version, and the status label shows both values.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            OperatingSystem os = Environment.OSVersion;
            Version version = os.Version;

            int major_version = version.Major;
            if (major_version < 6)
            {
                gOS_DiskPartSupport = 0;
            }
            else
            {
                gOS_DiskPartSupport = 1;
            }
            //forcely set !
            gOS_DiskPartSupport = 1;

            toolStripStatusLabel1.Text = "OS ver:" + os.Version.ToString() + " DiskPart:" + gOS_DiskPartSupport;
        }

        /// <summary>
        /// Links the form's status label, percent label and progress bar, so the raw writer's
        /// events can report to them. set expects a whole-number percentage as text.
        /// </summary>
        public class RawWriteProgress
        {
            public ToolStripStatusLabel msg_label;
            public Label prog_label;
            public ProgressBar prog_bar;

            private delegate void SetTextCallback(string text);

            /// <summary>
            /// Example: set("40") gives the label "40%" and the bar 40. When called from a worker,
            /// each check calls set again on the UI thread, and that call updates both controls, so
            /// the update runs twice. Text that is not a number makes int.Parse throw, and a value
            /// above the bar's Maximum of 100 is refused by ProgressBar.
            /// </summary>
            public void set(string prog)
            {

                if (prog_label.InvokeRequired)
                {
                    SetTextCallback d = new SetTextCallback(set);
                    this.prog_label.Invoke(d, new object[] { prog });
                }
                else
                {
                    this.prog_label.Text = prog + "%";
                }

                if (prog_bar.InvokeRequired)
                {
                    SetTextCallback d = new SetTextCallback(set);
                    this.prog_bar.Invoke(d, new object[] { prog });
                }
                else
                {
                    this.prog_bar.Value = int.Parse(prog);
                }

            }

            public void show(string msg)
            {
                // Unlike set, this writes the text directly, with no thread check.
                this.msg_label.Text = msg;
            }

            /// <summary>
            /// Sets the bar to a 0 to 100 scale to match the percentages, and clears both labels.
            /// The Update calls make the cleared controls repaint at once.
            /// </summary>
            public void reset()
            {
                prog_bar.Maximum = 100;
                prog_bar.Value = 0;
                prog_label.Text = "";
                msg_label.Text = "";
                prog_bar.Update();
                prog_label.Update();
            }
        }

        /// <summary>
        /// Disposes the designer's component container only when disposing is true, then passes the
        /// call on to the base Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
