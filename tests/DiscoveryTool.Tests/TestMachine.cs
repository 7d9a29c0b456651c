using System;
using System.IO;
using DiscoveryTool.DataAccess;
using Microsoft.Win32;
using Xunit;

// The program's state is static, so tests that touch it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DiscoveryTool.Tests
{
    /// <summary>
    /// Points Mono's registry at a folder of this test run, before anything reads it, and fills
    /// what the program reads: the host's hardware description and the driver's answers.
    /// </summary>
    static class TestMachine
    {
        static TestMachine()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void SetHost(string processor, string vendor)
        {
            using (var bios = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
            {
                bios.SetValue("SystemManufacturer", "Contoso");
                bios.SetValue("SystemProductName", "Board 7");
            }
            using (var cpu = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0"))
            {
                cpu.SetValue("ProcessorNameString", processor);
                cpu.SetValue("VendorIdentifier", vendor);
            }
        }

        /// <summary>
        /// Sets what the driver reported; versions holds the operational version and, after a
        /// space, the recovery one, or is null for none. The risk starts unset, as in a new process.
        /// </summary>
        public static void SetFirmware(int errorCode, string engine, string fwuType, string versions)
        {
            var driver = VproData.MeDriver;
            var read = versions?.Split(' ');
            driver.errorCode = errorCode;
            driver.FwPlatformType = (MeDriverData.PlatformType)Enum.Parse(typeof(MeDriverData.PlatformType), engine);
            driver.FwuPlatformType = (MeData.FwuInfo.PlatformType)Enum.Parse(typeof(MeData.FwuInfo.PlatformType), fwuType);
            driver.FwVersions = read == null ? null : new MeData.Versions
            {
                OperationalFwVersion = new Version(read[0]),
                RecoveryFwVersion = read.Length > 1 ? new Version(read[1]) : null,
            };
            BizLogic.currentRisk = BizLogic.risks.UNSET;
        }
    }
}
