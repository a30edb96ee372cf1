using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using BaseWindowSystem;
using EvveNex;
using ValviRia;

namespace CalriTec.CUI
{
    /// <summary>
    /// Console Mode of the Smart Maintenance Utility: reads one screen's data from the job's
    /// printer and writes what that screen's .bin export writes
    /// </summary>
    class ConsoleMode
    {
        ZALDEFENLog mLog;
        ZALDEFENInterface mZaldefenIf;
        string[] mArguments;

        /// <summary>
        /// The Win32 value ATTACH_PARENT_PROCESS, (DWORD)-1.
        /// </summary>
        const uint mATTACH_PARENT_PROCESS = 0xffffffff;
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AttachConsole(uint dwProcessId);

        public ConsoleMode(string[] Arguments, ZALDEFENLog Log, ZALDEFENInterface ZaldefenIf)
        {
            mLog = Log;
            mZaldefenIf = ZaldefenIf;
            mArguments = Arguments;
        }

        /// <summary>
        /// Entry Point of Console Mode
        /// </summary>
        /// <returns>0 done, 1 no file, 2 parse error, 5 communication or write failure</returns>
        public int Execute()
        {
            // Console output goes to the console of the process that started this one. The return
            // value is not checked.
            AttachConsole(mATTACH_PARENT_PROCESS);

            // Only the first argument is read, as the job file path. App calls this only with at
            // least one argument.
            string FilePath = mArguments[0];
            if (!ZALDEFENFile.IsExist(FilePath))
            {
                Console.WriteLine("No File: " + FilePath);
                return 1;
            }

            bool IsSilent = false;
            SubApplication Screen;
            string Output;
            List<PrinterInformation> PrinterList;
            try
            {
                // A missing element or attribute throws, which is a parse error.
                XElement Root = XDocument.Load(FilePath).Element("Application");
                // The name must be exactly "SmartMaintenance", case included.
                if (Root.Attribute("name").Value != "SmartMaintenance")
                    throw new Exception("Unknown Application Name Attribute: " + Root.Attribute("name").Value);
                // Only the exact text "true" silences output. A missing attribute leaves it on,
                // and any parse failure before this line still prints.
                IsSilent = (string)Root.Attribute("isSilentModeEnabled") == "true";
                XElement Job = Root.Element("SmartMaintenance");
                // The text must match a SubApplication member name as ConsoleParameterWindow
                // writes it. An unknown name throws and gives exit code 2.
                Screen = (SubApplication)Enum.Parse(typeof(SubApplication), Job.Attribute("subApplication").Value);
                Output = Job.Attribute("output").Value;
                PrinterList = ZALDEFENCommon.ParseInterfacesXML(Root.Element("Interfaces"), mZaldefenIf);
                if (PrinterList.Count == 0)
                    throw new Exception("No printer");
            }
            catch (Exception)
            {
                if (!IsSilent)
                    Console.WriteLine("Invalid parsing. It may due to undetected USB devices.");
                return 2;
            }

            // Only the first printer of the list is read, and any others are ignored.
            PrinterInformation Printer = PrinterList[0];
            byte[] Data = ReadExportData(Screen, Printer);
            if (Data == null)
            {
                if (!IsSilent)
                    Console.WriteLine("Failed to get data from printer");
                return 5;
            }
            // A short write gets the same exit code, 5, as a failed read.
            if (ZALDEFENFile.WriteBinary(Output, Data, false) != Data.Length)
            {
                if (!IsSilent)
                    Console.WriteLine("Failed to write " + Output);
                return 5;
            }
            if (!IsSilent)
                Console.WriteLine(Screen + " data of " + Printer.Type + " written to " + Output);
            return 0;
        }

        /// <summary>
        /// The screen's .bin export of the data read from the printer; null on failure
        /// </summary>
        private byte[] ReadExportData(SubApplication Screen, PrinterInformation Printer)
        {
            // Ethernet printers are authenticated before any screen is read, on a separate
            // Limitation instance, and its result is not checked.
            if (Printer.Interface == PrinterInterface.Ethernet)
                new Information.Limitation(mLog).TCPAuthentification(Printer, mZaldefenIf, Printer.EthernetInterface.TCPAuthentificationPassword);

            switch (Screen)
            {
                case SubApplication.Information:
                    Information.Limitation Information = new Information.Limitation(mLog);
                    // A null from CreateMaintenanceInformation means the read failed. Otherwise
                    // the export is built from the raw data the same object kept.
                    return (Information.CreateMaintenanceInformation(Printer, mZaldefenIf) == null) ? null : Information.ModifyBinaryExportData(Printer.Type, Information.RawMaintenanceData);
                case SubApplication.HealthAnalysis:
                    PrinterHealthPrediction.Limitation Health = new PrinterHealthPrediction.Limitation(mLog);
                    return (Health.CreateMaintenanceInformation(Printer, mZaldefenIf) == null) ? null : Health.ModifyBinaryExportData(Printer.Type, Health.RawMaintenanceData);
                case SubApplication.HistoricalLog:
                    HistoricalErrorLog.Limitation History = new HistoricalErrorLog.Limitation(mLog);
                    return (History.CreateHistoricalErrorLogInformation(Printer, mZaldefenIf) == null) ? null : History.ModifyBinaryExportData(Printer.Type, History.RawHistoricalLogData);
                // Every value not listed above, ThermalHeadAnalyzer included, reads the thermal
                // head.
                default:
                    ThermalHeadAnalyzer.Limitation ThermalHead = new ThermalHeadAnalyzer.Limitation(mLog);
                    ThermalHeadData Dots = ThermalHead.GetThermalHeadDotInformation(Printer, mZaldefenIf);
                    return (Dots == null) ? null : ThermalHead.ModifyBinaryExportData(Printer.Type, Dots.RawData);
            }
        }
    }
}
