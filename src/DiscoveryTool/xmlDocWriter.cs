/*
 * Builds one indented XML report of a scan from the host facts that OsData reads, the versions
 * held on VproData.MeDriver and the verdict kept in BizLogic. The report shows these values as
 * they are when it is called, so the risk is assessed first. A failure while writing is printed to
 * the console, not thrown.
 */
using System;
using System.Reflection;
using System.Xml;
using DiscoveryTool.DataAccess;

namespace DiscoveryTool
{
    public class xmlDocWriter
    {
        /// <summary>
        /// Writes what the registry report holds into one XML file in the folder, named as the log
        /// file of the same start time, but ending .xml.
        /// </summary>
        public static void writeDoc(string filepath, DateTime date)
        {
            // For a machine named HOST and a start time of 09:30:05, the name ends
            // -HOST-yyyy-MM-dd-09-30-05.xml. HH is the 24-hour clock, so 21:30 gives 21-30.
            string fileName = filepath + "\\" + "CSME-Detection-Tool-Legacy-" + OsData.ComputerName + "-" + date.ToString("yyyy-MM-dd-HH-mm-ss") + ".xml";
            try
            {
                using (XmlWriter doc = XmlWriter.Create(fileName, new XmlWriterSettings { Indent = true }))
                {
                    doc.WriteStartElement("CSMEDetectionToolLegacy");
                    doc.WriteElementString("ScanDate", date.ToString());
                    doc.WriteElementString("ComputerName", OsData.ComputerName);
                    doc.WriteElementString("ApplicationVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());

                    doc.WriteStartElement("HardwareInventory");
                    doc.WriteElementString("ComputerManufacturer", OsData.ComputerManufacturer);
                    doc.WriteElementString("ComputerModel", OsData.ComputerModel);
                    doc.WriteElementString("Processor", OsData.CpuBrandstring);
                    doc.WriteEndElement();

                    // FwVersions is null when the driver gave no version, and RecoveryFwVersion is
                    // null when only one version was read. Either case falls back to "Unknown"
                    // instead of throwing.
                    MeData.Versions versions = VproData.MeDriver.FwVersions;
                    doc.WriteStartElement("MeFirmwareInformation");
                    doc.WriteElementString("OperationalVersion", versions?.OperationalFwVersion?.ToString() ?? "Unknown");
                    doc.WriteElementString("RecoveryVersion", versions?.RecoveryFwVersion?.ToString() ?? "Unknown");
                    doc.WriteEndElement();

                    doc.WriteStartElement("SystemStatus");
                    doc.WriteElementString("SystemRisk", BizLogic.riskFullNames(BizLogic.currentRisk));
                    // This value is the driver's errorCode, which the assessment overwrites. After
                    // a vulnerable, unpatched verdict it reads 100.
                    doc.WriteElementString("SystemRiskValue", VproData.MeDriver.errorCode.ToString());
                    doc.WriteEndElement();

                    doc.WriteEndElement();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception while writing XML file. " + e.Message);
            }
        }
    }
}
