using System;
using DiscoveryTool.DataAccess;

namespace DiscoveryTool
{
    /// <summary>
    /// provides a central repository to access shared data from the application.
    /// </summary>
    public static class VproData
    {
        public static OsData Host { get; } = new OsData();
        public static MeDriverData MeDriver { get; } = new MeDriverData();
    }

    public class BizLogic
    {
        /// <summary>
        /// HECI_ERROR, DISCOVERY_UNKNOWN and any unlisted value, including UNSET, all map to the
        /// generic "may be vulnerable" message.
        /// </summary>
        public static string riskFullNames(risks risk)
        {
            switch (risk)
            {
                case risks.DISCOVERY_VULNERABLE_NOT_PATCHED:
                    return Messages.MSG_VULNERABLE;
                case risks.DISCOVERY_VULNERABLE_PATCHED:
                    return Messages.MSG_PATCHED;
                case risks.NOTVULNERABLE:
                    return Messages.MSG_NOT_VULNERABLE;
                case risks.HECI_ERROR:
                case risks.DISCOVERY_UNKNOWN:
                    return Messages.MSG_MAY_BE;
                case risks.NOT_SUPPORTED:
                    return Messages.NOT_SUPPORTED_MSG;
                case risks.NOT_APPLICABLE:
                    return Messages.NOT_APPLICABLE_MSG;
                case risks.HECI_NOT_INSTALLED:
                    return Messages.MSG_MAY_BE_DRIVER;
                default:
                    return Messages.MSG_MAY_BE;
            }
        }

        /// <summary>
        /// This is shared static state that AssessRisk sets and registryWriter reads afterwards, so
        /// AssessRisk must run before writeRegistry.
        /// </summary>
        public static risks currentRisk { set; get; }

        /// <summary>
        /// Declaration order matters: the evaluators compare with "&lt;", so only values declared
        /// before DISCOVERY_UNKNOWN are replaced by it for a zero version.
        /// </summary>
        public enum risks
        {
            /// <summary>
            /// Default value on enum. 
            /// </summary>
            UNSET,
            /// <summary>
            /// Not an Intel processor, or the firmware is not a full ME firmware.
            /// </summary>
            NOTVULNERABLE,
            /// <summary>
            /// ME version is less than 6.0, or TXE version is less than 3.0.
            /// </summary>
            NOT_SUPPORTED,
            /// <summary>
            /// CSME, TXE, or SPS.
            /// </summary>
            NOT_APPLICABLE,
            /// <summary>
            /// Version is greater than or equal to the patched version.
            /// </summary>
            DISCOVERY_VULNERABLE_PATCHED,
            /// <summary>
            /// Version could not be determined a problem occurred
            /// </summary>
            DISCOVERY_UNKNOWN,
            /// <summary>
            /// Driver not installed - Probably vulnerable.
            /// </summary>
            HECI_NOT_INSTALLED,
            /// <summary>
            /// Some other error - probably vulnerable.
            /// </summary>
            HECI_ERROR,
            /// <summary>
            /// Version is less than patched version
            /// </summary>
            DISCOVERY_VULNERABLE_NOT_PATCHED,
        }

        /// <summary>
        /// Determines the risk level of the system.
        /// </summary>
        /// <returns>
        /// NOTVULNERABLE
        /// NOT_SUPPORTED
        /// NOT_APPLICABLE
        /// DISCOVERY_VULNERABLE_PATCHED
        /// DISCOVERY_VULNERABLE_NOT_PATCHED
        /// DISCOVERY_UNKNOWN
        /// HECI_NOT_INSTALLED
        /// HECI_ERROR
        /// </returns>
        public static risks AssessRisk()
        {
            // FwVersions is read once here, so the null check further down tests this copy and not
            // a later value.
            MeData.Versions ver = VproData.MeDriver.FwVersions;

            // The brand string is checked before the manufacturer so that a host whose CPU could
            // not be read gets DISCOVERY_UNKNOWN rather than NOTVULNERABLE.
            if (OsData.CpuBrandstring.Equals("Unknown"))
            {
                currentRisk = risks.DISCOVERY_UNKNOWN;
                VproData.MeDriver.errorCode = 10; // 10 = could not determine Model
                return currentRisk;
            }

            if (!OsData.CpuManufacturer.Contains("Intel"))
            {
                currentRisk = risks.NOTVULNERABLE;
                VproData.MeDriver.errorCode = 0;
                return currentRisk;
            }

            // Codes 10 and 11 set earlier by the driver layer end the assessment here, before any
            // version is looked at.
            switch (VproData.MeDriver.errorCode)
            {
                case 10: // 10 = could not determine Model
                    currentRisk = risks.HECI_NOT_INSTALLED;
                    return currentRisk;
                case 11: // 11 = could not determine version
                    currentRisk = risks.HECI_ERROR;
                    return currentRisk;
            }

            if (ver == null)
            {
                currentRisk = risks.DISCOVERY_UNKNOWN;
                VproData.MeDriver.errorCode = 11; // 11 = could not determine version
                return currentRisk;
            }

            // Each version overwrites currentRisk, so the last one evaluated decides the result,
            // except that a zero major version never lowers a risk that is already
            // DISCOVERY_UNKNOWN or higher.
            foreach (var version in ver.GetAllVersions())
            {
                // Build and Revision are passed in swapped order, so "Rev" shows Version.Build and
                // "Build" shows Version.Revision.
                Messages.WriteDebugLine(String.Format("Firmware data: Maj: {0}, Min: {1}, Rev: {2}, Build: {3}", version.Major, version.Minor, version.Build, version.Revision));

                if (VproData.MeDriver.FwPlatformType == MeDriverData.PlatformType.SPS)
                {
                    EvaluateRiskForSpsPlatform(version);
                }
                else
                {
                    EvaluateDefaultPlatform(version);
                }
            }

            return currentRisk;
        }

