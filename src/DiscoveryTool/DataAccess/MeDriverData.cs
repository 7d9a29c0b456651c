using System;
using System.Runtime.InteropServices;

namespace DiscoveryTool.DataAccess
{
    /// <summary>
    /// Reads the management engine firmware through the HECI driver's wrapper library that ships
    /// beside the tool.
    /// </summary>
    public class MeDriverData
    {
        /// <summary>
        /// The values are the engine numbers that the wrapper library reports.
        /// </summary>
        public enum PlatformType
        {
            NotAvailable,
            ME,
            TXE,
            SPS,
            CSME,
        }

        /// <summary>
        /// 10 = could not determine Model, 11 = could not determine version; BizLogic sets the rest.
        /// </summary>
        public int errorCode { get; set; }
        public bool DllFilePresent { get; set; }
        public PlatformType FwPlatformType { get; set; }
        public MeData.FwuInfo.PlatformType FwuPlatformType { get; set; }
        public MeData.Versions FwVersions { get; set; }

        public MeDriverData()
        {
            int engine = 0, fwuType = 0, read;
            var versions = new ushort[8];
            try
            {
                read = IntPtr.Size == 8
                    ? NativeMethods64.HeciGetFirmware(out engine, out fwuType, versions)
                    : NativeMethods32.HeciGetFirmware(out engine, out fwuType, versions);
                DllFilePresent = true;
            }
            catch (DllNotFoundException)
            {
                read = -1;
            }

            if (read < 0) // no library, or the driver does not answer
            {
                errorCode = 10; // 10 = could not determine Model
                return;
            }
            FwPlatformType = (PlatformType)engine;
            FwuPlatformType = (MeData.FwuInfo.PlatformType)fwuType;
            if (read == 0)
            {
                errorCode = 11; // 11 = could not determine version
                return;
            }
            FwVersions = new MeData.Versions
            {
                OperationalFwVersion = new Version(versions[0], versions[1], versions[2], versions[3]),
                RecoveryFwVersion = read > 1 ? new Version(versions[4], versions[5], versions[6], versions[7]) : null,
            };
        }

        /// <summary>
        /// The engine's name, as the console, the log and the explanation texts show it.
        /// </summary>
        public static string getFamilyName(PlatformType family)
        {
            switch (family)
            {
                case PlatformType.ME:
                    return "Intel(R) ME";
                case PlatformType.TXE:
                    return "Intel(R) TXE";
                case PlatformType.SPS:
                    return "Intel(R) Server Platform Services";
                case PlatformType.CSME:
                    return "Intel(R) CSME";
                default:
                    return "Unknown";
            }
        }

        // The library returns how many versions it read (operational, then recovery), 0 when the
        // version can't be read and -1 when the driver does not answer.
        static class NativeMethods64
        {
            [DllImport("HeciWrapper64.dll")]
            internal static extern int HeciGetFirmware(out int engine, out int fwuType, [Out] ushort[] versions);
        }

        static class NativeMethods32
        {
            [DllImport("HeciWrapper32.dll")]
            internal static extern int HeciGetFirmware(out int engine, out int fwuType, [Out] ushort[] versions);
        }
    }
}
