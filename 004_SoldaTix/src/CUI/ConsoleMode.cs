using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SoldaTix;
using BaseWindowSystem;
using System.Windows;
using System.Runtime.InteropServices;

namespace SoldaTix.CUI
{
    /// <summary>
    /// Execution Parameters
    /// </summary>
    public struct ExecutionParameter
    {
        /// <summary>
        /// Is Silent Mode
        /// </summary>
        public Boolean IsSilentMode { get; set; }
    }


    /// <summary>
    /// Configuration Informations
    /// </summary>
    class ConfigurationConsoleInformation
    {
        /// <summary>
        /// ZALDEFEN Interface Handle
        /// </summary>
        ValviRia.ZALDEFENInterface mZaldefenIf;

        /// <summary>
        /// Printer List
        /// </summary>
        public List<PrinterInformation> PrinterList { get; set; }

        /// <summary>
        /// Configuration Items
        /// </summary>
        public List<SoldaTix.CUI.Printer.ConfigurationItem> ConfigurationItems { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigurationConsoleInformation(ValviRia.ZALDEFENInterface ZaldefenIf, EvveNex.ZALDEFENLog Log)
        {
            mZaldefenIf = ZaldefenIf;


            ConfigurationItems = new List<Printer.ConfigurationItem>();
        }

        /// <summary>
        /// Parse Configuration XML File
        /// </summary>
        /// <param name="FilePath">XML File Path</param>
        public void Parse(string FilePath, ref ExecutionParameter ExecParam)
        {
            // A missing Application element or a missing name or model attribute raises an
            // exception; Execute catches it and returns exit code 2.
            System.Xml.Linq.XElement Root = System.Xml.Linq.XDocument.Load(FilePath).Element("Application");

            //Check Application Name
            if (!System.Text.RegularExpressions.Regex.IsMatch(Root.Attribute("name").Value, "^(PrinterConfiguration)$"))
                throw new Exception("Unknown Application Name Attribute: " + Root.Attribute("name").Value);
            string PrinterModel = Root.Attribute("model").Value;

            ExecParam = new ExecutionParameter();

            //Check Silent Mode Attribute
            try
            {
                // Only the exact lower-case text "true" turns silent mode on; "True" or "1" leave
                // it off, and a missing attribute is caught below and also means off.
                ExecParam.IsSilentMode = Root.Attribute("isSilentModeEnabled").Value.Equals("true") ? true : false;
            }
            catch
            {
                ExecParam.IsSilentMode = false;
            }


            // Child elements are handled in document order, and any tag other than Interfaces or
            // PrinterConfiguration stops the parse with an exception.
            foreach (System.Xml.Linq.XElement Element in Root.Elements())
            {
                //Check Printer information
                if (Element.Name.LocalName.Equals("Interfaces"))
                {
                    PrinterList = ZALDEFENCommon.ParseInterfacesXML(Element, mZaldefenIf);
                }
                else if (Element.Name.LocalName.Equals("PrinterConfiguration"))//Check Configuration tag
                {

                    // The item list depends only on the model attribute, not on the element's
                    // contents; the validation below then edits it in place.
                    ConfigurationItems = ParseConfigurationXML(Element, PrinterModel);

                    //Validate request configuration displays. If not create error, if requested configuration is not supported, insert error code and RSP_NG will be returned on configuration command.

                    SoldaTix.CUI.Printer.Limitation Limit = new Printer.Limitation();

                    String NotSupportedSettingList = "";
                    List<SoldaTix.CUI.Printer.ConfigurationItem> RequestedItems = ConfigurationItems;
                    //Validate requested configuration in XML file is all correct
                    if (!Limit.ValidateandRetrieveRequestedSettinginXMLFile(Element, ref RequestedItems, ref NotSupportedSettingList))
                    {
                        // An empty last error is replaced with a generic message, so the exception
                        // never carries an empty text.
                        throw new Exception(Limit.GetLastError() == "" ? "Internal error. Parsing XML Failed" : Limit.GetLastError());
                    }
                    ConfigurationItems = RequestedItems;
                    
                    //Error messages. Not all the upgrader is supported on all printers. This will affect on operation.
                    if (NotSupportedSettingList != "" && !ExecParam.IsSilentMode)
                        Console.WriteLine("Below settings are not supported for this printer:\n" + NotSupportedSettingList);
                }
                else //Make sure if it contains other class
                    throw new Exception("Unsupport XML Tag: " + Element.Name.LocalName);
            }
        }




        /// <summary>
        /// Parse Configuration XML
        /// </summary>
        /// <param name="Element">Parsed Configuration Element</param>
        public List<SoldaTix.CUI.Printer.ConfigurationItem> ParseConfigurationXML(System.Xml.Linq.XElement Element, string Printer)
        {
            SoldaTix.CUI.Printer.Limitation Limit = new SoldaTix.CUI.Printer.Limitation();


            // Only the exact model string "TRST-P1X" selects MICROPTR; every other value,
            // including an unknown one, gets SNPTR defaults.
            PrinterType printertype = Printer == "TRST-P1X" ? PrinterType.Clara : PrinterType.Amy;

            //Configuration Items
            List<SoldaTix.CUI.Printer.ConfigurationItem> cItems = Limit.RetrieveDefaultConfigurationItems(printertype);

            return cItems;

        }
    }

