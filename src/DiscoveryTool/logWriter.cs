/*
 * Appends the run's text to a per-run log file whose name comes from a folder, the computer name
 * and the start time. Every call goes through log, which opens, appends and closes the file each
 * time, so no handle is held between calls and no order of calls is required. Write failures are
 * printed to the console and swallowed.
 */
using System;
using System.IO;
using DiscoveryTool.DataAccess;

namespace DiscoveryTool
{
    public class logWriter
    {
        const String STR_SYSTEM_INFO = "Name: {0}\r\nManufacturer: {1}\r\nModel: {2}\r\nProcessor Name: {3}\r\nOS Version: {4}";

        const String STR_ME_INFO = "Engine: {0}\r\nVersion: {1}";

        const String STR_ME_INFO_SPS = "Engine: {0}\r\nOperational Version: {1}\r\nRecovery Version: {2}";

        private string fileName;
        private DateTime date;

        public logWriter(string filepath, DateTime _date)
        {
            date = _date;
            // A backslash joins the folder and name, which is the Windows separator. The timestamp
            // uses 24-hour, dash-separated fields, so names sort by time, and two runs in the same
            // second share a file and append to it.
            fileName = filepath + "\\" + "CSME-Detection-Tool-Legacy-" + OsData.ComputerName + "-" + date.ToString("yyyy-MM-dd-HH-mm-ss") + ".log";
        }

        /// <summary>
        /// Write the start log message
        /// </summary>
        public void start()
        {
            // Uses the current culture's date format, unlike the fixed format in the file name.
            log("Tool Started " + date.ToString());
        }

        public void stop()
        {
            log("Tool Stopped");
        }

        // write generic message strings
        public void log(string message)
        {
            try
            {
                // AppendAllText creates the file when it does not exist yet.
                File.AppendAllText(fileName, message + Environment.NewLine);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception while writing log file. " + e.Message);
            }
        }

        // write the system info
        public void log_system_info(string hostname, string manufacturer, string model, string processor, string distribution)
        {
            log(String.Format(STR_SYSTEM_INFO,hostname, manufacturer, model, processor, distribution));

        }

        // write the ME info
        public void log_me_info(MeDriverData.PlatformType family, MeData.Versions versions)
        {
            if (family == MeDriverData.PlatformType.SPS)
            {
                // versions must be non-null here. SPS logs both operational and recovery versions,
                // and every other family logs only the operational version.
                log(String.Format(STR_ME_INFO_SPS, MeDriverData.getFamilyName(family), versions.OperationalFwVersion.ToString(), versions.RecoveryFwVersion.ToString()));
            }
            else
            {
                log(String.Format(STR_ME_INFO, MeDriverData.getFamilyName(family), versions.OperationalFwVersion.ToString()));
            }
        }
    }
}
