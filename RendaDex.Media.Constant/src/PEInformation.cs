using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// This machine's state for the desktop: boot time, memory, disks, CPU load and network
    /// speed, read from /proc where the system has it (Linux), else from what .NET offers.
    /// </summary>
    public static class PEInformation
    {
        public static DateTime WindowsStartTime()
        {
            if (File.Exists("/proc/uptime"))
            {
                double seconds = double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture);
                return DateTime.Now.AddSeconds(-seconds);
            }
            return DateTime.Now.AddMilliseconds(-Environment.TickCount);
        }

        /// <summary>
        /// "used MB/total MB" of the physical memory.
        /// </summary>
        public static string GetMemInfo
        {
            get
            {
                if (!File.Exists("/proc/meminfo")) return string.Empty;
                var info = File.ReadAllLines("/proc/meminfo").Select(l => l.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries))
                    .ToDictionary(f => f[0], f => long.Parse(f[1]));
                long total = info["MemTotal"] / 1024, available = info["MemAvailable"] / 1024;
                return string.Format("{0}MB/{1}MB", total - available, total);
            }
        }

        /// <summary>
        /// "name used GB/total GB" of each fixed disk, separated by ";".
        /// </summary>
        public static string HardDisk
        {
            get
            {
                return string.Join(";", DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady && d.TotalSize > 0)
                    .Select(d => string.Format("{0} {1:0.0}GB/{2:0.0}GB", d.Name, (d.TotalSize - d.TotalFreeSpace) / 1073741824.0, d.TotalSize / 1073741824.0)));
            }
        }

        /// <summary>
        /// The CPU load in percent over a short sample, e.g. "12.5%".
        /// </summary>
        public static string CpuLoad
        {
            get
            {
                if (!File.Exists("/proc/stat")) return string.Empty;
                long[] first = CpuTimes();
                Thread.Sleep(200);
                long[] second = CpuTimes();
                double total = second[0] - first[0], idle = second[1] - first[1];
                return string.Format("{0:0.0}%", total <= 0 ? 0 : 100.0 * (total - idle) / total);
            }
        }

        /// <summary>
        /// The bytes a second received and sent on all interfaces but loopback, over a short
        /// sample, e.g. "down 1.2KB/s up 0.3KB/s".
        /// </summary>
        public static string GetNetworkCurrentSpeed
        {
            get
            {
                long[] first = NetBytes();
                Thread.Sleep(200);
                long[] second = NetBytes();
                return string.Format("down {0:0.0}KB/s up {1:0.0}KB/s", (second[0] - first[0]) * 5 / 1024.0, (second[1] - first[1]) * 5 / 1024.0);
            }
        }

        public static IPAddress GetLocalIPv4()
        {
            return Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
        }

        // total and idle jiffies of all CPUs
        private static long[] CpuTimes()
        {
            long[] fields = File.ReadLines("/proc/stat").First().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(long.Parse).ToArray();
            return new[] { fields.Sum(), fields[3] + (fields.Length > 4 ? fields[4] : 0) };
        }

        // bytes received and sent
        private static long[] NetBytes()
        {
            var stats = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetIPv4Statistics()).ToList();
            return new[] { stats.Sum(s => s.BytesReceived), stats.Sum(s => s.BytesSent) };
        }
    }
}
