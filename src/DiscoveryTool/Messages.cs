/*
 * Holds the fixed user-facing text of the tool together with a debug-output hook.
 * BizLogic.riskFullNames maps each risk value to one of these strings, and registryWriter stores
 * that string under "System Risk", so editing a constant changes both the report and the stored
 * status text.
 */
using System;

namespace DiscoveryTool
{
    public class Messages
    {
        /// <summary>
        /// The body is empty, so calls such as the per-version firmware trace in
        /// BizLogic.AssessRisk produce no output.
        /// </summary>
        public static void WriteDebugLine(string msg)
        {
        }

        // Display a Message

        public const String MSG_NOT_VULNERABLE = "This system is not vulnerable.";
        public const String MSG_VULNERABLE = "This system is vulnerable.";
        /// <summary>
        /// Returned for DISCOVERY_VULNERABLE_PATCHED, e.g. 10.0.56.3002, which is not below its
        /// bound because the upper comparisons are exclusive.
        /// </summary>
        public const String MSG_PATCHED = "This system is not vulnerable. It has already been patched.";
        public const String MSG_RISK_ASSESSMENT = "Risk Assessment";
        public const String MSG_PER_RESULT = "Based on the analysis performed by this tool:";
        public const String MSG_EXPL = "Explanation:";
        /// <summary>
        /// {0} is a composite-format placeholder, so this text must go through String.Format with
        /// at least one argument, and any literal brace would need to be doubled.
        /// </summary>
        public const String CONTACT_OEM_MSG = "The detected version of the {0} firmware is considered vulnerable for INTEL-SA-00086.\r\n"
            + "Contact your system manufacturer for support and remediation of this system.";
        public const String MSG_APP_NAME = "Intel(R) CSME Detection Tool For Legacy Systems";
        public const String MSG_APP_VER = "Application Version:";
        public const String MSG_SCAN_DATE = "Scan date:";

        // Display System Info

        public const String MSG_SYS_INFO = "Host Computer Information";
        /// <summary>
        /// These labels repeat the text hard-coded in logWriter.STR_SYSTEM_INFO, so a wording
        /// change here does not reach the log file.
        /// </summary>
        public const String MSG_NAME = "Name:";
        public const String MSG_MANUFACTURER = "Manufacturer:";
        public const String MSG_MODEL = "Model:";
        public const String MSG_PROC = "Processor Name:";
        public const String MSG_OS = "OS Version:";


        // Display ME Info

        public const String MSG_ME_INFO = "Intel(R) ME Information";
        /// <summary>
        /// Mirrors the labels in logWriter.STR_ME_INFO, which keeps its own copy.
        /// </summary>
        public const String MSG_ENGINE = "Engine:";
        public const String MSG_FW_VERSION = "Version:";
        /// <summary>
        /// Chosen only for HECI_NOT_INSTALLED, which AssessRisk sets when the driver error code is
        /// 10.
        /// </summary>
        public const string MSG_MAY_BE_DRIVER = "Detection Error: This system may be vulnerable, either the Intel(R) MEI/TXEI driver is not installed (available from your system manufacturer) or the system manufacturer does not permit access to the ME/TXE from the host driver.";
        /// <summary>
        /// Shared by HECI_ERROR, DISCOVERY_UNKNOWN and the default branch, so UNSET also shows this
        /// text.
        /// </summary>
        public const string MSG_MAY_BE = "Detection Error: This system may be vulnerable.";
        
        // Display Tool Run Privilege Info

        public const String MSG_PRIV = "This tool needs elevated privileges to run.";
        public const String MORE_INFO_STR = "For more information refer to the Intel(R) CSME Detection Tool For Legacy Systems Guide or the Intel security advisory Intel-SA-00086 at the following link: ";
        public const String MORE_INFO_STR_LINK = @"http://www.vendor.example/sa-00086-support";
        public const string MSG_COMPUTER_NAME = "Computer Name:";

        // SPS FW version
        public const string MSG_OPERATIONAL_FW_VERSION = "Operational Version:";
        /// <summary>
        /// Pairs with MSG_OPERATIONAL_FW_VERSION; logWriter writes both versions only for the SPS
        /// family.
        /// </summary>
        public const string MSG_RECOVERY_FW_VERSION = "Recovery Version:";

        // Tool Info
        public const string COPYRIGHT_MSG = "Copyright(C) 2017-2019, Intel Corporation, All rights reserved.";
        
        // Display Scan Status

        public const string RUNNING_MSG = "System analysis running - please wait...";

        // Display Product Support

        public const string NOT_SUPPORTED_MSG = "The system is not supported";
        /// <summary>
        /// The adjacent literals are joined with + at compile time, so the value remains a single
        /// constant.
        /// </summary>
        public const string NOT_SUPPORTED_DESC_MSG = "Firmware versions of Intel(R) ME 3.x thru 5.x, Intel(R) TXE 1.x thru 2.x and " +
                                                    "Intel(R) Server Platform Services 1.x thru 2.x are no longer supported, " +
                                                    "thus were not assessed for the vulnerabilities/CVEs listed in these Security Advisories. " +
                                                    "There is no new release planned for these versions.";

        /// <summary>
        /// Returned for NOT_APPLICABLE, which covers CSME, TXE at major 3 or above, and SPS with a
        /// non-zero major.
        /// </summary>
        public const string NOT_APPLICABLE_MSG = "The system is not covered by this tool";
        public const string NOT_APPLICABLE_DESC_MSG = "The tool is applicable for Intel(R) Management Engine versions 6.x-10.x only.  Please " +
                                                    "use the detection tool located at https://downloadcenter.vendor.example/download/28632 for " +
                                                    "this platform.";
    }
}