    /// <summary>
    /// Console Mode of Printer Configuration Utility
    /// </summary>
    class ConsoleMode
    {
        /// <summary>
        /// Log Controller
        /// </summary>
        EvveNex.ZALDEFENLog mLog;

        /// <summary>
        /// ZALDEFEN Interface Controller
        /// </summary>
        ValviRia.ZALDEFENInterface mZaldefenIf;

        /// <summary>
        /// Command Arguments
        /// </summary>
        string[] mArguments;

        /// <summary>
        /// Console Mode Constructor
        /// </summary>
        /// <param name="Arguments">Command Arguments</param>
        /// <param name="Log">Log Controller</param>
        /// <param name="ZaldefenIf">ZALDEFEN Interface Controller</param>
        public ConsoleMode(string[] Arguments, EvveNex.ZALDEFENLog Log, ValviRia.ZALDEFENInterface ZaldefenIf)
        {
            mLog = Log;
            mZaldefenIf = ZaldefenIf;
            mArguments = Arguments;
        }

        const uint mATTACH_PARENT_PROCESS = 0xffffffff;
        /// <summary>
        /// User Kernel Library : AttachConsole
        /// </summary>
        /// <param name="dwProcessId">ATTACH_PARENT_PROCESS</param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AttachConsole(uint dwProcessId);

        /// <summary>
        /// User Kernel Library : FreeConsole
        /// </summary>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeConsole();

        /// <summary>
        /// User Kernel Library : GetConsoleTitle
        /// </summary>
        /// <param name="sbTitle"></param>
        /// <param name="capacity"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", EntryPoint = "GetConsoleTitle", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int GetConsoleTitle(System.Text.StringBuilder sbTitle, int capacity);

        /// <summary>
        /// User Kernel Libray : SetConsoleTitle
        /// </summary>
        /// <param name="sTitle"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", EntryPoint = "SetConsoleTitle", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool SetConsoleTitle(String sTitle);

        /// <summary>
        /// Entry Point of Console Mode
        /// </summary>
        /// <returns>Execution Result Code</returns>
        public int Execute()
        {
            // Attaching to the parent's console lets Console output reach the calling command
            // window; the result is ignored, so when there is no parent console the writes go
            // nowhere.
            AttachConsole(mATTACH_PARENT_PROCESS);

            //=====================================================
            // Validate Arguments
            //=====================================================
            string FilePath = mArguments[0];
            // mArguments must hold at least one entry, the XML file path.
            if (!EvveNex.ZALDEFENFile.IsExist(FilePath))
            {
                Console.WriteLine("No File: " + FilePath);
                return 1;
            }


            ConfigurationConsoleInformation ConsoleInformation = new ConfigurationConsoleInformation(mZaldefenIf, mLog);
            //=====================================================
            // Parse XML File
            //=====================================================
            ExecutionParameter execparam = new ExecutionParameter();
            execparam.IsSilentMode = false;
            try
            {
                ConsoleInformation.Parse(FilePath, ref execparam);
            }
            catch (Exception)
            {
                // Silent mode is only known once Parse has read the attribute; a failure before
                // that leaves it false, so the message is shown.
                if (!execparam.IsSilentMode)
                    Console.WriteLine("Invalid parsing. It may due to undetected USB devices.");
                return 2;
            }


            //=====================================================
            // Execute printer change Control
            //=====================================================
            return ExecuteConfigurationChange(ConsoleInformation, execparam);
        }

