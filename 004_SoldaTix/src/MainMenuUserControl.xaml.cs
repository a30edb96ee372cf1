using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Xml;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using BaseWindowSystem.WindowComponents;
using ValviRia;
using BaseWindowSystem;
using SoldaTix.LanSetup;
using SoldaTix.PrinterConfiguration;
using SoldaTix.EcoSetting;
using SoldaTix.SerialSetup;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Text;

namespace SoldaTix
{
    /// <summary>
    /// Interaction logic for MainMenuUserControl.xaml
    /// </summary>
    public partial class MainMenuUserControl : UserControl
    {
        private bool mMouseUpEvent;
        private DispatcherTimer mTimer = new DispatcherTimer();
        public enum SubApp
        {
            SUB_PRINTER_CONFIG = 0,
            SUB_ECO_SETTING = 1,
            SUB_LAN_SETUP = 2,
            SUB_RS232_SETUP = 3
        }

        private string[] mSplitTemp;
        private DateTime mMouseDownDateTime { get; set; }
        public static string gEthernetPassword = "";
        public static bool gIsPassAuthentication = true;
        BaseWindow mBaseWindow;
        PrinterSettings mEmbeddedPrinterSettings = new PrinterSettings();
        CommonFunction mCommonFunction = new CommonFunction();
        public static string gPrinterModel = CommonFunction.PrinterModel1;
        public static bool gIsImportedAllSettings;
        public static string gImportedAllSettingsPath;
        public static PrinterSettings gImportedPrinterSettings = new PrinterSettings();
        public static string gCategoryList = "";
        public static string gFixedIpAddress = "0.0.0.0";
        /// <summary>
        /// Indexed by SubApp; the four arrays below always hold one entry per page.
        /// </summary>
        public static string[] gSubAppPrinterModel = new string[4];
        public static bool[] gSubAppVisited = new bool[4];
        public static bool[] gSubAppModified = new bool[4];
        PrinterConfiguration.PrinterConfigurationLimitation PrinterConfigLimitation = new PrinterConfiguration.PrinterConfigurationLimitation();
        private bool mAppHalt;

        /// <summary>
        /// Order matters: the temp settings file is removed and page models are set from
        /// gPrinterModel before the embedded defaults for that model are read.
        /// </summary>
        public MainMenuUserControl()
        {
            InitializeComponent();
            AppConfig.DeleteTempSettingFile();
            mMouseUpEvent = true;
            InitSubAppPrinterModel();
            SetSubAppModifiedToDefault();
            if (!(ReadAllEmbeddedXml(ref mEmbeddedPrinterSettings)))
            {
                MessageBox.Show("Error when reading all embedded xml",
                    "Information", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Shutdown sets mAppHalt so a running UI_StatusThread leaves its loop.
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
        }

        void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            mAppHalt = true;
        }

        private void Features_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Cleared here so the matching mouse-up is accepted; Timer_Tick sets it again
                // after 300 ms.
                mMouseUpEvent = false;

                // Tick is subscribed again each time the timer is started, so after several
                // presses one tick runs the handler several times; Timer_Tick only sets the flag,
                // so repeats change nothing.
                if (!mTimer.IsEnabled)
                {
                    mTimer.Tick += Timer_Tick;
                    mTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
                    mTimer.Start();
                }
            }
            // Recorded for any button so IsMouseClickedTooFast and the 0.08-second check can
            // measure how long the press lasted.
            mMouseDownDateTime = DateTime.Now;
        }

