/*
 * Runs the tool end to end from Main: it parses options, resolves the output folder, and refuses
 * to go on unless the executable's folder grants access only to Administrators and the bundled
 * DLLs pass their signature check. It then runs the risk assessment. Results are read back from
 * static state in BizLogic, OsData and MeDriver and written to a log, the console, an XML file and
 * the registry, where the console and registry writes can be switched off. Setup failures exit
 * with code 11; otherwise the exit code is the driver's error code.
 */
using CommandLine;
using DiscoveryTool.DataAccess;
using System;
using System.IO;
using System.Reflection;
using static DiscoveryTool.VproData;

namespace DiscoveryTool.CLI
{
    class Program
    {
        /// <summary>
        /// Shared exit code for every failure before the scan: bad arguments, an unusable file
        /// path, a folder with non-admin access rules, or a DLL that fails its signature check.
        /// </summary>
        private static readonly int DetectionErrorExitCode = 11;

        static void Main(string[] args)
        {
            var options = new Options();
            // WithParsed swaps in the parsed instance only on success. On any parse error,
            // including --help, Parser.Default has already printed errors and usage, and the tool
            // exits with code 11.
            if (Parser.Default.ParseArguments<Options>(args).WithParsed(parsed => options = parsed).Tag != ParserResultType.Parsed)
            {
                options.GetUsage();
                Environment.Exit(DetectionErrorExitCode);
            }

            // Only the default ".\" stands for the current directory; any other path, "..\out" or
            // ".\logs" too, is made full below.
            if (options.FilePath == @".\")
            {
                options.FilePath = Directory.GetCurrentDirectory();
            }
            else
            {
                try
                {
                    // A relative path is resolved against the working directory, so "out" run from
                    // C:\work becomes C:\work\out; an invalid path throws, and the catch prints
                    // usage and exits.
                    options.FilePath = Path.GetFullPath(options.FilePath);
                }
                catch (Exception)
                {
                    Console.WriteLine("Error in filepath parameter.");
                    Console.WriteLine(options.GetUsage());
                    Environment.Exit(DetectionErrorExitCode);
                }
            }

            // Only allow tool from Admin folders
            if (!FileExtractor.FolderAdminsAccessOnly(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)))
            {
                // Exits without any message when an access rule on the executable's folder names
                // anyone other than the built-in Administrators group.
                Environment.Exit(DetectionErrorExitCode);
            }

            // Check DLLs authentications 
            try
            {
                // On failure the exception message is the DLL's file name, which the message below
                // embeds; the check happens before any scan or output.
                FileExtractor.Authenticate();
            }
            catch(FileExtractor.CertSignException e)
            {
                Console.WriteLine("The signature of the file " + e.Message + " cannot be validated.\nPlease refer to the Intel(R) CSME Detection Tool For Legacy Systems user guide for more information.");
                Environment.Exit(DetectionErrorExitCode);
            }


            // Taken once and passed to both the log and the XML writer, so both record the same
            // start time.
            DateTime startTime = DateTime.Now;

            // Must come before every output step below, which read the results back from static
            // members of BizLogic, OsData and MeDriver instead of receiving them as arguments.
            BizLogic.AssessRisk();

            logWriter log = new logWriter(options.FilePath, startTime);

            log.start();
            log.log_system_info(
                OsData.ComputerName,
                OsData.ComputerManufacturer,
                OsData.ComputerModel,
                OsData.CpuBrandstring,
                OsData.OsVersion
                );

            if (MeDriver.errorCode == 0) // Can't log MeDriver info if the data isn't there
            {
                log.log_me_info(
                    MeDriver.FwPlatformType,
                    MeDriver.FwVersions
                    );
            }

            log.log("Status: " + BizLogic.riskFullNames(BizLogic.currentRisk));

            if (!options.Noconsole)
            {
                WriteToConsole();
            }
            // Unlike the console and registry output, the XML file is written on every run, into
            // the resolved FilePath folder.
            xmlDocWriter.writeDoc(options.FilePath, startTime);

            if ( !options.DontWriteRegistry ) 
            {
                registryWriter.writeRegistry();
            }
            
            log.stop();

            // A run that got this far reports the driver's error code, the same value that decided
            // above whether firmware data was logged.
            Environment.Exit(MeDriver.errorCode);
        }
        /// <summary>
        /// Prints a readable report of the same static data sent to the log, then an explanation
        /// chosen by the assessed risk.
        /// </summary>
        private static void WriteToConsole()
        {
            //--------------- App information.
            Console.WriteLine("Intel(R) CSME Detection Tool For Legacy Systems");
            Console.WriteLine("Application Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString());
            // An unknown platform adds an error line, plus a missing-DLL hint when MeDriver
            // reports its DLL absent; the rest of the report still prints.
            if (MeDriverData.PlatformType.NotAvailable == MeDriver.FwPlatformType)
            {
                Console.WriteLine();
                Console.Write("Error: Unable to determine platform type.");
                if (!MeDriver.DllFilePresent)
                {
                    Console.Write(" Some DLL files are missing in the tool directory.");
                }
                Console.WriteLine();
                Console.WriteLine();
            }
            Console.WriteLine("Computer Name: " + OsData.ComputerName);
            Console.WriteLine("Scan date: " + DateTime.Now.ToString());
            Console.WriteLine();
            //--------------- Host Computer Information.
            Console.WriteLine("*** Host Computer Information ***");
            Console.WriteLine("Manufacturer: " + OsData.ComputerManufacturer);
            Console.WriteLine("Model: " + OsData.ComputerModel);
            Console.WriteLine("Processor Name: " + OsData.CpuBrandstring);
            Console.WriteLine("OS Version: " + OsData.OsVersion);
            Console.WriteLine();
            //--------------- Intel(R) ME Information
            Console.WriteLine("*** Intel(R) ME Information ***");
            Console.WriteLine("Engine: " + MeDriverData.getFamilyName(MeDriver.FwPlatformType));
            //----------------Distinguish between operational/recovery only for SPS
            if (MeDriverData.PlatformType.SPS == MeDriver.FwPlatformType)
            {
                // Either version falls back to "Unknown" when FwVersions itself or that version is
                // null, so a failed query still prints a line.
                Console.WriteLine("Operational Version: "
                    + ((null != MeDriver.FwVersions) && (null != MeDriver.FwVersions.OperationalFwVersion)
                        ? MeDriver.FwVersions.OperationalFwVersion.ToString() : "Unknown"));
                Console.WriteLine("Recovery Version: "
                    + ((null != MeDriver.FwVersions) && (null != MeDriver.FwVersions.RecoveryFwVersion)
                        ? MeDriver.FwVersions.RecoveryFwVersion.ToString() : "Unknown"));
            }
            else
            {
                Console.WriteLine("Version: "
                    + ((null != MeDriver.FwVersions) && (null != MeDriver.FwVersions.OperationalFwVersion)
                        ? MeDriver.FwVersions.OperationalFwVersion.ToString() : "Unknown"));
            }
            Console.WriteLine();
            //---------------
            Console.WriteLine("*** Risk Assessment ***");
            Console.WriteLine("Based on the analysis performed by this tool: " + BizLogic.riskFullNames(BizLogic.currentRisk));
            switch (BizLogic.currentRisk)
            {
                // default shares this empty branch, so the two named risks and any value not
                // listed here print no explanation, only the status line above.
                default:
                case BizLogic.risks.NOTVULNERABLE:
                case BizLogic.risks.DISCOVERY_VULNERABLE_NOT_PATCHED:
                    break;
                case BizLogic.risks.NOT_APPLICABLE:
                    Console.WriteLine("Explanation:");
                    Console.WriteLine("The tool is applicable for Intel(R) Management Engine versions 6.x-10.x only.  Please use the detection tool located at https://downloads.example/download/28632 for this platform.");
                    break;
                case BizLogic.risks.NOT_SUPPORTED:
                    Console.WriteLine("Explanation:");
                    Console.WriteLine("Firmware versions of Intel(R) ME 3.x thru 5.x, Intel(R) TXE 1.x thru 2.x and Intel(R) Server Platform Services 1.x thru 2.x are no longer supported, thus were not assessed for the vulnerabilities/CVEs listed in these Security Advisories. There is no new release planned for these versions.");
                    break;
                case BizLogic.risks.DISCOVERY_UNKNOWN:
                    Console.WriteLine("Explanation:");
                    // The detected family name is inserted, so the wording follows the platform.
                    Console.WriteLine(String.Format("The detected version of the {0} firmware is considered vulnerable for INTEL-SA-00086.\r\nContact your system manufacturer for support and remediation of this system.", MeDriverData.getFamilyName(MeDriver.FwPlatformType)));
                    break;
            }
            Console.WriteLine();
            Console.WriteLine("For more information refer to the Intel(R) CSME Detection Tool For Legacy Systems Guide or the Intel security advisory Intel-SA-00086 at the following link: http://www.vendor.example/sa-00086-support");
            Console.WriteLine("Copyright(C) 2017-2019, Intel Corporation, All rights reserved.");
        }
    }
}