        /// <summary>
        /// Excute printer configuration change Control
        /// </summary>
        /// <param name="ConsoleInformation">Configuration Informations</param>
        private int ExecuteConfigurationChange(ConfigurationConsoleInformation ConsoleInformation, ExecutionParameter ExecParam)
        {
            Boolean IsSilent = ExecParam.IsSilentMode;



            if (!IsSilent)
                Console.WriteLine("Start Configuration Utility: Console Mode");

            //=====================================================
            // Loop Upgrade OS printers
            //=====================================================
            for (int i = 0; i < ConsoleInformation.PrinterList.Count; i++)
            {
                //#1 Variables used for excution
                PrinterInformation p = ConsoleInformation.PrinterList[i];


                try
                {

                    //Check VCOM virutal COMport(if using USB interface) availability to decide communiation port
                if (p.Interface == PrinterInterface.USB && ValviRia.ZALDEFENInterface.IsVCOMInstalled())
                    {
                        if (ValviRia.ZALDEFENInterface.IsRunningVCOMService() && ValviRia.ZALDEFENInterface.IsAssignedVCOMPort(p.UsbInterface.UsbInformation.VendorId, p.UsbInterface.UsbInformation.ProductId)
)
                        {
                            string VCOMPort = ValviRia.ZALDEFENInterface.GetAssignedVCOMPort(p.UsbInterface.UsbInformation.VendorId, p.UsbInterface.UsbInformation.ProductId);

                            string VCOMFlowControl = ValviRia.ZALDEFENInterface.GetAssignedVCOMFlowControl(p.UsbInterface.UsbInformation.VendorId, p.UsbInterface.UsbInformation.ProductId);
                            if (VCOMPort == "" || VCOMFlowControl == "")
                            {
                                if (!IsSilent)
                                    Console.WriteLine("VCOM driver is installed. Please assign VCOM comport to use USB communication.");
                                return 4;
                            }

                            // A USB printer behind the virtual COM driver is replaced by a serial
                            // interface at 19200 baud, 8N1. "DTR/DSR" maps to RequestToSend,
                            // "XON/XOFF" to XOnXOff, and anything else to no handshake.
                            p = new PrinterInformation(new SerialInterfaceInformation(VCOMPort, ValviRia.BaudRate.B19200, ValviRia.DataBits.Bit8,
                                    System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One, VCOMFlowControl == "DTR/DSR" ? System.IO.Ports.Handshake.RequestToSend : VCOMFlowControl == "XON/XOFF" ? System.IO.Ports.Handshake.XOnXOff : System.IO.Ports.Handshake.None, true), ConsoleInformation.PrinterList.Count, mZaldefenIf);
                        }
                        else
                        {
                            if (!IsSilent)
                                Console.WriteLine("VCOM driver is installed. Please assign VCOM comport to use USB communication.");
                            return 4;
                        }
                    }

                    //#3 Check if TCP Port authentification is available
                    SoldaTix.CUI.Printer.Limitation Limit = new Printer.Limitation();
                    if(p.Interface == PrinterInterface.Ethernet)
                        Limit.TCPAuthentification(p, mZaldefenIf, p.EthernetInterface.TCPAuthentificationPassword);

 
                    //#6 Prepare printing
                    int ProgressMax = ConsoleInformation.ConfigurationItems.Count;
                    // The loop runs one step past the last item (ii == Count) so the final
                    // progress line and the reboot step are sent; ChangeConfigurationCommand takes
                    // ii by ref and can move it forward.
                    for (int ii = 0; ii <= ConsoleInformation.ConfigurationItems.Count; ii++)
                    {
                        Boolean needToBreakReboot = false;//this is for breaking/returning command loop execution, if printer restart is required.
                        //#7 Display progress
                        if (!IsSilent)
                        {
                            ClearConsoleLine();
                            // Progress is ii out of the item count, e.g. item 3 of 12 shows 25%.
                            // With zero items the division gives NaN, which casts to an undefined
                            // int.
                            int ProgressPrcnt = (int)(((double)ii / ProgressMax) * 100);
                            if (ii == ProgressMax)
                                Console.WriteLine("Progress " + ProgressPrcnt + "%" + " [Wait for reboot...]");
                            else
                                Console.WriteLine("Progress " + ProgressPrcnt + "%" + " [" + ConsoleInformation.ConfigurationItems[ii].Name + "]");
                            // The cursor moves back one row so the next progress line overwrites
                            // this one rather than scrolling.
                            Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                        }

                        //#8 Send command

                        //retrieve and set change configuration command. This will return full configuration list with applied configuration which was just changed.!!!
    
                        if (Limit.ChangeConfigurationCommand(p, mZaldefenIf, ConsoleInformation.ConfigurationItems, ref ii, ref needToBreakReboot) <= 0)
                        {
                            if (!IsSilent)
                            {
                                ClearConsoleLine();
                                // ii equals Count on the reboot step, which has no item.
                                Console.WriteLine("Communication Failed during changing [" + ((ii < ProgressMax) ? ConsoleInformation.ConfigurationItems[ii].Name : "Reboot") + "] setting");
                            }
                            // Exit codes: 0 done, 1 no file, 2 parse error, 4 VCOM port not
                            // assigned, 5 communication failure. Any failure stops all remaining
                            // printers.
                            return 5;
                        }
                        if (needToBreakReboot && !IsSilent)//Check if command loop need to break. When restart is found.
                        {
                            ClearConsoleLine();
                            Console.WriteLine("[" + ((ii < ProgressMax) ? ConsoleInformation.ConfigurationItems[ii].Name : "Reboot") + "] setting failed to change");
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!IsSilent)
                        Console.WriteLine("SendingError: " + ex.Message);
                    return 5;
                }
            }

            //=====================================================
            // Exit Program
            //=====================================================
            if (!IsSilent)
                Console.WriteLine("Execute Printer Configuration Change Completed");
            return 0;
        }

        /// <summary>
        /// Clear console line
        /// </summary>
        public void ClearConsoleLine()
        {
            // Padding over the previous line erases leftovers from a longer progress text; the
            // cursor then moves back up so the next write starts on the cleared row.
            Console.WriteLine("                                                                                                 ");
            Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
        }

    } // ConsoleMode class
} // SoldaTix.CUI