        /// <summary>
        /// The checks run in order (unknown version, CSME, TXE, ME below 6, full firmware, other),
        /// and the first match sets both currentRisk and errorCode.
        /// </summary>
        private static void EvaluateDefaultPlatform(Version testedVer)
        {
            if (testedVer.Major == 0)
            {
                // UNSET, NOTVULNERABLE, NOT_SUPPORTED, NOT_APPLICABLE and
                // DISCOVERY_VULNERABLE_PATCHED are replaced, while HECI errors and NOT_PATCHED are
                // kept.
                if (currentRisk < risks.DISCOVERY_UNKNOWN)
                {
                    currentRisk = risks.DISCOVERY_UNKNOWN;
                    VproData.MeDriver.errorCode = 200; // 200 = discovery unknown
                }
            }
            else if (VproData.MeDriver.FwPlatformType == MeDriverData.PlatformType.CSME)
            {
                currentRisk = risks.NOT_APPLICABLE;
                VproData.MeDriver.errorCode = 103; // 103 = CSME, TXE, or SPS
            }
            else if (VproData.MeDriver.FwPlatformType == MeDriverData.PlatformType.TXE)
            {
                if (testedVer.Major < 3)
                {
                    currentRisk = risks.NOT_SUPPORTED;
                    VproData.MeDriver.errorCode = 102; // 102 = not supported platform
                }
                else
                {
                    currentRisk = risks.NOT_APPLICABLE;
                    VproData.MeDriver.errorCode = 103; // 103 = CSME, TXE, or SPS
                }
            }
            else if (testedVer.Major < 6) // ME Versions less than 6 are considered not supported platforms
            {
                currentRisk = risks.NOT_SUPPORTED;
                VproData.MeDriver.errorCode = 102; // 102 = not supported platform
            }
            else if (VproData.MeDriver.FwuPlatformType == MeData.FwuInfo.PlatformType.Full)
            {
                // Each range is half-open, from the lower bound up to but not including the fixed
                // release. For example 9.1.42.3001 is unpatched and 9.1.42.3002 is patched. Every
                // 6.x and 7.x is unpatched.
                if
                (
                    (new Version(10, 0, 0, 0) <= testedVer && testedVer < new Version(10, 0, 56, 3002)) ||
                    (new Version(9, 5, 0, 0) <= testedVer && testedVer < new Version(9, 5, 61, 3012)) ||
                    (new Version(9, 0, 0, 0) <= testedVer && testedVer < new Version(9, 1, 42, 3002)) ||
                    (new Version(8, 0, 0, 0) <= testedVer && testedVer < new Version(8, 1, 72, 3002)) ||
                    testedVer.Major == 7 || testedVer.Major == 6
                )
                {
                    currentRisk = risks.DISCOVERY_VULNERABLE_NOT_PATCHED;
                    VproData.MeDriver.errorCode = 100; // 100 = vulnerable
                }
                else
                {
                    currentRisk = risks.DISCOVERY_VULNERABLE_PATCHED;
                    VproData.MeDriver.errorCode = 101; // 101 = vulnerable patched
                }
            }
            else
            {
                // Reached for ME 6 or higher whose FWU platform type is not Full.
                currentRisk = risks.NOTVULNERABLE; //ME must not be enabled in this firmware
                VproData.MeDriver.errorCode = 0; // 0 = no error - not vulnerable
            }
        }

        private static void EvaluateRiskForSpsPlatform(Version testedVer)
        {
            // Every nonzero SPS version maps to NOT_APPLICABLE, whatever its value.
            if (testedVer.Major == 0) // Version 0 == Discovery Unknown.
            {
                if (currentRisk < risks.DISCOVERY_UNKNOWN)
                {
                    currentRisk = risks.DISCOVERY_UNKNOWN;
                    VproData.MeDriver.errorCode = 200; // 200 = Discovery Unknown
                }
            }
            else
            {
                currentRisk = risks.NOT_APPLICABLE;
                VproData.MeDriver.errorCode = 103; // 103 = CSME, TXE, or SPS;
            }
        }
    }
}
