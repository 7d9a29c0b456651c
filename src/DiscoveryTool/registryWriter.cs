/*
 * Records the latest scan results under one key in HKEY_LOCAL_MACHINE, which on Windows needs
 * elevated rights. The old tree is removed, then rebuilt with base info, hardware inventory,
 * operational and recovery firmware versions, and status subkeys. The status values read
 * BizLogic.currentRisk and the driver error code, so writeRegistry gives meaningful results only
 * after BizLogic.AssessRisk has run. Exceptions are printed and suppressed.
 */
using System;
using Microsoft.Win32;
using System.Reflection;
using DiscoveryTool.DataAccess;

namespace DiscoveryTool
{
    public class registryWriter
    {
        public static string path = @"Software\Intel\CSME Detection Tool Legacy";

        public static void writeRegistry()
        {
            try
            {
                // With false, a missing key does not throw. Deleting first keeps values from an
                // earlier run, such as version numbers, from surviving next to an "Unknown"
                // version.
                Registry.LocalMachine.DeleteSubKeyTree(path, false);
                // The null check skips all writes if no key handle is returned.
                var regKey = Registry.LocalMachine.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (regKey != null)
                {
                    WriteBaseInfoToRegistry(regKey);
                    WriteHwInfoToRegistry(regKey.CreateSubKey("Hardware Inventory", RegistryKeyPermissionCheck.ReadWriteSubTree));
                    // With no FwVersions (the driver failed) both versions are written as "Unknown".
                    WriteMeInfoToRegistry(regKey.CreateSubKey("ME Firmware Information", RegistryKeyPermissionCheck.ReadWriteSubTree), VproData.MeDriver.FwVersions?.OperationalFwVersion);
                    // Same layout as the operational subkey, filled from the recovery version.
                    WriteMeInfoToRegistry(regKey.CreateSubKey("ME Firmware Recovery Information", RegistryKeyPermissionCheck.ReadWriteSubTree), VproData.MeDriver.FwVersions?.RecoveryFwVersion);
                    WriteStatusToRegistry(regKey.CreateSubKey("System Status", RegistryKeyPermissionCheck.ReadWriteSubTree));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception thrown when writing to registry. " + e.Message);
            }
        }

        private static void WriteBaseInfoToRegistry(RegistryKey regKey)
        {
            // Local time formatted with the current culture.
            regKey.SetValue("Scan Date", DateTime.Now.ToString());
            regKey.SetValue("Computer Name", OsData.ComputerName);
            regKey.SetValue("Application Version", Assembly.GetExecutingAssembly().GetName().Version.ToString());
        }

        private static void WriteHwInfoToRegistry(RegistryKey regKey)
        {
            regKey.SetValue("Computer Manufacturer", OsData.ComputerManufacturer);
            regKey.SetValue("Computer Model", OsData.ComputerModel);
            regKey.SetValue("Processor", OsData.CpuBrandstring);
        }

        private static void WriteMeInfoToRegistry(RegistryKey regKey, Version version)
        {
            try
            {
                // When version is null, only "ME Version" is written, so the numeric fields are
                // absent rather than zero.
                if (version != null)
                {
                    regKey.SetValue("ME Version", version.ToString());
                    regKey.SetValue("ME Version Major", version.Major);
                    regKey.SetValue("ME Version Minor", version.Minor);
                    // The Build and Hotfix labels swap Version fields. For 10.0.56.3002, Build
                    // stores 3002 (Revision) and Hotfix stores 56 (Build), matching the order of
                    // the debug trace in AssessRisk.
                    regKey.SetValue("ME Version Build", version.Revision);
                    regKey.SetValue("ME Version Hotfix", version.Build);
                }
                else
                {
                    regKey.SetValue("ME Version", "Unknown");
                }
            }
            catch (Exception e)
            {
                // Catching here lets a failure in one version subkey still allow the remaining
                // subkeys to be written.
                Console.WriteLine("Exception in ME: " + e.Message);
            }
        }

        private static void WriteStatusToRegistry(RegistryKey regKey)
        {
            regKey.SetValue("System Risk", BizLogic.riskFullNames(BizLogic.currentRisk));
            // An int is stored as a DWORD value, e.g. 100 vulnerable, 101 patched, 102 not
            // supported, 103 not applicable, 0 not vulnerable.
            regKey.SetValue("System Risk Value", VproData.MeDriver.errorCode);
        }
    }
}
