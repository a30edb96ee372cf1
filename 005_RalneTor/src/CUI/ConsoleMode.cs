using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Xml;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace RalneTor.CUI
{
    internal class ConsoleMode
    {
        const uint mATTACH_PARENT_PROCESS = 0xFFFFFFFF;
        public const int SC_CLOSE = 0xF060;
        private const int MF_BYCOMMAND = 0x00000000;

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(uint dwProcessId);
        [DllImport("User32.dll")]
        public static extern int DeleteMenu(IntPtr hMenu, int nPosition, int wFlags);
        [DllImport("User32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImportAttribute("kernel32.dll", EntryPoint = "GetConsoleWindow", ExactSpelling = true)] private static extern IntPtr GetConsoleWindow();

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool FreeConsole();
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int GetConsoleTitle(StringBuilder sbTitle, int capacity);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool SetConsoleTitle(string sTitle);
        InterfaceParameter mInterfaceParameter = new InterfaceParameter();
        private static bool mIsLogEnable = false;
        private static bool mIsSilentMode = false;
        private string[] mArguments;
        private static string gTempLauncherConsolePath = "\\SOLVIMEX\\Launcher\\";

        public ConsoleMode(string[] Arguments)
        {
            this.mArguments = Arguments;
        }

        public Int32 Execute()
        {
            // Attach to the calling console so output reaches the shell that started the launcher.
            // The return value is ignored, so when there is no parent console, writes to Console
            // simply produce no visible output.
            AttachConsole(mATTACH_PARENT_PROCESS);
            System.ConsoleColor oldcc = System.Console.ForegroundColor;
            var Parameters = new ParameterArgument();
            string strText = "";

            // With no arguments the launcher exits with success and prints nothing.
            if (this.mArguments.Length == 0)
            {
                return 0;
            }
            if (!ValidateArguments(mArguments, ref Parameters, ref strText))
            {
                // The logging and silent flags are copied even when validation failed. That way
                // the partly parsed "-o" and "-s" still control how the error is reported.
                mIsLogEnable = Parameters.IsLogOutput;
                mIsSilentMode = Parameters.IsSilentMode;
                WriteLog("", Parameters.LogPath);
                System.Console.Title = "SolvimexLauncher V" + typeof(ConsoleMode).Assembly.GetName().Version;
                WriteLog(System.Console.Title, Parameters.LogPath);

                foreach (string str in this.mArguments)
                {
                    WriteLog(str, Parameters.LogPath);
                }
                ShowArguments(this.mArguments);
                System.Console.ForegroundColor = System.ConsoleColor.Red;
                DisplayConsoleInformation(strText, Parameters.LogPath);
                DisplayHelpInformation();
                System.Console.ForegroundColor = oldcc;
                return 1;
            }

            mIsLogEnable = Parameters.IsLogOutput;
            mIsSilentMode = Parameters.IsSilentMode;
            // The job file is read only after the arguments have passed. It supplies the
            // application name and printer model used to pick the tool.
            bool IsInfoOnly = String.IsNullOrEmpty(Parameters.XMLPath) && (Parameters.IsShowHelp || Parameters.IsShowErrorCodes)
                && !(Parameters.IsUSBUpdateSpecified || Parameters.IsSerialUpdateSpecified || Parameters.IsEthernetUpdateSpecified || Parameters.IsLogOutput || Parameters.IsSilentMode);
            if (!IsInfoOnly && !ValidateXMLFile(ref Parameters, ref strText))
            {
                mIsLogEnable = Parameters.IsLogOutput;
                mIsSilentMode = Parameters.IsSilentMode;
                WriteLog("", Parameters.LogPath);
                System.Console.Title = "SolvimexLauncher V" + typeof(ConsoleMode).Assembly.GetName().Version;
                WriteLog(System.Console.Title, Parameters.LogPath);

                foreach (string str in this.mArguments)
                {
                    WriteLog(str, Parameters.LogPath);
                }
                ShowArguments(this.mArguments);
                System.Console.ForegroundColor = System.ConsoleColor.Red;
                DisplayConsoleInformation(strText, Parameters.LogPath);
                DisplayHelpInformation();
                System.Console.ForegroundColor = oldcc;
                return 1;

            }

            WriteLog("", Parameters.LogPath);
            System.Console.Title = "SolvimexLauncher V" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            WriteLog(System.Console.Title, Parameters.LogPath);

            foreach (string str in this.mArguments)
            {
                WriteLog(str, Parameters.LogPath);
            }
            ShowArguments(this.mArguments);

            int realstatus = ExcecuteBasedOnArguments(Parameters);
            System.Console.ForegroundColor = oldcc;
            return realstatus;
        }

        private int ExcecuteBasedOnArguments(ParameterArgument Parameter)
        {
            if (Parameter.IsShowHelp)
            {
                DisplayHelpInformation();
            }

            if (Parameter.IsShowErrorCodes)
            {
                DisplayErrorCodesInformation();
            }

            // With no interface switch at all, USB is assumed, but only when "-o" or "-s" was
            // given. A bare "-h" or "-c" therefore shows its text without running a tool.
            if ((Parameter.IsSerialUpdateSpecified == false) && (Parameter.IsEthernetUpdateSpecified == false))
            {
                if (Parameter.IsLogOutput || Parameter.IsSilentMode)
                {
                    Parameter.IsUSBUpdateSpecified = true;
                }
            }

            if (Parameter.IsUSBUpdateSpecified || Parameter.IsSerialUpdateSpecified || Parameter.IsEthernetUpdateSpecified)
            {
                return RunSubApplication(Parameter);
            }
            return 0;
        }
        private int RunSubApplication(ParameterArgument Parameter)
        {
            // Starts at 1, the "invalid parameter or operation" code, so every early return
            // reports failure.
            int realstatus = 1;
            string WorkingDirectorypath = "";
            try
            {
                WorkingDirectorypath = GetWorkingDirectorypath();
                // The job file is copied into a working folder under ProgramData. The tool then
                // works on that copy, and the settings are written into the copy, so the user's
                // file is left unchanged. A failure returned by CopyAllWorkingFiles as -1 is not
                // checked here; only exceptions reach the catch.
                CopyAllWorkingFiles(Parameter.XMLPath, WorkingDirectorypath);
            }
            catch
            {
                DisplayConsoleInformation("Failed to access system folder", Parameter.LogPath);
                return realstatus;
            }

            // An unknown application name keeps "Not found". That name fails the registration
            // check below and returns 1.
            string CorrectXMLApplicationName = "Not found";

            if ((Parameter.ApplicationName == "FWDownload") || (Parameter.ApplicationName == "LogoDownload"))
            {
                CorrectXMLApplicationName = "FlashUtility";
            }
            else if (Parameter.ApplicationName == "PrinterConfiguration")
            {
                CorrectXMLApplicationName = "ConfigurationUtility";
            }
            else if (Parameter.ApplicationName == "SmartMaintenance")
            {
                CorrectXMLApplicationName = "SmartMaintenanceUtility";
            }

            DisplayConsoleInformation("Target Printer : " + Parameter.PrinterModel, Parameter.LogPath);

            var XmlParse = new XmlParsing();
            List<ApplicationData> MyApplicationInfo = XmlParse.GetListOfAppInfo();
            if (MyApplicationInfo == null)
            {
                DisplayConsoleInformation("Internal Error. ApplicationXML.xml file is missing.", Parameter.LogPath);
                return 1;
            }

            if (MyApplicationInfo.Exists(x => x.Name == CorrectXMLApplicationName) == false)
            {
                DisplayConsoleInformation("Internal Error. Application name is not registered.", Parameter.LogPath);
                return 1;
            }

            string AppPath = MyApplicationInfo.Find(x => x.Name == CorrectXMLApplicationName).Path;

            System.Console.ForegroundColor = System.ConsoleColor.Magenta;
            DisplayConsoleInformation("==============================================", Parameter.LogPath);
            System.Console.ForegroundColor = System.ConsoleColor.Gray;

            System.Console.ForegroundColor = System.ConsoleColor.Gray;
            var XmlExecute = new InterfaceParameterXMLParser(GetWorkingDirectorypath() + Path.GetFileName(Parameter.XMLPath), mIsLogEnable, mIsSilentMode);

            WriteLog("XML Target Node: /Download/Interfaces/Interface", Parameter.LogPath);
            // The interface settings gathered while parsing the arguments are written into the
            // working copy before the tool starts. The tool reads them from that copy.
            XmlExecute.UpdateInterfaceXMLFile(Parameter.PrinterModel, mInterfaceParameter, Parameter);

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.UseShellExecute = true;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.CreateNoWindow = true;

                // The registered path is taken relative to the launcher folder, which is set as
                // the working directory below. The path is expected to start with a separator.
                startInfo.FileName = "." + AppPath;
                startInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                startInfo.Arguments = "\"" + WorkingDirectorypath + Path.GetFileName(Parameter.XMLPath) + "\"";

                System.Console.ForegroundColor = System.ConsoleColor.Red;
                // Ctrl+C and the console Close button are disabled while the tool runs, so the
                // launcher cannot be stopped before it collects the exit code and removes the
                // working folder. The finally block turns them back on even if starting the tool
                // throws.
                DisableIntervention();
                System.Console.ForegroundColor = System.ConsoleColor.Yellow;
                Process process = new Process { StartInfo = startInfo };
                process.Start();

                process.WaitForExit();
                // The tool's exit code is passed back as the launcher's own exit code, following
                // the codes listed by DisplayErrorCodesInformation.
                realstatus = process.ExitCode;

                if (realstatus != 0)
                {
                    System.Console.ForegroundColor = System.ConsoleColor.Red;
                }
                else
                {
                    System.Console.ForegroundColor = System.ConsoleColor.Green;
                    realstatus = 0;
                }

                WriteConsoleLine("");
                DisplayConsoleInformation("Launcher execution complete with code : " + realstatus, Parameter.LogPath);
            }
            catch (Exception ex)
            {
                // If the tool cannot be started, realstatus stays 1.
                DisplayConsoleInformation("Launcher execution failed with code : " + ex.Message, Parameter.LogPath);
            }
            finally
            {
                System.Console.ForegroundColor = System.ConsoleColor.Gray;
                WriteConsoleLine("");
                EnableIntervention();
            }

            System.Console.ForegroundColor = System.ConsoleColor.Magenta;
            DisplayConsoleInformation("==============================================", Parameter.LogPath);
            WriteConsoleLine("");
            System.Console.ForegroundColor = System.ConsoleColor.Gray;
            // Removes only the files at the top of the working folder and then the folder itself.
            // If any subfolder exists, Directory.Delete throws, and that exception is swallowed.
            DeleteTemporaryFolderandFiles(WorkingDirectorypath);

            return realstatus;
        }

        private static int CopyAllWorkingFiles(string XMLFilePath, string TargetPath)
        {
            int realstatus = 0;
            try
            {
                Directory.CreateDirectory(TargetPath);
                string XMLFile = TargetPath + Path.GetFileName(XMLFilePath);
                File.Copy(XMLFilePath, XMLFile, true/*overwrite*/);
            }
            catch
            {
                return -1;
            }
            return realstatus;
        }

        static void ShowArguments(String[] args)
        {
            if (!mIsSilentMode)
            {
                System.Console.ForegroundColor = System.ConsoleColor.Yellow;
                System.Console.Write("Parameters: ");

                foreach (String Argument in args)
                {
                    System.Console.Write(Argument + " ");
                }
                WriteConsoleLine("");
                WriteConsoleLine("");
            }
        }

        private bool ValidateArguments(string[] Args, ref ParameterArgument ParameterArg, ref string ErrorMessage)
        {
            const String USB_PARAMETER = "-U";
            const String SERIAL_PARAMETER = "-S";
            const String ETHERNET_PARAMETER = "-L";

            const String CONSOLE_LOG_PARAMETER = "-o";
            const String SHOW_HELP_PARAMETER = "-h";
            const String SHOW_HELP_PARAMETER_ALT = "-?";
            const String SHOW_ERROR_CODE_PARAMETER = "-c";
            const String SHOW_APPLICATION_LIST_PARAMETER = "-i";

            const String SILENT_MODE_PARAMETER = "-s";

            ErrorMessage = "";
            ParameterArg = new ParameterArgument();

            // Before parsing, each single switch is checked to appear at most once. "-h" and "-?"
            // together count as two and are rejected.
            if (Args.Contains(SHOW_HELP_PARAMETER) || Args.Contains(SHOW_HELP_PARAMETER_ALT))
            {
                ParameterArg.IsShowHelp = true;
                if ((Args.Count(x => x == SHOW_HELP_PARAMETER) + Args.Count(x => x == SHOW_HELP_PARAMETER_ALT)) > 1)
                {
                    ParameterArg.IsShowHelp = false;
                    ErrorMessage = "Invalid Arguments";
                    return false;
                }
            }

            if (Args.Contains(SHOW_ERROR_CODE_PARAMETER))
            {
                ParameterArg.IsShowErrorCodes = true;
                if (Args.Count(x => x == SHOW_ERROR_CODE_PARAMETER) > 1)
                {
                    ParameterArg.IsShowErrorCodes = false;
                    ErrorMessage = "Invalid Arguments";
                    return false;
                }
            }

            if (Args.Contains(SILENT_MODE_PARAMETER))
            {
                ParameterArg.IsSilentMode = true;
                if (Args.Count(x => x == SILENT_MODE_PARAMETER) > 1)
                {
                    ParameterArg.IsSilentMode = false;
                    ErrorMessage = "Invalid Arguments";
                    return false;
                }
            }

            if (Args.Contains(SHOW_APPLICATION_LIST_PARAMETER))
            {
                ParameterArg.IsShowApplicationList = true;
                if (Args.Count(x => x == SHOW_APPLICATION_LIST_PARAMETER) > 1)
                {
                    ParameterArg.IsShowApplicationList = false;
                    ErrorMessage = "Invalid Arguments";
                    return false;
                }
            }

            bool FoundUSB = false, FoundSerial = false, FoundEthernet = false;
            bool FoundOutput = false;

            for (int i = 0; i < Args.Length; i++)
            {
                string CurrentArgument = Args[i];
                // Every argument is cut to its first two characters, so a one-character argument
                // throws ArgumentOutOfRangeException here, and nothing in this method catches it.
                // The "-o", "-U", "-S" and "-L" switches are matched on those two characters
                // alone, so "-Ufoo" counts as "-U".
                string FirstTwoChar = CurrentArgument.Substring(0, 2);
                string SubParameter = "";

                // Log option state machine. The first pass sees "-o" and sets FoundOutput. The
                // next argument is then either its folder path or another switch. This branch is
                // only taken while no interface switch is pending, so "-o" is handled the same
                // whether it comes before or after the interface switch.
                if ((FirstTwoChar == CONSOLE_LOG_PARAMETER || FoundOutput) && (FoundUSB == false && FoundSerial == false && FoundEthernet == false))
                {
                    // "-o" as the last argument has nothing after it. It skips the pending step
                    // and turns logging on with an empty LogPath, so the log goes to the current
                    // directory.
                    if (Args.Length > i + 1 && FoundOutput == false)
                    {
                        FoundOutput = true;
                        continue;
                    }
                    else
                    {
                        if (FoundOutput)
                        {
                            SubParameter = CurrentArgument;
                            // Any two-character argument starting with '-' is taken as the next
                            // switch, not as a folder. Logging is turned on with no folder, and i
                            // is stepped back so the loop reads that switch again on its next
                            // pass.
                            if (SubParameter.Length == 2 && SubParameter[0] == '-')
                            {
                                ParameterArg.IsLogOutput = true;
                                ParameterArg.LogPath = "";
                                FoundOutput = false;
                                i--;
                                continue;
                            }
                            try
                            {
                                // The result of GetFullPath is unused. The call only makes a
                                // malformed path throw here, so the bad path is reported as a
                                // usage error and not met later while logging.
                                string FullPath = Path.GetFullPath(SubParameter);
                            }
                            catch
                            {
                                ErrorMessage = "Log (-o) path format parameter is not correct";
                                return false;
                            }
                            ParameterArg.LogPath = SubParameter;
                            FoundOutput = false;
                        }
                        ParameterArg.IsLogOutput = true;
                    }
                }
                else if (FirstTwoChar == USB_PARAMETER || FoundUSB)
                {
                    // Only one interface may appear. If any other interface switch appears
                    // anywhere in the arguments, the whole command line is rejected, whatever
                    // their order.
                    if (Args.Contains(SERIAL_PARAMETER) || Args.Contains(ETHERNET_PARAMETER))
                    {
                        ErrorMessage = "Found a duplicate of Interface Parameter Arguments";
                        return false;
                    }

                    // "-U" takes an optional serial number. When something follows it, that next
                    // argument is read on the following pass. "-U" as the last argument is
                    // accepted at once with no serial number.
                    if (Args.Length > i + 1 && FoundUSB == false)
                    {
                        FoundUSB = true;
                        continue;
                    }
                    else
                    {
                        if (FoundUSB)
                        {
                            SubParameter = CurrentArgument;
                            // The next argument is not a serial number if it is a two-character
                            // switch or contains a path separator (such as the job XML path). USB
                            // is still chosen, and i is stepped back so that argument is read
                            // again as itself.
                            if ((SubParameter.Length == 2 && SubParameter[0] == '-') || SubParameter.Contains("\\") || SubParameter.Contains("/"))
                            {
                                mInterfaceParameter.Type = InterfaceParameter.InterfaceType.USB_TYPE;

                                ParameterArg.IsUSBUpdateSpecified = true;
                                FoundUSB = false;
                                i--;
                                continue;
                            }
                            // A serial number must be exactly 11 characters, as in the help
                            // example "-U 00000000000". Only the length is checked here, not
                            // whether the characters are digits.
                            if (SubParameter.Length != 11)
                            {
                                ErrorMessage = "Invalid USB (-U) Serial Number Parameter Arguments";
                                return false;
                            }
                            mInterfaceParameter.PrinterSerialNumber = SubParameter;
                        }
                        mInterfaceParameter.Type = InterfaceParameter.InterfaceType.USB_TYPE;
                        ParameterArg.IsUSBUpdateSpecified = true;
                        FoundUSB = false;
                        continue;
                    }
                }
                else if (FirstTwoChar == SERIAL_PARAMETER || FoundSerial)
                {
                    if (Args.Contains(USB_PARAMETER) || Args.Contains(ETHERNET_PARAMETER))
                    {
                        ErrorMessage = "Found a duplicate of Interface Parameter Arguments";
                        return false;
                    }
                    // Unlike "-U", "-S" always takes the next argument as its settings. "-S" as
                    // the last argument sets the flag, the loop ends, and IsSerialUpdateSpecified
                    // stays false.
                    if (FoundSerial == false)
                    {
                        FoundSerial = true;
                        continue;
                    }
                    else
                    {
                        SubParameter = CurrentArgument;

                        string[] serialparameters = InterfaceParameter.SerialParameterVerifier.RetrieveSerialParameters(SubParameter);
                        if (serialparameters == null)
                        {
                            ErrorMessage = "Invalid or Missing Serial (-S) Parameter Arguments";
                            return false;
                        }

                        // Fields are checked in the fixed order COMx, baud rate, data bits,
                        // parity, stop bits, flow control. The array index picks the rule, so the
                        // field order in the string matters, as in "COM1:115200,8,None,1,None".
                        for (int serial = 0; serial < serialparameters.Length; serial++)
                        {
                            switch (serial)
                            {
                                case 0:
                                    if (InterfaceParameter.SerialParameterVerifier.VerifyComPortFormat(serialparameters[serial]) == false)
                                    {
                                        ErrorMessage = "Invalid Serial (-S) Com Port Parameter Arguments";
                                        return false;
                                    }
                                    // The first three characters are replaced with a literal
                                    // "COM", so the stored value always starts with "COM" followed
                                    // by the port digits, whatever case the user typed. For
                                    // example, "com3" becomes "COM3".
                                    mInterfaceParameter.Com = "COM" + serialparameters[serial].Substring(3);
                                    break;
                                case 1:
                                    if (InterfaceParameter.SerialParameterVerifier.VerifyBaudRateFormat(serialparameters[serial]) == false)
                                    {
                                        ErrorMessage = "Invalid Serial (-S) Baud Rate Parameter Arguments";
                                        return false;
                                    }
                                    mInterfaceParameter.BaudRate = serialparameters[serial];
                                    break;
                                case 2:
                                    if (InterfaceParameter.SerialParameterVerifier.VerifyDataBitFormat(serialparameters[serial]) == false)
                                    {
                                        ErrorMessage = "Invalid Serial (-S) Data Bit Parameter Arguments";
                                        return false;
                                    }
                                    mInterfaceParameter.DataBits = serialparameters[serial];
                                    break;
                                case 3:
                                    if (InterfaceParameter.SerialParameterVerifier.VerifyParityBitFormat(serialparameters[serial]) == false)
                                    {
                                        ErrorMessage = "Invalid Serial (-S) Parity Parameter Arguments";
                                        return false;
                                    }
                                    // Parity is normalised to the fixed spelling "None", "Even" or
                                    // "Odd". The verifier passed just before this, so anything
                                    // that is neither None nor Even is taken to be Odd.
                                    mInterfaceParameter.Parity = serialparameters[serial].Equals("None", StringComparison.OrdinalIgnoreCase) ? "None" :
                                                                        serialparameters[serial].Equals("Even", StringComparison.OrdinalIgnoreCase) ? "Even" : "Odd";
                                    break;
                                case 4:
                                    if (InterfaceParameter.SerialParameterVerifier.VerifyStopBitFormat(serialparameters[serial]) == false)
                                    {
                                        ErrorMessage = "Invalid Serial (-S) Stop Bit Parameter Arguments";
                                        return false;
                                    }
                                    mInterfaceParameter.StopBits = serialparameters[serial];
                                    break;
                                case 5:
                                    if (InterfaceParameter.SerialParameterVerifier.VerifyFlowControlFormat(serialparameters[serial]) == false)
                                    {
                                        ErrorMessage = "Invalid Serial (-S) Flow Control Parameter Arguments";
                                        return false;
                                    }
                                    // Flow control is normalised the same way. Anything that is
                                    // neither None nor XonXoff becomes "DtrDsr".
                                    mInterfaceParameter.FlowControl = serialparameters[serial].Equals("None", StringComparison.OrdinalIgnoreCase) ? "None" :
                                                                       serialparameters[serial].Equals("XonXoff", StringComparison.OrdinalIgnoreCase) ? "XonXoff" : "DtrDsr";
                                    break;
                            }
                        }

                        mInterfaceParameter.Type = InterfaceParameter.InterfaceType.RS232C_TYPE;
                        ParameterArg.IsSerialUpdateSpecified = true;
                        FoundSerial = false;
                        continue;
                    }
                }
                else if (FirstTwoChar == ETHERNET_PARAMETER || FoundEthernet)
                {
                    if (Args.Contains(SERIAL_PARAMETER) || Args.Contains(USB_PARAMETER))
                    {
                        ErrorMessage = "Found a duplicate of Interface Parameter Arguments";
                        return false;
                    }
                    if (FoundEthernet == false)
                    {
                        FoundEthernet = true;
                        continue;
                    }
                    else
                    {
                        SubParameter = CurrentArgument;
                        string[] ethernetparameters = InterfaceParameter.EthernetParameterVerifier.RetrieveEthernetParameters(SubParameter);
                        if (ethernetparameters == null)
                        {
                            ErrorMessage = "Invalid or Missing Ethernet (-L) Parameter Arguments";
                            return false;
                        }

                        // Ethernet fields are ordered as IP address, password, TCP port, UDP port.
                        // Only the fields present in the array are checked and stored, so when the
                        // optional ports are left out, those properties are not set here.
                        for (int ethernet = 0; ethernet < ethernetparameters.Length; ethernet++)
                        {
                            switch (ethernet)
                            {
                                case 0:
                                    if (InterfaceParameter.EthernetParameterVerifier.VerifyIpAddressFormat(ethernetparameters[ethernet]) == false)
                                    {
                                        ErrorMessage = "Invalid Ethernet (-L) IP Address Parameter Arguments";
                                        return false;
                                    }
                                    mInterfaceParameter.IpAddress = ethernetparameters[ethernet];
                                    break;
                                case 1:
                                    if (InterfaceParameter.EthernetParameterVerifier.VerifyAuthPasswordFormat(ethernetparameters[ethernet]) == false)
                                    {
                                        ErrorMessage = "Invalid Ethernet (-L) Authentification Password Parameter Arguments";
                                        return false;
                                    }
                                    mInterfaceParameter.AuthPassword = ethernetparameters[ethernet];
                                    break;
                                case 2:
                                    if (InterfaceParameter.EthernetParameterVerifier.VerifyTCPPortNumberFormat(ethernetparameters[ethernet]) == false)
                                    {
                                        ErrorMessage = "Invalid Ethernet (-L) TCP Port Number Parameter Arguments";
                                        return false;
                                    }
                                    mInterfaceParameter.TCP = ethernetparameters[ethernet];
                                    break;
                                case 3:
                                    if (InterfaceParameter.EthernetParameterVerifier.VerifyUDPPortNumberFormat(ethernetparameters[ethernet]) == false)
                                    {
                                        ErrorMessage = "Invalid Ethernet (-L) UDP Port Number Parameter Arguments";
                                        return false;
                                    }
                                    mInterfaceParameter.UDP = ethernetparameters[ethernet];
                                    break;
                            }
                        }

                        mInterfaceParameter.Type = InterfaceParameter.InterfaceType.ETHERNET_TYPE;
                        ParameterArg.IsEthernetUpdateSpecified = true;
                        FoundEthernet = false;
                        continue;
                    }
                }
                else if (CurrentArgument.Substring(0, 1) != "-")
                {
                    ParameterArg.XMLPath = CurrentArgument;
                }
                else
                {
                    // These switches were already counted before the loop. They are skipped here
                    // so they are not reported as unrecognised.
                    if (FirstTwoChar == SHOW_HELP_PARAMETER ||
                        FirstTwoChar == SHOW_HELP_PARAMETER_ALT ||
                        FirstTwoChar == SHOW_APPLICATION_LIST_PARAMETER ||
                        FirstTwoChar == SILENT_MODE_PARAMETER ||
                        FirstTwoChar == SHOW_ERROR_CODE_PARAMETER) continue;
                    ErrorMessage = "Unrecognized Parameter Arguments";
                    return false;
                }
            }
            return true;
        }

        private bool ValidateXMLFile(ref ParameterArgument ParameterArg, ref string ErrorMessage)
        {
            ErrorMessage = "";
            try
            {
                XmlDocument document = new XmlDocument();
                // External entities and DTDs are not resolved when the job file is loaded.
                document.XmlResolver = null;
                document.Load(ParameterArg.XMLPath);

                if (document == null)
                {
                    ErrorMessage = "XML File is not found";
                    return false;
                }
                // The root must be an Application element that has both name and model attributes.
                // If either is missing, the null access throws and is reported as an internal
                // error.
                XmlNode root = document.SelectSingleNode("/Application");
                ParameterArg.ApplicationName = root.Attributes["name"].Value;
                ParameterArg.PrinterModel = root.Attributes["model"].Value;
            }
            catch
            {
                ErrorMessage = "Internal Error. Unable to processes the XML file parameter information";
                return false;
            }
            return true;
        }

        public static void DisplayConsoleInformation(string StrMsg)
        {
            if (!mIsSilentMode)
            {
                WriteConsoleLine(StrMsg);
            }
            if (mIsLogEnable)
            {
                WriteLog(StrMsg, "");
            }
        }
        public static void DisplayConsoleInformation(string StrMsg, string FolderPath)
        {
            if (!mIsSilentMode)
            {
                WriteConsoleLine(StrMsg);
            }
            if (mIsLogEnable)
            {
                WriteLog(StrMsg, FolderPath);
            }
        }

        public static void WriteLog(string LogMsg, string FolderPath = "")
        {
            if (mIsLogEnable)
            {
                try
                {
                    // The log file name carries the long date, so each day gets a new file that is
                    // appended to all day. A failure to write the log is ignored and never stops
                    // the run.
                    string prefixpath = (FolderPath != "") ? FolderPath + "\\" : "";
                    string LogName = "SolvimexLauncher_";

                    using (StreamWriter w = File.AppendText(prefixpath + LogName + System.DateTime.Now.ToLongDateString() + ".log"))
                    {
                        w.Write(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "  :");
                        w.WriteLine(LogMsg);
                    }
                }
                catch (System.Exception) { }
            }
        }

        public static void WriteConsoleLine(string LogMsg)
        {
            if (!mIsSilentMode)
            {
                System.Console.WriteLine(LogMsg);
            }
        }

        private static bool IsValidPath(string Path)
        {
            Regex r = new Regex("^(([a-zA-Z]:)|(\\))(\\{1}|((\\{1})[^\\]([^/:*?<>\"|]*))+)$");
            return r.IsMatch(Path);
        }

        private static void DisplayHelpInformation()
        {
            System.Console.ForegroundColor = System.ConsoleColor.Gray;

            // Logging is switched off while the help text is printed so the usage screen is not
            // copied into the log file. The flag is restored afterwards.
            bool beforeLogValue = mIsLogEnable;
            mIsLogEnable = false;

            if (!mIsSilentMode)
            {
                DisplayConsoleInformation("Usage: Launcher -[command] [parameter] [xmlpath] -[option]");
                DisplayConsoleInformation("Commands:");
                DisplayConsoleInformation("  -h or -?                                               : Show help information");
                DisplayConsoleInformation("  -c                                                     : Show Error Codes information");
                DisplayConsoleInformation("  -U [SerialNumber(Optional)]                            : Execute using USB interface");
                DisplayConsoleInformation("     Parameters:");
                DisplayConsoleInformation("     SerialNumber    = 11 Digits Printer serial number (Optional)");
                DisplayConsoleInformation("                                                           Please follow the argument sequence:");
                DisplayConsoleInformation("                                                           eg: -U 00000000000");
                DisplayConsoleInformation("  -S [COMx:BaudRate,DataBit,Parity,Stopbit,Flowcontrol]  : Execute using Serial interface");
                DisplayConsoleInformation("     Parameters:");
                DisplayConsoleInformation("     COMx            = Valid parameter is : COM1-COM255");
                DisplayConsoleInformation("     BaudRate        = Valid parameter is : 9600, 19200, 38400, 57600, 115200");
                DisplayConsoleInformation("     DataBit         = Valid parameter is : 7, 8");
                DisplayConsoleInformation("     Parity          = Valid parameter is : None, Odd, Even");
                DisplayConsoleInformation("     Stopbit         = Valid parameter is : 1,2");
                DisplayConsoleInformation("     FlowControl     = Valid parameter is : None, XonXoff, DtrDsr");
                DisplayConsoleInformation("                                                           Please follow the argument sequence:");
                DisplayConsoleInformation("                                                           eg: -S COM1:115200,8,None,1,None");
                DisplayConsoleInformation("  -L [IPAddress:TCPAuthPassword:TCPPort(Optional):UDPPort(Optional)]     : Execute using Ethernet interface");
                DisplayConsoleInformation("     Parameters:");
                DisplayConsoleInformation("     IPAddress       = Format is          : xxx.xxx.xxx.xxx");
                DisplayConsoleInformation("     TCPAuthPassword = Valid parameter is : 4-16 digits alphanumerical characters");
                DisplayConsoleInformation("     TCPPort         = Valid parameter is : 1-65535. (Optional, default is 9100)");
                DisplayConsoleInformation("     UDPPort         = Valid parameter is : 1-65535. (Optional, default is 3000)");
                DisplayConsoleInformation("                                                           Please follow the argument sequence:");
                DisplayConsoleInformation("                                                           eg1: -L 192.168.1.2:admin");
                DisplayConsoleInformation("                                                           eg2: -L 192.168.1.2:admin:9100:3000");
                DisplayConsoleInformation("Options:");
                DisplayConsoleInformation("  -o [FolderPath (Optional)]                             : Output log to file");
                DisplayConsoleInformation("                                                           eg1: -U -o");
                DisplayConsoleInformation("                                                           eg2: -U -o C:\\TestFolder");
                WriteConsoleLine("");
            }

            mIsLogEnable = beforeLogValue;
        }

        private static void DisplayErrorCodesInformation()
        {
            System.Console.ForegroundColor = System.ConsoleColor.Gray;

            // Same as in help: the error code table goes to the console only, never to the log.
            bool beforeLogValue = mIsLogEnable;
            mIsLogEnable = false;

            if (!mIsSilentMode)
            {
                DisplayConsoleInformation("Supported Error Codes :");
                DisplayConsoleInformation("   Error Code 0 : Success");
                DisplayConsoleInformation("   Error Code 1 : Invalid Parameter or Operation");
                DisplayConsoleInformation("   Error Code 2 : Internal Error");
                DisplayConsoleInformation("   Error Code 4 : USB Communication disabled due to VCOM Driver is installed");
                DisplayConsoleInformation("   Error Code 5 : Communication Error");
                WriteConsoleLine("");
            }
            mIsLogEnable = beforeLogValue;
        }

        private static void DisableIntervention()
        {
            try
            {
                System.Console.TreatControlCAsInput = true;
            }
            catch (IOException) { }

            DeleteMenu(GetSystemMenu(GetConsoleWindow(), false), SC_CLOSE, MF_BYCOMMAND);
        }

        private static void EnableIntervention()
        {
            // Calling GetSystemMenu with bRevert true resets the window menu, which brings back
            // the Close item. The DeleteMenu call that follows works on the handle that call
            // returns.
            DeleteMenu(GetSystemMenu(GetConsoleWindow(), true), SC_CLOSE, MF_BYCOMMAND);
            try
            {
                System.Console.TreatControlCAsInput = false;

                // Any keys pressed while Ctrl+C was being treated as input are drained here, so
                // they do not reach the parent shell after the launcher exits.
                while (System.Console.KeyAvailable)
                {
                    System.Console.ReadKey();
                }
            }
            catch (IOException) { }
            catch (InvalidOperationException) { }
        }

        private void SetAttributesNormal(string Path)
        {
            foreach (var subDir in Directory.GetDirectories(Path))
            {
                SetAttributesNormal(subDir);
            }

            foreach (var file in Directory.GetFiles(Path))
            {
            }
        }

        private static void DeleteTemporaryFolderandFiles(string Path)
        {
            try
            {
                if (("".Equals(Path) == false) && (Directory.Exists(Path)))
                {
                    foreach (var file in Directory.GetFiles(Path))
                    {
                        File.Delete(file);
                    }
                    Directory.Delete(Path);
                }
            }
            catch (System.Exception) { }
        }

        private string GetWorkingDirectorypath()
        {
            // For example, with ProgramData at C:\ProgramData this gives
            // C:\ProgramData\SOLVIMEX\Launcher\. The trailing separator lets file names be added
            // to it directly.
            return System.Environment.GetEnvironmentVariable("ProgramData") + gTempLauncherConsolePath;
        }

    }
}
