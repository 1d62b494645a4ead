// Stand-in for WMI (System.Management), which Mono leaves unimplemented. It answers the two queries
// that USBDrive makes from the folder of stand-in disks named by STUB_DISKS (README):
// Win32_DiskDrive has a row per line "<n> <InterfaceType> <PNPDeviceID>" of its file "disks", and
// Win32_LogicalDiskToPartition a row per letter link "<L>:" to "PHYSICALDRIVE<n>".
// stubs/run puts it before the GAC's through MONO_PATH; the program stays compiled against the real one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Management
{
    public class ManagementBaseObject
    {
        internal Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            // An unknown property throws KeyNotFoundException here, where WMI throws
            // ManagementException.
            get { return properties[propertyName]; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class ManagementObjectCollection
    {
        internal List<ManagementObject> rows = new List<ManagementObject>();

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(rows.GetEnumerator());
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            IEnumerator<ManagementObject> rows;

            internal ManagementObjectEnumerator(IEnumerator<ManagementObject> rows)
            {
                this.rows = rows;
            }

            public ManagementBaseObject Current
            {
                get { return rows.Current; }
            }

            object IEnumerator.Current
            {
                get { return rows.Current; }
            }

            public bool MoveNext()
            {
                return rows.MoveNext();
            }

            public void Reset()
            {
                rows.Reset();
            }

            public void Dispose()
            {
                rows.Dispose();
            }
        }
    }

    public class ManagementObjectSearcher
    {
        [DllImport("libc", SetLastError = true)]
        static extern int readlink(string path, byte[] buffer, int size);

        string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            ManagementObjectCollection result = new ManagementObjectCollection();
            string disks = Environment.GetEnvironmentVariable("STUB_DISKS");
            // Only the word after the last space is read. A WHERE clause, which WMI honours,
            // leaves no class name here and throws.
            string wmiClass = query.Substring(query.LastIndexOf(' ') + 1);
            if (wmiClass == "Win32_DiskDrive")
            {
                string list = string.IsNullOrEmpty(disks) ? null : Path.Combine(disks, "disks");
                if (list != null && File.Exists(list))
                {
                    foreach (string line in File.ReadAllLines(list).Where(l => l.Trim().Length > 0))
                    {
                        string[] fields = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                        result.rows.Add(Row("Name", @"\\.\PHYSICALDRIVE" + fields[0], "InterfaceType", fields[1], "PNPDeviceID", fields[2]));
                    }
                }
            }
            else if (wmiClass == "Win32_LogicalDiskToPartition")
            {
                if (!string.IsNullOrEmpty(disks) && Directory.Exists(disks))
                {
                    foreach (string link in Directory.GetFileSystemEntries(disks, "?:").OrderBy(l => l))
                    {
                        byte[] target = new byte[1024];
                        int length = readlink(link, target, target.Length);
                        string disk = length > 0 ? Path.GetFileName(Encoding.UTF8.GetString(target, 0, length)) : "";
                        if (!disk.StartsWith("PHYSICALDRIVE"))
                            continue;
                        // Every letter maps to partition #0 here, unlike WMI, which names the
                        // partition actually holding the volume.
                        result.rows.Add(Row(
                            "Antecedent", @"\\STUB\root\cimv2:Win32_DiskPartition.DeviceID=""Disk #" + disk.Substring(13) + @", Partition #0""",
                            "Dependent", @"\\STUB\root\cimv2:Win32_LogicalDisk.DeviceID=""" + Path.GetFileName(link) + @""""));
                    }
                }
            }
            else
                throw new NotSupportedException("The WMI stand-in does not answer: " + query);
            return result;
        }

        static ManagementObject Row(params string[] namesAndValues)
        {
            ManagementObject row = new ManagementObject();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                row.properties[namesAndValues[i]] = namesAndValues[i + 1];
            return row;
        }
    }
}
