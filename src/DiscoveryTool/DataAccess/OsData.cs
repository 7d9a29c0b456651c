using System;
using Microsoft.Win32;

namespace DiscoveryTool.DataAccess
{
    /// <summary>
    /// Facts of the host: its name and OS from Environment, its board and CPU from the hardware
    /// description that Windows keeps in the registry. A value that can't be read is "Unknown".
    /// </summary>
    public class OsData
    {
        private const string HardwareDescription = @"HARDWARE\DESCRIPTION\System\";

        public static string ComputerName { get { return Environment.MachineName; } }
        public static string ComputerManufacturer { get { return ReadHardware("BIOS", "SystemManufacturer"); } }
        public static string ComputerModel { get { return ReadHardware("BIOS", "SystemProductName"); } }
        public static string CpuBrandstring { get { return ReadHardware(@"CentralProcessor\0", "ProcessorNameString"); } }
        /// <summary>
        /// The vendor identifier, such as "GenuineIntel".
        /// </summary>
        public static string CpuManufacturer { get { return ReadHardware(@"CentralProcessor\0", "VendorIdentifier"); } }
        public static string OsVersion { get { return Environment.OSVersion.ToString(); } }

        private static string ReadHardware(string subKey, string name)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(HardwareDescription + subKey))
            {
                return (key?.GetValue(name) as string) ?? "Unknown";
            }
        }
    }
}
