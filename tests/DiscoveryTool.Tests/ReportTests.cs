/*
 * Checks the three outputs of a scan: the log file, the XML file and the registry keys. The host
 * and driver facts are set through TestMachine. Each test sets the firmware and runs AssessRisk so
 * the verdict and errorCode are current. It then writes one output and reads it back.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DiscoveryTool.DataAccess;
using Microsoft.Win32;
using Xunit;

namespace DiscoveryTool.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with manufacturer
        /// Contoso, model Board 7 and an Intel Core CPU.
        /// </summary>
        public ReportTests()
        {
            TestMachine.SetHost("Intel(R) Core(TM) i5-2520M", "GenuineIntel");
        }

        [Fact]
        public void LogFileInTheOutputFolderHoldsTheSystemInfoAndStatus()
        {
            // A fresh empty folder lets Assert.Single prove that exactly one file was written.
            string folder = TestMachine.NewFolder();
            // Two SPS versions are assessed as not applicable, so the status line carries that
            // message.
            TestMachine.SetFirmware(0, "SPS", "Full", "4.1.4.339 4.1.4.337");
            BizLogic.AssessRisk();

            // A start time of 9:30:05 must appear zero-padded, as 09-30-05, at the end of the
            // log's name.
            var log = new logWriter(folder, new DateTime(2026, 12, 13, 9, 30, 5));
            log.start();
            log.log_system_info(OsData.ComputerName, OsData.ComputerManufacturer, OsData.ComputerModel, OsData.CpuBrandstring, OsData.OsVersion);
            log.log_me_info(VproData.MeDriver.FwPlatformType, VproData.MeDriver.FwVersions);
            log.log("Status: " + BizLogic.riskFullNames(BizLogic.currentRisk));

            string file = Assert.Single(Directory.GetFiles(folder));
            Assert.EndsWith("-2026-12-13-09-30-05.log", file);
            string text = File.ReadAllText(file);
            Assert.Contains("Manufacturer: Contoso\r\nModel: Board 7\r\nProcessor Name: Intel(R) Core(TM) i5-2520M", text);
            Assert.Contains("Operational Version: 4.1.4.339\r\nRecovery Version: 4.1.4.337", text);
            Assert.Contains("Status: " + Messages.NOT_APPLICABLE_MSG, text);
        }

        [Fact]
        public void XmlFileHoldsTheRiskErrorCodeAndVersion()
        {
            string folder = TestMachine.NewFolder();
            // One ME version assessed as vulnerable and unpatched gives SystemRiskValue 100. The
            // missing recovery version is written as Unknown.
            TestMachine.SetFirmware(0, "ME", "Full", "8.1.70.1000");
            BizLogic.AssessRisk();

            xmlDocWriter.writeDoc(folder, new DateTime(2026, 12, 13, 9, 30, 5));

            string file = Assert.Single(Directory.GetFiles(folder));
            Assert.EndsWith("-2026-12-13-09-30-05.xml", file);
            XElement doc = XDocument.Load(file).Root;
            Assert.Equal("This system is vulnerable.", doc.Element("SystemStatus").Element("SystemRisk").Value);
            Assert.Equal("100", doc.Element("SystemStatus").Element("SystemRiskValue").Value);
            Assert.Equal("8.1.70.1000", doc.Element("MeFirmwareInformation").Element("OperationalVersion").Value);
            Assert.Equal("Unknown", doc.Element("MeFirmwareInformation").Element("RecoveryVersion").Value);
            Assert.Equal("Contoso", doc.Element("HardwareInventory").Element("ComputerManufacturer").Value);
        }

        [Fact]
        public void RegistryHoldsTheStatusAndVersion()
        {
            // Build 3002 is assessed as patched, giving value 101. The registry also keeps the
            // build and hotfix, the fourth and third parts of the version, as numbers.
            TestMachine.SetFirmware(0, "ME", "Full", "9.1.42.3002");
            BizLogic.AssessRisk();

            registryWriter.writeRegistry();

            using (var key = Registry.LocalMachine.OpenSubKey(registryWriter.path))
            {
                Assert.Equal(Messages.MSG_PATCHED, key.OpenSubKey("System Status").GetValue("System Risk"));
                Assert.Equal(101, key.OpenSubKey("System Status").GetValue("System Risk Value"));
                var me = key.OpenSubKey("ME Firmware Information");
                Assert.Equal("9.1.42.3002", me.GetValue("ME Version"));
                Assert.Equal(3002, me.GetValue("ME Version Build"));
                Assert.Equal(42, me.GetValue("ME Version Hotfix"));
                Assert.Equal("Unknown", key.OpenSubKey("ME Firmware Recovery Information").GetValue("ME Version"));
            }
        }

        [Fact]
        public void RegistryWithoutVersionsStillHoldsTheStatus()
        {
            // Driver error 10 with no versions: the assessment keeps 10 as the risk value. The
            // computer name, the model and an Unknown version are still written.
            TestMachine.SetFirmware(10, "NotAvailable", "Unknown", null);
            BizLogic.AssessRisk();

            registryWriter.writeRegistry();

            using (var key = Registry.LocalMachine.OpenSubKey(registryWriter.path))
            {
                Assert.Equal(Environment.MachineName, key.GetValue("Computer Name"));
                Assert.Equal("Board 7", key.OpenSubKey("Hardware Inventory").GetValue("Computer Model"));
                Assert.Equal("Unknown", key.OpenSubKey("ME Firmware Information").GetValue("ME Version"));
                Assert.Equal(10, key.OpenSubKey("System Status").GetValue("System Risk Value"));
            }
        }
    }
}
