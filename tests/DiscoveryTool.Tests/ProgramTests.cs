/*
 * Checks the program in three ways. Bad arguments run through a separate Mono process and are
 * judged by its exit code. The signature check is run against the wrapper library. The console
 * text for each verdict is captured by swapping Console.Out.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using DiscoveryTool.CLI;
using Xunit;

namespace DiscoveryTool.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// An empty expected string always passes Assert.Contains, so each row really checks one
        /// stream: the usage text on error, or the message on output.
        /// </summary>
        [Theory]
        [InlineData("--bogus", "-p, --filepath", "")]
        [InlineData("--help", "-n, --noregistry", "")]
        [InlineData("-p \"\"", "", "Error in filepath parameter.")]
        public void BadArgumentsExitWithCode11(string arguments, string expectedError, string expectedOutput)
        {
            // The assembly path is quoted so spaces survive. The arguments are appended raw, so -p
            // "" passes an empty path.
            var start = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var run = Process.Start(start))
            {
                string output = run.StandardOutput.ReadToEnd();
                string error = run.StandardError.ReadToEnd();
                run.WaitForExit();

                // Unknown options, help and an empty path all end with exit code 11.
                Assert.Equal(11, run.ExitCode);
                Assert.Contains(expectedError, error);
                Assert.Contains(expectedOutput, output);
            }
        }

        [Fact]
        public void SignatureCheckRefusesTheWrapperLibrary()
        {
            // Expects the check to refuse the 64-bit wrapper library and to give that file name as
            // the exception message.
            var refused = Assert.Throws<FileExtractor.CertSignException>(() => FileExtractor.Authenticate());

            Assert.Equal("HeciWrapper64.dll", refused.Message);
        }

        [Theory]
        [InlineData(BizLogic.risks.NOT_SUPPORTED, "The system is not supported", "Explanation:\r\nFirmware versions of Intel(R) ME 3.x thru 5.x")]
        [InlineData(BizLogic.risks.DISCOVERY_UNKNOWN, "Detection Error: This system may be vulnerable.", "The detected version of the Intel(R) ME firmware")]
        [InlineData(BizLogic.risks.DISCOVERY_VULNERABLE_NOT_PATCHED, "This system is vulnerable.", null)]
        public void ConsoleShowsTheVerdictAndItsExplanation(BizLogic.risks risk, string verdict, string explanation)
        {
            TestMachine.SetHost("Intel(R) Core(TM) i5-2520M", "GenuineIntel");
            TestMachine.SetFirmware(0, "ME", "Full", "9.1.42.3001");
            // SetFirmware resets the risk to UNSET, so the risk is set after it. The console then
            // shows this risk rather than an assessed one.
            BizLogic.currentRisk = risk;
            // WriteLine on this writer ends lines with its NewLine, so the \r\n in the expected
            // texts matches on any platform.
            var console = new StringWriter { NewLine = "\r\n" };
            var previous = Console.Out;
            Console.SetOut(console);
            try
            {
                typeof(Program).GetMethod("WriteToConsole", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            finally
            {
                // Restoring in finally keeps later tests from writing into this capture if the
                // call throws.
                Console.SetOut(previous);
            }

            Assert.Contains("Based on the analysis performed by this tool: " + verdict + "\r\n", console.ToString());
            Assert.Contains("Version: 9.1.42.3001", console.ToString());
            if (explanation == null)
            {
                Assert.DoesNotContain("Explanation:", console.ToString());
            }
            else
            {
                Assert.Contains(explanation, console.ToString());
            }
        }
    }
}
