/*
 * Drives BizLogic.AssessRisk through a table of hosts and driver answers. It checks the returned
 * risk, the stored currentRisk and the errorCode left on VproData.MeDriver. A second table sets
 * HECI_FIRMWARE, builds a real MeDriverData, and checks what the constructor makes of the
 * library's answer.
 */
using System;
using DiscoveryTool.DataAccess;
using Xunit;

namespace DiscoveryTool.Tests
{
    public class RiskTests
    {
        const string Core = "Intel(R) Core(TM) i5-2520M";
        const string Intel = "GenuineIntel";

        [Theory]
        [InlineData("Unknown", Intel, 0, "ME", "Full", "9.1.42.3001", BizLogic.risks.DISCOVERY_UNKNOWN, 10)]
        [InlineData("AMD Ryzen 5", "AuthenticAMD", 10, "NotAvailable", "Unknown", null, BizLogic.risks.NOTVULNERABLE, 0)]
        [InlineData(Core, Intel, 10, "NotAvailable", "Unknown", null, BizLogic.risks.HECI_NOT_INSTALLED, 10)]
        [InlineData(Core, Intel, 11, "ME", "Full", null, BizLogic.risks.HECI_ERROR, 11)]
        [InlineData(Core, Intel, 0, "ME", "Full", null, BizLogic.risks.DISCOVERY_UNKNOWN, 11)]
        [InlineData(Core, Intel, 0, "ME", "Full", "0.0.0.0", BizLogic.risks.DISCOVERY_UNKNOWN, 200)]
        [InlineData(Core, Intel, 0, "CSME", "Full", "11.8.50.3425", BizLogic.risks.NOT_APPLICABLE, 103)]
        [InlineData(Core, Intel, 0, "TXE", "Full", "2.0.5.3117", BizLogic.risks.NOT_SUPPORTED, 102)]
        [InlineData(Core, Intel, 0, "TXE", "Full", "3.0.1.1107", BizLogic.risks.NOT_APPLICABLE, 103)]
        [InlineData(Core, Intel, 0, "ME", "Full", "5.2.0.1020", BizLogic.risks.NOT_SUPPORTED, 102)]
        [InlineData(Core, Intel, 0, "ME", "Full", "9.1.42.3001", BizLogic.risks.DISCOVERY_VULNERABLE_NOT_PATCHED, 100)]
        [InlineData(Core, Intel, 0, "ME", "Full", "9.1.42.3002", BizLogic.risks.DISCOVERY_VULNERABLE_PATCHED, 101)]
        [InlineData(Core, Intel, 0, "ME", "Unknown", "9.1.42.3001", BizLogic.risks.NOTVULNERABLE, 0)]
        [InlineData(Core, Intel, 0, "SPS", "Full", "4.1.4.339 4.1.4.337", BizLogic.risks.NOT_APPLICABLE, 103)]
        [InlineData(Core, Intel, 0, "SPS", "Full", "0.0.0.0", BizLogic.risks.DISCOVERY_UNKNOWN, 200)]
        public void AssessRiskRatesTheHost(string processor, string vendor, int driverError, string engine, string fwuType, string versions,
            BizLogic.risks expectedRisk, int expectedError)
        {
            TestMachine.SetHost(processor, vendor);
            TestMachine.SetFirmware(driverError, engine, fwuType, versions);

            // AssessRisk must both return the verdict and store it, since the writers read
            // currentRisk.
            Assert.Equal(expectedRisk, BizLogic.AssessRisk());
            Assert.Equal(expectedRisk, BizLogic.currentRisk);
            Assert.Equal(expectedError, VproData.MeDriver.errorCode);
        }

        /// <summary>
        /// Error 10 comes only from a negative return. There the constructor stops before setting
        /// the engine and FWU type, which keep their zero defaults, NotAvailable and Unknown. "ME
        /// Full" with no version returns 0, giving 11.
        /// </summary>
        [Theory]
        [InlineData("SPS Full 4.1.4.339 4.1.4.337", 0, MeDriverData.PlatformType.SPS, MeData.FwuInfo.PlatformType.Full, "4.1.4.339", "4.1.4.337")]
        [InlineData("ME Full 9.1.42.3001", 0, MeDriverData.PlatformType.ME, MeData.FwuInfo.PlatformType.Full, "9.1.42.3001", null)]
        [InlineData("ME Full", 11, MeDriverData.PlatformType.ME, MeData.FwuInfo.PlatformType.Full, null, null)]
        [InlineData(null, 10, MeDriverData.PlatformType.NotAvailable, MeData.FwuInfo.PlatformType.Unknown, null, null)]
        public void DriverReadsTheFirmwareThroughTheWrapperLibrary(string device, int expectedError, MeDriverData.PlatformType expectedEngine,
            MeData.FwuInfo.PlatformType expectedFwuType, string expectedOperational, string expectedRecovery)
        {
            Environment.SetEnvironmentVariable("HECI_FIRMWARE", device);

            var driver = new MeDriverData();

            // DllFilePresent is set once the call returns, even when it fails, so it stays false
            // only when the library could not be loaded.
            Assert.True(driver.DllFilePresent);
            Assert.Equal(expectedError, driver.errorCode);
            Assert.Equal(expectedEngine, driver.FwPlatformType);
            Assert.Equal(expectedFwuType, driver.FwuPlatformType);
            Assert.Equal(expectedOperational, driver.FwVersions?.OperationalFwVersion?.ToString());
            Assert.Equal(expectedRecovery, driver.FwVersions?.RecoveryFwVersion?.ToString());
        }
    }
}