        /// <summary>
        /// Stops after one tick; after 300 ms a later mouse-up with no new press is ignored.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            mTimer.Stop();
            if (!mMouseUpEvent)
            {
                mMouseUpEvent = true;
            }
        }

        private void Features_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            // Together with Features_MouseDown and Timer_Tick this lets a mouse-up open a page
            // only if a left mouse-down came first; the flag is set back to true here so one press
            // opens at most one page.
            if (!mMouseUpEvent)
            {
                mMouseUpEvent = true;
            }
            else
            {
                return;
            }

            // A failed earlier sign-in blocks every page; the user is asked again on the next
            // click and nothing opens until it passes.
            if (!gIsPassAuthentication)
            {
                gIsPassAuthentication = IsAuthenticationPass(mBaseWindow);
                if (!gIsPassAuthentication)
                {
                    return;
                }
            }

            // The main window is fetched again here, after the authentication call above, which
            // used the value stored by UiLoaded.
            mBaseWindow = Application.Current.MainWindow as BaseWindow;
            if ((sender as Border).Equals(BorderLanSetup))
            {
                (sender as Border).IsEnabled = false;
                
                // Each page first checks that an imported XML's model matches the selected
                // printer; the border is disabled while this runs and re-enabled on every exit.
                if (!(ImportedPrinterModelAndSelectedPrinterModelChecking()))
                {
                    MessageBox.Show("Different printer model between XML and selected printer",
                                    "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    (sender as Border).IsEnabled = true;
                    return;
                }

                // The LAN page skips the press-length checks the other three pages make.
                LanSetupUserControl nextControl = new LanSetupUserControl();
                mBaseWindow.ShowUserControl(nextControl);
                (sender as Border).IsEnabled = true;
            }
            else if ((sender as Border).Equals(BorderPrinterConfiguration))
            {
                (sender as Border).IsEnabled = false;
                
                // Presses shorter than 10 ms are ignored; this page also ignores presses shorter
                // than 80 ms below.
                if (IsMouseClickedTooFast())
                {
                    (sender as Border).IsEnabled = true;
                    return;
                }

                if (((DateTime.Now.Subtract(mMouseDownDateTime)).TotalSeconds) < 0.08)
                {
                    (sender as Border).IsEnabled = true;
                    return;
                }

                if (!(ImportedPrinterModelAndSelectedPrinterModelChecking()))
                {
                    MessageBox.Show("Different printer model between XML and selected printer",
                                    "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    (sender as Border).IsEnabled = true;
                    return;
                }

                PrinterConfigurationUserControl nextControl = new PrinterConfigurationUserControl();
                mBaseWindow.ShowUserControl(nextControl);
                (sender as Border).IsEnabled = true;
            }
            else if ((sender as Border).Equals(BorderEcoSetting))
            {
                (sender as Border).IsEnabled = false;
                
                if (IsMouseClickedTooFast())
                {
                    (sender as Border).IsEnabled = true;
                    return;
                }

                if (!(ImportedPrinterModelAndSelectedPrinterModelChecking()))
                {
                    MessageBox.Show("Different printer model between XML and selected printer",
                                    "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    (sender as Border).IsEnabled = true;
                    return;
                }

                EcoSettingUserControl nextControl = new EcoSettingUserControl();
                mBaseWindow.ShowUserControl(nextControl);
                (sender as Border).IsEnabled = true;
            }
            else if ((sender as Border).Equals(BorderSerialSetup))
            {
                (sender as Border).IsEnabled = false;

                if (IsMouseClickedTooFast())
                {
                    (sender as Border).IsEnabled = true;
                    return;
                }

                if (!(ImportedPrinterModelAndSelectedPrinterModelChecking()))
                {
                    MessageBox.Show("Different printer model between XML and selected printer",
                                    "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    (sender as Border).IsEnabled = true;
                    return;
                }

                SerialSetupUserControl nextControl = new SerialSetupUserControl();
                mBaseWindow.ShowUserControl(nextControl);
                (sender as Border).IsEnabled = true;
            }
        }

        /// <summary>
        /// Only marks a page as changed while an imported XML is active; without an import the flag
        /// stays false so UI_StatusThread never relabels it.
        /// </summary>
        public static void SetModificationIndicator(int subAppId)
        {
            if ((gIsImportedAllSettings) && (!(gSubAppModified[subAppId])))
            {
                gSubAppModified[subAppId] = true;
            }
        }

        public static void SetSubAppVisit(MainMenuUserControl.SubApp SubAppParam, bool IsSubAppVisited)
        {
            gSubAppVisited[(int)SubAppParam] = IsSubAppVisited;
        }

        public static void SetSubAppPrinterModel(MainMenuUserControl.SubApp SubAppParam, string PrinterModel)
        {
            gSubAppPrinterModel[(int)SubAppParam] = PrinterModel;
        }

        /// <summary>
        /// Signs in to the first selected LAN printer. Returns false if the connection check fails,
        /// the printer type is unknown, the dialog is cancelled, a field is empty or the printer
        /// rejects the credentials. On success it may add or remove the remembered sign-in for this
        /// printer's MAC address.
        /// </summary>
        public static bool EthernetAuthentication(BaseWindow BaseWindowParam)
        {
            if (!(CommonFunction.ConnectionChecking(BaseWindowParam)))
            {
                return false;
            }

            List<PrinterInformation> printerInfomationList = BaseWindowParam.GetSelectedPrinterList();
            // Only the first selected printer is examined; this assumes the list is not empty once
            // ConnectionChecking has passed.
            if (printerInfomationList[0].Type == PrinterType.UnknownPrinter)
            {
                MessageBox.Show("Unknown printer detected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            SignInWindow Win = new SignInWindow();
            Win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Win.Owner = BaseWindowParam;
            Boolean preSavedAccount = false;

            CommonFunction cf = new CommonFunction();
            List<AuthenticationId> dataList = cf.ImportAuthenticationXml();
            String printerMACAddress = GetPrinterMacAddress(BaseWindowParam);
            // A saved entry is matched by MAC address and its user name and password are decrypted
            // into the dialog, with "remember" ticked; preSavedAccount records this so an untick
            // can later delete it.
            if (dataList.Count > 0)
            {
                foreach (AuthenticationId data in dataList)
                {
                    if (string.Compare(data.MACAddress, printerMACAddress, false) == 0)
                    {
                        Win.usernameText.Text = CommonFunction.DecryptString(data.UserName);
                        Win.passwordText.Password = CommonFunction.DecryptString(data.Password);
                        Win.boxRemember.IsChecked = true;
                        preSavedAccount = true;
                        break;
                    }
                }
            }

            if (Win.ShowDialog() == false)
            {
                return false;
            }

            // An empty user name or password is refused before any network call, with the same
            // message as a rejected sign-in.
            if (string.Compare(Win.usernameText.Text, "", true) == 0 || string.Compare(Win.passwordText.Password, "", true) == 0)
            {
                MessageBox.Show("Invalid Username or Password", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            gFixedIpAddress = GetFixIpAddress(BaseWindowParam);

            // The connection is checked a second time because GetFixIpAddress has just opened,
            // used and closed the port and finished the interface.
            if (!(CommonFunction.ConnectionChecking(BaseWindowParam)))
            {
                return false;
            }

            // The HTTP Basic check goes to the IP address of the first selected printer with a
            // timeout of 100000; only after it succeeds is the password kept in gEthernetPassword.
            if (!(BaseWindowParam.ZALDEFENInterface.ConfirmHttpBasicAuthentication("http://" + printerInfomationList[0].EthernetInterface.EthernetInformation.IPAddress, Win.usernameText.Text, Win.passwordText.Password, 100000)))
            {
                MessageBox.Show("Invalid Username or Password", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            gEthernetPassword = Win.passwordText.Password;

            if (Win.boxRemember.IsChecked == true)
            {
                // The MAC address is read from the printer again here rather than reusing
                // printerMACAddress; storeAuthenticationId adds nothing if an entry for that
                // address already exists.
                storeAuthenticationId(GetPrinterMacAddress(BaseWindowParam), Win.usernameText.Text, Win.passwordText.Password);
            }
            else if (preSavedAccount)
            {
                // Reached only when the user cleared "remember" on a sign-in that had been filled
                // in from a saved entry, so the saved entry is removed.
                int count = 0;
                foreach (AuthenticationId data in dataList)
                {
                    if (string.Compare(data.MACAddress, printerMACAddress, false) == 0)
                    {
                        break;
                    }
                    count++;
                }
                // The index found above is the position of the first entry whose MAC address
                // matches this printer's, compared case-sensitively, so only that one remembered
                // sign-in is dropped and the rest of the list is written back.
                dataList.RemoveAt(count);
                cf.UpdateAuthenticationXml(dataList);
            }

            return true;
        }

        private void SetSubAppModifiedToDefault()
        {
            gSubAppModified[(int)SubApp.SUB_PRINTER_CONFIG] = false;
            gSubAppModified[(int)SubApp.SUB_ECO_SETTING] = false;
            gSubAppModified[(int)SubApp.SUB_LAN_SETUP] = false;
            gSubAppModified[(int)SubApp.SUB_RS232_SETUP] = false;
        }

        /// <summary>
        /// Runs on a background thread started after each import and keeps polling without a pause.
        /// While an import is active, every page marked as changed gets its label set back to the
        /// plain name, dropping "(From XML)", through the dispatcher. It ends when mAppHalt is seen
        /// (and clears it) or when any call throws, for example once the dispatcher is shut down.
        /// </summary>
        void UI_StatusThread()
        {
            while (true)
            {
                try
                {
                    if (gIsImportedAllSettings)
                    {
                        if (gSubAppModified[(int)SubApp.SUB_PRINTER_CONFIG])
                        {
                            Dispatcher.Invoke((Action)(() =>
                                {
                                    subApp1Name.Content = "Printer Configuration";
                                }));
                        }

                        if (gSubAppModified[(int)SubApp.SUB_ECO_SETTING])
                        {
                            Dispatcher.Invoke((Action)(() =>
                                {
                                    subApp2Name.Content = "ECO Setting";
                                }));
                        }

                        if (gSubAppModified[(int)SubApp.SUB_LAN_SETUP])
                        {
                            Dispatcher.Invoke((Action)(() =>
                                {
                                    subApp3Name.Content = "LAN Setup";
                                }));
                        }

                        if (gSubAppModified[(int)SubApp.SUB_RS232_SETUP])
                        {
                            Dispatcher.Invoke((Action)(() =>
                                {
                                    subApp4Name.Content = "Serial Setup";
                                }));
                        }
                    }
                    
                    // mAppHalt is set by shutdown and by a new import, so an older polling thread
                    // stops before another is started.
                    if (mAppHalt)
                    {
                        mAppHalt = false;
                        break;
                    }
                }
                catch
                {
                    break;
                }
            }
        }

        private Boolean XmlAllCategoriesChecking(string categoryStr)
        {
            bool bResult = false;

            if ((categoryStr.Contains("software")) &&
                (categoryStr.Contains("hardware")) &&
                (categoryStr.Contains("eco")) &&
                (categoryStr.Contains("ethernet")) &&
                (categoryStr.Contains("rs232c")))
            {
                bResult = true;
            }

            return bResult;
        }

        private static String GetFixIpAddress(BaseWindow BaseWindowParam)
        {
            int returnValue;
            string fixIpResult;

            List<PrinterInformation> printerInfomationList = BaseWindowParam.GetSelectedPrinterList();
            ZALDEFENInterface zaldefenInterfaceTemp = BaseWindowParam.ZALDEFENInterface;
            byte[] getFixExpCommand = new byte[3] { 0x10, 0x19, 0xF7 };
            byte[] getFixExpResponse = new byte[19];

            if (printerInfomationList.Count > 0)
            {
                // If the interface cannot be set up for the first selected printer, it is still
                // finished before returning the fallback address.
                returnValue = printerInfomationList[0].InitAsXXXX(zaldefenInterfaceTemp);
                if (returnValue != 0)
                {
                    zaldefenInterfaceTemp.Fini();
                    return "0.0.0.0";
                }

                // The port is opened, used and closed, and the interface finished, on every call,
                // so each query leaves the interface in the same state it found it.
                zaldefenInterfaceTemp.OpenPort(200);
                zaldefenInterfaceTemp.SendPort(getFixExpCommand, 3, 300);
                zaldefenInterfaceTemp.ReceivePort(ref getFixExpResponse, 300);
                zaldefenInterfaceTemp.ClosePort();
                zaldefenInterfaceTemp.Fini();

                // The fixed-size 19-byte response is decoded as UTF-8 and its first and last
                // characters are cut off, leaving 17 characters; whatever ReceivePort did not fill
                // stays as zero bytes inside the result.
                fixIpResult = System.Text.Encoding.UTF8.GetString(getFixExpResponse, 0, getFixExpResponse.Length);
                fixIpResult = fixIpResult.Substring(1);
                fixIpResult = fixIpResult.Substring(0, fixIpResult.Length - 1);
                return fixIpResult;
            }
            return "0.0.0.0";
        }

        /// <summary>
        /// Queries the first selected printer the same way as GetFixIpAddress but with a different
        /// command; returns "00.00.00.00.00.00" when no printer is selected or setup fails.
        /// </summary>
        private static String GetPrinterMacAddress(BaseWindow BaseWindowParam)
        {
            int returnValue;
            string fixIpResult;

            List<PrinterInformation> printerInfomationList = BaseWindowParam.GetSelectedPrinterList();
            ZALDEFENInterface zaldefenInterfaceTemp = BaseWindowParam.ZALDEFENInterface;
            byte[] getMACAddrCommand = new byte[3] { 0x10, 0x19, 0xF3 };
            byte[] getMACAddrResponse = new byte[19];

            if (printerInfomationList.Count > 0)
            {
                returnValue = printerInfomationList[0].InitAsXXXX(zaldefenInterfaceTemp);
                if (returnValue != 0)
                {
                    zaldefenInterfaceTemp.Fini();
                    return "00.00.00.00.00.00";
                }

                zaldefenInterfaceTemp.OpenPort(200);
                zaldefenInterfaceTemp.SendPort(getMACAddrCommand, 3, 300);
                zaldefenInterfaceTemp.ReceivePort(ref getMACAddrResponse, 300);
                zaldefenInterfaceTemp.ClosePort();
                zaldefenInterfaceTemp.Fini();

                // Same trimming as GetFixIpAddress: 19 bytes become a 17-character string, e.g.
                // the length of "00.00.00.00.00.00".
                fixIpResult = System.Text.Encoding.UTF8.GetString(getMACAddrResponse, 0, getMACAddrResponse.Length);
                fixIpResult = fixIpResult.Substring(1);
                fixIpResult = fixIpResult.Substring(0, fixIpResult.Length - 1);
                return fixIpResult;
            }
            return "00.00.00.00.00.00";
        }

        /// <summary>
        /// Adds a remembered sign-in for a MAC address only if none is stored yet; an existing
        /// entry keeps its old credentials.
        /// </summary>
        private static void storeAuthenticationId(String macAddress, String userName, String passWord)
        {
            AuthenticationId data = new AuthenticationId();
            data.MACAddress = macAddress;
            data.UserName = userName;
            data.Password = passWord;

            CommonFunction cf = new CommonFunction();
            List<AuthenticationId> dataList = cf.ImportAuthenticationXml();

            Boolean isFound = false;
            // Credentials are encrypted before storing; the MAC address stays in plain text
            // because it is the lookup key.
            data.UserName = CommonFunction.EncryptString(data.UserName);
            data.Password = CommonFunction.EncryptString(data.Password);
            foreach (AuthenticationId dataTemp in dataList)
            {
                // Unlike the lookup in EthernetAuthentication, this match ignores case, so an
                // existing entry is never overwritten or duplicated here.
                if (string.Compare(dataTemp.MACAddress, data.MACAddress, true) == 0)
                {
                    isFound = true;
                    break;
                }
            }
            if (!isFound)
            {
                dataList.Add(data);
                cf.UpdateAuthenticationXml(dataList);
            }
        }

        /// <summary>
        /// Returns true without asking anything unless the first selected printer is a known-type
        /// LAN printer; then it requires sign-in.
        /// </summary>
        private bool IsAuthenticationPass(BaseWindow BaseWindowParam)
        {
            List<PrinterInformation> printerInfomationList = BaseWindowParam.GetSelectedPrinterList();
            if ((printerInfomationList.Count > 0)
                && (printerInfomationList[0].Interface == PrinterInterface.Ethernet)
                && (printerInfomationList[0].Type != PrinterType.UnknownPrinter))
            {
                // The wait cursor is set only after EthernetAuthentication returns, because that
                // call shows the modal sign-in dialog; it is reset on both paths.
                bool bResult = EthernetAuthentication(BaseWindowParam);
                Mouse.OverrideCursor = Cursors.Wait;
                if (!(bResult))
                {
                    Mouse.OverrideCursor = null;
                    return false;
                }

                // After a successful HTTP sign-in the same password is also used for the TCP
                // authentication step.
                CommonFunction.TcpAuthentication(mBaseWindow, gEthernetPassword);
                Mouse.OverrideCursor = null;
            }
            return true;
        }

        private int GetTotalVisitedSubApp()
        {
            int totalVisitedSubApp = 0;
            
            foreach (Boolean isSubAppVisited in gSubAppVisited)
            {
                if (isSubAppVisited)
                {
                    totalVisitedSubApp++;
                }
            }
            return totalVisitedSubApp;
        }

        /// <summary>
        /// Returns true when all four page models match, ignoring case, and stores that model in
        /// gPrinterModel. An empty entry is skipped as a start value, so an empty model never
        /// counts as a difference.
        /// </summary>
        private bool IsSubAppPrinterModelSame()
        {
            String bufFirst = "";

            foreach (String subAppPrinterModel in gSubAppPrinterModel)
            {
                if (string.Compare(bufFirst, "", true) == 0)
                {
                    bufFirst = subAppPrinterModel;
                    continue;
                }

                if (string.Compare(subAppPrinterModel, bufFirst, true) != 0)
                {
                    return false;
                }
            }
            gPrinterModel = bufFirst;
            return true;
        }
        
        private void InitSubAppPrinterModel()
        {
            gSubAppPrinterModel[(int)SubApp.SUB_PRINTER_CONFIG] = gPrinterModel;
            gSubAppPrinterModel[(int)SubApp.SUB_ECO_SETTING] = gPrinterModel;
            gSubAppPrinterModel[(int)SubApp.SUB_LAN_SETUP] = gPrinterModel;
            gSubAppPrinterModel[(int)SubApp.SUB_RS232_SETUP] = gPrinterModel;
            
            gSubAppVisited[(int)SubApp.SUB_PRINTER_CONFIG] = false;
            gSubAppVisited[(int)SubApp.SUB_ECO_SETTING] = false;
            gSubAppVisited[(int)SubApp.SUB_LAN_SETUP] = false;
            gSubAppVisited[(int)SubApp.SUB_RS232_SETUP] = false;
        }

        private void SetAppNameToDefault()
        {
            subApp1Name.Content = "Printer Configuration";
            subApp2Name.Content = "ECO Setting";
            subApp3Name.Content = "LAN Setup";
            subApp4Name.Content = "Serial Setup";
        }

        /// <summary>
        /// Embedded setting lines are stored as "name;value"; only the part before the first ';' is
        /// compared.
        /// </summary>
        private Boolean SettingNameChecking(string CategoryName, string SettingName)
        {
            foreach (string categoryNameEmbedded in mEmbeddedPrinterSettings.Category)
            {
                if (string.Compare(CategoryName, categoryNameEmbedded, true) == 0)
                {
                    foreach (string settingItemEmbedded in mEmbeddedPrinterSettings.Setting[categoryNameEmbedded])
                    {
                        mSplitTemp = settingItemEmbedded.Split(';');
                        if (string.Compare(mSplitTemp[0], SettingName, true) == 0)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private Boolean CategoryNameChecking(String CategoryName)
        {
            String[] categoryTemp = CategoryName.Split(';');
            foreach (string sCategory in categoryTemp)
            {
                if (string.Compare(sCategory, "", true) != 0)
                {
                    if (!((string.Compare(sCategory.ToLower(), "software", true) == 0) ||
                            (string.Compare(sCategory.ToLower(), "hardware", true) == 0) ||
                            (string.Compare(sCategory.ToLower(), "eco", true) == 0) ||
                            (string.Compare(sCategory.ToLower(), "ethernet", true) == 0) ||
                            (string.Compare(sCategory.ToLower(), "rs232c", true) == 0)))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// With an import active, a known Type1 or Type2 printer must match PrinterModel1 or
        /// PrinterModel2; every other case passes.
        /// </summary>
        private Boolean ImportedPrinterModelAndSelectedPrinterModelChecking()
        {
            if (gIsImportedAllSettings)
            {
                List<PrinterInformation> printerInfomationList = mBaseWindow.GetSelectedPrinterList();
                if (printerInfomationList.Count > 0)
                {
                    if (printerInfomationList[0].Type != PrinterType.UnknownPrinter)
                    {
                        if (printerInfomationList[0].Type == PrinterType.Clara)
                        {
                            if (string.Compare(gPrinterModel, CommonFunction.PrinterModel1, true) == 0)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else if (printerInfomationList[0].Type == PrinterType.Amy)
                        {
                            if (string.Compare(gPrinterModel, CommonFunction.PrinterModel2, true) == 0)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds gCategoryList from the imported categories and appends embedded defaults for
        /// any of the five that are missing. Matching uses Contains, so a name containing another,
        /// such as one holding "eco", counts as that category too.
        /// </summary>
        private Boolean AdjustPrinterSettings()
        {
            gCategoryList = "";
            foreach (String category in gImportedPrinterSettings.Category)
            {
                gCategoryList += category + ";";
            }

            if (!(gCategoryList.ToLower().Contains("software")))
            {
                ReadEmbeddedXmlAndAppendImportedSetttings("Software");
            }

            if (!(gCategoryList.ToLower().Contains("hardware")))
            {
                ReadEmbeddedXmlAndAppendImportedSetttings("Hardware");
            }

            if (!(gCategoryList.ToLower().Contains("eco")))
            {
                ReadEmbeddedXmlAndAppendImportedSetttings("Eco");
            }

            if (!(gCategoryList.ToLower().Contains("ethernet")))
            {
                ReadEmbeddedXmlAndAppendImportedSetttings("Ethernet");
            }

            if (!(gCategoryList.ToLower().Contains("rs232c")))
            {
                ReadEmbeddedXmlAndAppendImportedSetttings("RS232C");
            }
            return true;
        }

        /// <summary>
        /// Eco has its own resource per model; every other category comes from the shared printer
        /// configuration resource. An unknown model gives an empty path.
        /// </summary>
        private string GetEmbeddedXmlPath(string Category, string PrinterModel)
        {
            string strPath = "";
            if (string.Compare(Category, "Eco", true) == 0)
            {
                strPath = "SoldaTix.EcoSetting.XML.";
                if (string.Compare(PrinterModel, CommonFunction.PrinterModel1, true) == 0)
                {
                    return strPath + "EcoSetting_Clara.xml";
                }
                else if (string.Compare(PrinterModel, CommonFunction.PrinterModel2, true) == 0)
                {
                    return strPath + "EcoSetting_Amy.xml";
                }
                else
                {
                    return "";
                }
            }

            strPath = "SoldaTix.PrinterConfiguration.XML.";
            if (string.Compare(PrinterModel, CommonFunction.PrinterModel1, true) == 0)
            {
                return strPath + "PrinterConfig_Clara.xml";
            }
            else if (string.Compare(PrinterModel, CommonFunction.PrinterModel2, true) == 0)
            {
                return strPath + "PrinterConfig_Amy.xml";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// The embedded resource is copied to the temp file and read back from there; the temp file
        /// is deleted in finally whether or not parsing succeeds. Any missing attribute or
        /// duplicate setting name makes it return false.
        /// </summary>
        private Boolean ReadEmbeddedXml(ref PrinterSettings PrinterSettingsParam, String Category, String PrinterModel)
        {
            string strPath = "";
            strPath = GetEmbeddedXmlPath(Category, PrinterModel);

            XmlDocument doc = new XmlDocument();
            Assembly a = Assembly.GetExecutingAssembly();
            doc.Load(a.GetManifestResourceStream(strPath));
            doc.Save(PrinterConfigurationInformation.TempXml);

            try
            {
                XDocument xmlDoc = null;

                try
                {
                    xmlDoc = XDocument.Load(PrinterConfigurationInformation.TempXml);
                }
                catch (Exception error)
                {
                    MessageBox.Show(error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                XElement mainElt = xmlDoc.Element("PrinterConfiguration");
                foreach (XElement category in mainElt.Elements("Category"))
                {
                    String categoryName = category.Attribute("name").Value.ToString();
                    if (string.Compare(Category, categoryName, true) == 0)
                    {
                        PrinterSettingsParam.Category.Add(categoryName);
                        PrinterSettingsParam.Setting.Add(categoryName, new List<String>());
                        foreach (XElement settingName in category.Elements("Setting"))
                        {
                            PrinterSettingsParam.Setting[categoryName].Add(settingName.Attribute("name").Value.ToString() + ";" +
                                                                            settingName.Attribute("value").Value.ToString());
                            // Item is keyed by setting name alone, so the same setting name under
                            // two categories throws on the second Add and fails the read.
                            PrinterSettingsParam.Item.Add(settingName.Attribute("name").Value.ToString(), new List<String>());
                            foreach (XElement itemValue in settingName.Elements("Item"))
                            {
                                PrinterSettingsParam.Item[settingName.Attribute("name").Value.ToString()].Add(
                                    itemValue.Attribute("value").Value.ToString() + ";" + itemValue.Attribute("name").Value.ToString());
                            }
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                File.Delete(PrinterConfigurationInformation.TempXml);
            }
            return true;
        }

        /// <summary>
        /// Clears the target and loads all five categories for gPrinterModel; one failing category
        /// makes the result false but the others are still loaded.
        /// </summary>
        private Boolean ReadAllEmbeddedXml(ref PrinterSettings PrinterSettingsParam)
        {
            bool isPassed = true;

            PrinterSettingsParam.Category.Clear();
            PrinterSettingsParam.Setting.Clear();
            PrinterSettingsParam.Item.Clear();

            if (!(ReadEmbeddedXml(ref PrinterSettingsParam, "Software", gPrinterModel)))
            {
                isPassed = false;
            }

            if (!(ReadEmbeddedXml(ref PrinterSettingsParam, "Hardware", gPrinterModel)))
            {
                isPassed = false;
            }

            if (!(ReadEmbeddedXml(ref PrinterSettingsParam, "Eco", gPrinterModel)))
            {
                isPassed = false;
            }

            if (!(ReadEmbeddedXml(ref PrinterSettingsParam, "Ethernet", gPrinterModel)))
            {
                isPassed = false;
            }

            if (!(ReadEmbeddedXml(ref PrinterSettingsParam, "RS232C", gPrinterModel)))
            {
                isPassed = false;
            }

            return isPassed;
        }

        /// <summary>
        /// Like ReadEmbeddedXml but appends only setting lines, no items, to
        /// gImportedPrinterSettings under the name passed in, so the added category keeps the
        /// caller's spelling.
        /// </summary>
        private Boolean ReadEmbeddedXmlAndAppendImportedSetttings(String Category)
        {
            string strPath = "";

            if (string.Compare(Category, "Eco", true) == 0)
            {
                strPath = GetEmbeddedXmlPath("Eco", gPrinterModel);
            }
            else if (string.Compare(Category, "Software", true) == 0)
            {
                strPath = GetEmbeddedXmlPath("Software", gPrinterModel);
            }
            else if (string.Compare(Category, "Hardware", true) == 0)
            {
                strPath = GetEmbeddedXmlPath("Hardware", gPrinterModel);
            }
            else if (string.Compare(Category, "Ethernet", true) == 0)
            {
                strPath = GetEmbeddedXmlPath("Ethernet", gPrinterModel);
            }
            else if (string.Compare(Category, "RS232C", true) == 0)
            {
                strPath = GetEmbeddedXmlPath("RS232C", gPrinterModel);
            }
            else
            {
                return false;
            }

            XmlDocument doc = new XmlDocument();
            Assembly a = Assembly.GetExecutingAssembly();
            doc.Load(a.GetManifestResourceStream(strPath));
            doc.Save(PrinterConfigurationInformation.TempXml);

            try
            {
                XDocument xmlDoc = null;
                try
                {
                    xmlDoc = XDocument.Load(PrinterConfigurationInformation.TempXml);
                }
                catch (Exception error)
                {
                    MessageBox.Show(error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                XElement mainElt = xmlDoc.Element("PrinterConfiguration");
                foreach (XElement category in mainElt.Elements("Category"))
                {
                    String categoryName = category.Attribute("name").Value.ToString();
                    // The resource name is lower-cased and compared ignoring case, so "RS232C"
                    // matches "rs232c".
                    if (string.Compare(categoryName.ToLower(), Category, true) == 0)
                    {
                        gImportedPrinterSettings.Category.Add(Category);
                        gImportedPrinterSettings.Setting.Add(Category, new List<String>());
                        foreach (XElement settingName in category.Elements("Setting"))
                        {
                            gImportedPrinterSettings.Setting[Category].Add(settingName.Attribute("name").Value.ToString() + ";" +
                                                                            settingName.Attribute("value").Value.ToString());
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                File.Delete(PrinterConfigurationInformation.TempXml);
            }
            return true;
        }

        /// <summary>
        /// Returns to the embedded defaults: drops the import, restores labels, resets page models
        /// to gPrinterModel and removes the temp settings file. Callers set gPrinterModel first.
        /// </summary>
        public void ClearImportedXmlSetting()
        {
            gIsImportedAllSettings = false;
            gImportedAllSettingsPath = "";
            gCategoryList = "";
            SetAppNameToDefault();
            gImportedPrinterSettings.Category.Clear();
            gImportedPrinterSettings.Setting.Clear();
            gImportedPrinterSettings.Item.Clear();
            InitSubAppPrinterModel();
            SetSubAppModifiedToDefault();
            AppConfig.DeleteTempSettingFile();
        }

        /// <summary>
        /// Loads an imported settings file into gImportedPrinterSettings and sets gPrinterModel
        /// from its root "model" attribute. Returns false with a message on parse errors, a model
        /// that does not match the single selected printer, an unknown model, no categories, an
        /// unknown category name or a missing category. Any exception after parsing is reported as
        /// an incorrect format.
        /// </summary>
        private Boolean ReadImportedXml(String FilePath)
        {
            try
            {
                XDocument xmlDoc;
                try
                {
                    // DTD processing is prohibited and no resolver is set, so the file cannot pull
                    // in external entities or documents.
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                    readerSettings.XmlResolver = null;
                    using (XmlReader reader = XmlReader.Create(FilePath, readerSettings))
                    {
                        xmlDoc = XDocument.Load(reader);
                    }
                }
                catch (Exception error)
                {
                    MessageBox.Show(error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                XElement mainElt = xmlDoc.Element("Application").Element("PrinterConfiguration");
                // The file is read into its own settings, model and category list, which replace
                // the imported ones only once every check below has passed, so a rejected file
                // leaves an earlier import and the model as they were.
                PrinterSettings importedSettings = new PrinterSettings();
                string strCategory = "";
                string strSetting = "";
                string strValue = "";
                string strModel = mainElt.Attribute("model").Value.ToString();

                List<PrinterInformation> printerList = mBaseWindow.GetSelectedPrinterList();
                // The model is compared with the printer only when exactly one printer is selected
                // and its type is known; with none or several selected this check is skipped.
                if ((printerList.Count == 1)
                    && (printerList[0].Type != PrinterType.UnknownPrinter))
                {
                    if (printerList[0].Type == PrinterType.Clara)
                    {
                        if (string.Compare(strModel, CommonFunction.PrinterModel1, true) != 0)
                        {
                            MessageBox.Show("Different printer model between XML and selected printer",
                                "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }
                    }
                    else if (printerList[0].Type == PrinterType.Amy)
                    {
                        if (string.Compare(strModel, CommonFunction.PrinterModel2, true) != 0)
                        {
                            MessageBox.Show("Different printer model between XML and selected printer",
                                "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Unknown printer model",
                            "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                }

                if (!(mCommonFunction.IsPrinterModelAllowed(strModel)))
                {
                    MessageBox.Show("Unknown printer model",
                        "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                bool isProper = false;
                string strCategoryList = "";
                foreach (XElement category in mainElt.Elements("Category"))
                {
                    isProper = true;
                    strCategory = category.Attribute("name").Value.ToString();
                    strCategoryList += strCategory + ";";
                    importedSettings.Category.Add(strCategory);
                    importedSettings.Setting.Add(strCategory, new List<String>());
                    foreach (XElement setting in category.Elements("Setting"))
                    {
                        strSetting = setting.Attribute("name").Value.ToString();
                        strValue = setting.Attribute("value").Value.ToString();

                        importedSettings.Setting[strCategory].Add(strSetting + ";" + strValue);
                    }
                }

                if (!isProper)
                {
                    MessageBox.Show("XML file incorrect format", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                // All five categories must be present and each name must be one of them, compared
                // without case, e.g. "Software;Hardware;Eco;Ethernet;RS232C;" passes.
                if (!CategoryNameChecking(strCategoryList))
                {
                    MessageBox.Show("XML file incorrect format", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                if (!XmlAllCategoriesChecking(strCategoryList.ToLower()))
                {
                    MessageBox.Show("XML file incorrect format", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                gImportedPrinterSettings = importedSettings;
                gPrinterModel = strModel;
                gCategoryList = strCategoryList;

                MessageBox.Show("Settings Imported Successfully", "Information", MessageBoxButton.OK, MessageBoxImage.Information);

                SetAppNameToDefault();
                // Software and hardware both belong to the Printer Configuration page, so either
                // one marks that page as coming from the XML.
                if (gCategoryList.ToLower().Contains("software"))
                {
                    subApp1Name.Content = "Printer Configuration\r\n         (From XML)";
                    gSubAppPrinterModel[(int)SubApp.SUB_PRINTER_CONFIG] = gPrinterModel;
                }

                if (gCategoryList.ToLower().Contains("hardware"))
                {
                    subApp1Name.Content = "Printer Configuration\r\n         (From XML)";
                    gSubAppPrinterModel[(int)SubApp.SUB_PRINTER_CONFIG] = gPrinterModel;
                }

                if (gCategoryList.ToLower().Contains("eco"))
                {
                    subApp2Name.Content = "ECO Setting\r\n(From XML)";
                    gSubAppPrinterModel[(int)SubApp.SUB_ECO_SETTING] = gPrinterModel;
                }

                if (gCategoryList.ToLower().Contains("ethernet"))
                {
                    subApp3Name.Content = "LAN Setup\r\n(From XML)";
                    gSubAppPrinterModel[(int)SubApp.SUB_LAN_SETUP] = gPrinterModel;
                }

                if (gCategoryList.ToLower().Contains("rs232c"))
                {
                    subApp4Name.Content = "Serial Setup\r\n(From XML)";
                    gSubAppPrinterModel[(int)SubApp.SUB_RS232_SETUP] = gPrinterModel;
                }
            }
            catch
            {
                MessageBox.Show("XML file incorrect format", "Information", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        private Boolean IsMouseClickedTooFast()
        {
            if (((DateTime.Now.Subtract(mMouseDownDateTime)).TotalSeconds) < 0.010)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The first-printer selection runs on the dispatcher after a 100 ms sleep there, so the
        /// window's printer list is in place; the sleep blocks the UI thread for that time.
        /// </summary>
        private void UiLoaded(object sender, RoutedEventArgs e)
        {
            mBaseWindow = Application.Current.MainWindow as BaseWindow;
            mBaseWindow.OnPrinterListSelectionChanged += ParentWindow_OnPrinterListSelectionChanged;

            Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke((Action)(() =>
                    {
                        Thread.Sleep(TimeSpan.FromMilliseconds(100));

                        // If no printer is selected, the first one is selected; this needs
                        // AllPrinterList to have at least one entry.
                        if (mBaseWindow.GetSelectedPrinterList().Count == 0)
                        {
                            mBaseWindow.AllPrinterList[0].IsSelected = true;
                            mBaseWindow.UpdatePrinterListSelection();
                            if (mBaseWindow.AllPrinterList[0].Interface == PrinterInterface.Ethernet)
                            {
                                gIsPassAuthentication = IsAuthenticationPass(mBaseWindow);
                            }
                        }
                    }));
            });
        }

        /// <summary>
        /// Keeps exactly one printer selected: selecting one clears all others, and a deselection
        /// is ignored. Every new selection asks for sign-in again.
        /// </summary>
        void ParentWindow_OnPrinterListSelectionChanged(int Index)
        {
            if (!(mBaseWindow.AllPrinterList[Index].IsSelected))
            {
                return;
            }

            for (int i = 0; i < mBaseWindow.AllPrinterList.Count; i++)
            {
                mBaseWindow.AllPrinterList[i].IsSelected = false;
            }
            mBaseWindow.AllPrinterList[Index].IsSelected = true;
            mBaseWindow.UpdatePrinterListSelection();

            gIsPassAuthentication = IsAuthenticationPass(mBaseWindow);
        }

        private void MenuItems_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as MenuItem).Name.Equals("MenuImportAllSettingsFromFile"))
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "XML (*.xml)|*.xml";
                Nullable<bool> result = dlg.ShowDialog();

                if (result == true)
                {
                    // Setting mAppHalt stops a polling thread left from a previous import before
                    // the new file is read.
                    mAppHalt = true;
                    if (ReadImportedXml(dlg.FileName))
                    {
                        gIsImportedAllSettings = true;
                        gImportedAllSettingsPath = dlg.FileName;
                        AppConfig.DeleteTempSettingFile();
                        SetSubAppModifiedToDefault();
                    }
                    // A new polling thread is started after every accepted dialog, even when the
                    // import failed, so labels of a still-active earlier import keep updating.
                    Thread t = new Thread(UI_StatusThread);
                    mAppHalt = false;
                    t.Start();
                }
                else
                {
                    // Cancelling the dialog clears import state only when no import is active; an
                    // existing import is kept.
                    if (!(gIsImportedAllSettings))
                    {
                        ClearImportedXmlSetting();
                    }
                }
            }
            else if ((sender as MenuItem).Name.Equals("MenuExportAllSettingsToFile"))
            {
                // Export needs all four pages on one model. If they differ but only one page was
                // visited and nothing is imported, the first model that differs from gPrinterModel
                // is taken as the model to export; otherwise the mismatch is listed and export
                // stops.
                if (!(IsSubAppPrinterModelSame()))
                {
                    if ((GetTotalVisitedSubApp() == 1) && (!gIsImportedAllSettings))
                    {
                        foreach (String subAppPrinterModel in gSubAppPrinterModel)
                        {
                            if (string.Compare(subAppPrinterModel, gPrinterModel, true) != 0)
                            {
                                gPrinterModel = subAppPrinterModel;
                                break;
                            }
                        }
                    }
                    else
                    {
                        string errorMessage = "";
                        errorMessage += "Printer Configuration \t-> " + gSubAppPrinterModel[(int)MainMenuUserControl.SubApp.SUB_PRINTER_CONFIG] + "\r\n";
                        errorMessage += "ECO Setting\t\t-> " + gSubAppPrinterModel[(int)MainMenuUserControl.SubApp.SUB_ECO_SETTING] + "\r\n";
                        errorMessage += "LAN Setup\t\t-> " + gSubAppPrinterModel[(int)MainMenuUserControl.SubApp.SUB_LAN_SETUP] + "\r\n";
                        errorMessage += "Serial Setup\t\t-> " + gSubAppPrinterModel[(int)MainMenuUserControl.SubApp.SUB_RS232_SETUP] + "\r\n";
                        MessageBox.Show("Different Printer Model:\r\n" + errorMessage, "Information",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }

                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "XML (*.xml)|*.xml";
                Nullable<bool> result = dlg.ShowDialog();
                string strFilePath = dlg.FileName;

                if (result == true)
                {
                    // Categories missing from the import are filled from the embedded defaults for
                    // gPrinterModel before writing, so the file always carries all five
                    // categories.
                    AdjustPrinterSettings();

                    try
                    {
                        gImportedPrinterSettings.WriteXml(strFilePath, gPrinterModel);
                        MessageBox.Show("Settings Exported Successfully", "Information",
                            MessageBoxButton.OK, MessageBoxImage.Information);
                        // After a successful export all pages are reset to gPrinterModel and
                        // marked unvisited, so the next export's model check starts fresh.
                        InitSubAppPrinterModel();
                    }
                    catch
                    {
                        MessageBox.Show("Settings Exported Unsuccessfully", "Information",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            else if ((sender as MenuItem).Name.Equals("MenuSetToDefaultP1X"))
            {
                // The model is set before clearing so the pages are reset to the chosen model.
                gPrinterModel = CommonFunction.PrinterModel1;
                ClearImportedXmlSetting();
            }
            else if ((sender as MenuItem).Name.Equals("MenuSetToDefaultP2X"))
            {
                gPrinterModel = CommonFunction.PrinterModel2;
                ClearImportedXmlSetting();
            }
        }
    }
}
