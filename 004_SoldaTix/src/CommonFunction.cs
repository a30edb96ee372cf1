using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;
using ValviRia;
using BaseWindowSystem;
using BaseWindowSystem.WindowComponents;
using System.Xml;
using System.Security.Cryptography;
using System.Text;
using System.Net.NetworkInformation;
using System.Threading;
using System.Runtime.InteropServices;

namespace SoldaTix
{
    /// <summary>
    /// Shared helpers for selection checks, printer I/O through ZALDEFENInterface, stored
    /// credentials and test-print data. Most I/O methods index the first selected printer and need
    /// a non-empty selection.
    /// </summary>
    public class CommonFunction
    {
        // Series constant for Printer model name // Start  
        private static String mProgramDataPath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\SOLVIMEX\\RalneTor\\";
        public static string PrinterModel1 = "TRST-P1X";
        public static string PrinterModel2 = "TRST-P2X";
        // Series constant for Printer Model name // End
        public static string BaseXmlLink = "SoldaTix.PrinterConfiguration.XML.";
        /// <summary>
        /// Static and shared by every caller; IsNeedTakeCareDhcpModeInRebootCase sets it to the
        /// same value it returns.
        /// </summary>
        public static Boolean NeedWaitDhcpConnection = false;
        public bool ImportXmlLatch;

        [DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        static extern uint RemoveMenu(IntPtr hMenu, uint nPosition, uint wFlags);

        /// <summary>
        /// The same scratch path also holds extracted test-print data, so its users must not run at
        /// the same time.
        /// </summary>
        public static String TempXml { get { return System.IO.Path.GetTempPath() + "\\temp.xml"; } }

        public static string gTempAuthenticationXml 
        { 
            // mProgramDataPath already ends in a backslash, so the file name is appended directly.
            get { return mProgramDataPath + "AuthenticationList.xml"; } 
        }

        /// <summary>
        /// Copies in 32 KB chunks until Read returns 0. Only bytesRead bytes are written because
        /// the last read is usually short.
        /// </summary>
        private void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[32768];

            int bytesRead;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }

        /// <summary>
        /// Stops at the first unknown printer, so the message shows at most once. An empty
        /// selection returns false.
        /// </summary>
        public static Boolean IsUnknownPrinterDetected(BaseWindow BaseWindowParam, Boolean ShowMessage)
        {
            ZALDEFENInterface ZALDEFENInterfaceParam = BaseWindowParam.ZALDEFENInterface;

            foreach (PrinterInformation PrinterItem in BaseWindowParam.GetSelectedPrinterList())
            {
                if (PrinterItem.Type == BaseWindowSystem.PrinterType.UnknownPrinter)
                {
                    if (ShowMessage == true)
                    {
                        MessageBox.Show("Unknown printer detected", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                    }

                    return true;
                }
            }

            return false;
        }

        public static Boolean IsNoPrinterSelected(BaseWindow BaseWindowParam, Boolean ShowMessage)
        {
            ZALDEFENInterface ZALDEFENInterfaceParam = BaseWindowParam.ZALDEFENInterface;

            if (BaseWindowParam.GetSelectedPrinterList().Count == 0)
            {
                if (ShowMessage == true)
                {
                    MessageBox.Show("No printer selected", "Information", MessageBoxButton.OK, MessageBoxImage.Stop);
                }

                return true;
            }

            return false;
        }

        public static Boolean OverwriteMessage()
        {
            if (MessageBox.Show("Do you want to overwrite the setting values ?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Asks only while the latch is set. Confirming clears the latch so later calls go ahead
        /// without asking. Declining leaves it set and returns false.
        /// </summary>
        public static Boolean OverwriteSettingValuesInformation(ref Boolean ImportXmlLatch)
        {
            if (ImportXmlLatch == true)
            {
                if (OverwriteMessage() == true)
                {
                    ImportXmlLatch = false;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Generate an encrypted string
        /// </summary>
        /// <param name="sourceString"></param>
        /// <returns></returns>
        public static string EncryptString(string sourceString)
        {
            // Key and IV come from a fixed password and salt, so the same text always encrypts to
            // the same output, and DecryptString must derive them the same way. With the default
            // 256-bit key and 128-bit block, 32 key bytes and 16 IV bytes are derived.
            var runDSetting = new RijndaelManaged();
            byte[] keyBytes = null, ivBytes = null;
            GenerateKeyFromPassword("PLACEHOLDER_KEY_PASSWORD", runDSetting.KeySize, out keyBytes, runDSetting.BlockSize, out ivBytes);

            runDSetting.Key = keyBytes;
            runDSetting.IV = ivBytes;

            // A null sourceString throws here.
            byte[] arrayToEncrypt = Encoding.UTF8.GetBytes(sourceString);

            var encryptor = runDSetting.CreateEncryptor();
            // The default PKCS7 padding rounds up to whole 16-byte blocks. 5 input bytes give 16
            // bytes and 24 Base64 characters; exactly 16 give 32 bytes and 44 characters.
            byte[] bytes = encryptor.TransformFinalBlock(arrayToEncrypt, 0, arrayToEncrypt.Length);
            encryptor.Dispose();
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Generate a decrypted string
        /// </summary>
        /// <param name="sourceString"></param>
        /// <returns></returns>
        public static string DecryptString(string sourceString)
        {
            var runDSetting = new RijndaelManaged();
            byte[] keyBytes = null, ivBytes = null;
            GenerateKeyFromPassword("PLACEHOLDER_KEY_PASSWORD", runDSetting.KeySize, out keyBytes, runDSetting.BlockSize, out ivBytes);

            runDSetting.Key = keyBytes;
            runDSetting.IV = ivBytes;

            try
            {
                byte[] arrayToDecrypt = Convert.FromBase64String(sourceString);
                var decryptor = runDSetting.CreateDecryptor();
                byte[] bytes = decryptor.TransformFinalBlock(arrayToDecrypt, 0, arrayToDecrypt.Length);

                decryptor.Dispose();
                return Encoding.UTF8.GetString(bytes);
            }
            catch (Exception)
            {
                // Any failure, such as bad Base64 or invalid padding, comes back as an empty
                // string, the same result as decrypting an encrypted empty string.
                return "";
            }
        }

        private static void GenerateKeyFromPassword(string password, int keySize, out byte[] key, int blockSize, out byte[] iv)
        {
            byte[] saltByteArray = Encoding.UTF8.GetBytes("PLACEHOLDER_SALT");
            var derivedPassword = new Rfc2898DeriveBytes(password, saltByteArray);
            // Password, salt and iteration count together fix the key and IV. Changing any of them
            // leaves values encrypted earlier unreadable here.
            derivedPassword.IterationCount = 1000; // Adjusting the IterationCount to 1000 is neccessary. 

            // Both reads continue one derived stream: the key takes the first keySize/8 bytes and
            // the IV the next blockSize/8, e.g. 256/8 = 32 then 128/8 = 16. Swapping the two calls
            // changes both values.
            key = derivedPassword.GetBytes(keySize / 8);
            iv = derivedPassword.GetBytes(blockSize / 8);
        }


        /// <summary>
        /// Rewrites the whole file from authList in the layout ImportAuthenticationXml reads.
        /// Always returns true; I/O errors surface as exceptions.
        /// </summary>
        public Boolean UpdateAuthenticationXml(List<AuthenticationId> authList)
        {
            // XmlTextWriter does not create folders. This call does nothing when the folder
            // already exists.
            Directory.CreateDirectory(mProgramDataPath);

            // A null encoding writes UTF-8 with no encoding attribute in the declaration.
            XmlTextWriter objXmlTextWriter = new XmlTextWriter(gTempAuthenticationXml, null);
            objXmlTextWriter.Formatting = Formatting.Indented;
            objXmlTextWriter.Indentation = 4;

            objXmlTextWriter.WriteStartDocument();

            objXmlTextWriter.WriteStartElement("Printers");

            for (int i = 0; i < authList.Count; i++)
            {
                objXmlTextWriter.WriteStartElement("Printer");

                // The attribute is closed when the Username element starts, so MAC has to come
                // before any child element.
                objXmlTextWriter.WriteStartAttribute("MAC");
                objXmlTextWriter.WriteValue(authList[i].MACAddress);

                objXmlTextWriter.WriteStartElement("Username");
                objXmlTextWriter.WriteValue(authList[i].UserName);
                objXmlTextWriter.WriteEndElement();

                objXmlTextWriter.WriteStartElement("Password");
                objXmlTextWriter.WriteValue(authList[i].Password);
                objXmlTextWriter.WriteEndElement();

                objXmlTextWriter.WriteEndElement();
            }

            // Also closes the still open Printers element.
            objXmlTextWriter.WriteEndDocument();

            objXmlTextWriter.Close();

            return true;
        }

        /// <summary>
        /// A missing or unreadable file gives an empty list. Each Printer needs a MAC attribute. If
        /// Username or Password occurs more than once the last one wins, and a missing one stays
        /// null.
        /// </summary>
        public List<AuthenticationId> ImportAuthenticationXml()
        {
            List<AuthenticationId> authList = new List<AuthenticationId>();

            XDocument MainDocument = ReadXml(gTempAuthenticationXml);
            if (MainDocument != null)
            {
                foreach (XElement PrinterElementItem in MainDocument.Element("Printers").Elements("Printer"))
                {
                    AuthenticationId authItem = new AuthenticationId();
                    authItem.MACAddress = PrinterElementItem.Attribute("MAC").Value.ToString();
                    foreach (XElement userValueNode in PrinterElementItem.Elements("Username"))
                    {
                        authItem.UserName = userValueNode.Value;
                    }

                    foreach (XElement passValueNode in PrinterElementItem.Elements("Password"))
                    {
                        authItem.Password = passValueNode.Value;
                    }

                    authList.Add(authItem);
                }
            }


            return authList;
        }

        /// <summary>
        /// Any load failure, including a missing file, returns null instead of throwing.
        /// </summary>
        private XDocument ReadXml(string Path)
        {
            XDocument MainDocument = null;

            try
            {
                MainDocument = XDocument.Load(Path);
            }
            catch (System.Exception)
            {
                return null;
            }

            return MainDocument;
        }

        public static Boolean IsEthernetSelectedInterface(BaseWindow BaseWindowParam)
        {
            BaseWindowParam = Application.Current.MainWindow as BaseWindow;
            ZALDEFENInterface ZALDEFENInterfaceParam = BaseWindowParam.ZALDEFENInterface;

            List<PrinterInformation> SelectedPrinterList = BaseWindowParam.GetSelectedPrinterList();

            // True only for exactly one selected printer on Ethernet; several printers give false
            // even if all are Ethernet.
            if (SelectedPrinterList.Count() == 1 && SelectedPrinterList[0].Interface == BaseWindowSystem.PrinterInterface.Ethernet)
            {
                // Is Ethernet interface, do nothing
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends the password only when exactly one Ethernet printer is selected. Any other
        /// selection returns true without sending.
        /// </summary>
        public static Boolean TcpAuthentication(BaseWindow BaseWindowParam, String AuthenticationPassword)
        {
            ZALDEFENInterface ZALDEFENInterfaceParam = BaseWindowParam.ZALDEFENInterface;

            // Process only when exactly one Ethernet printer is selected
            List<PrinterInformation> SelectedPrinterList = BaseWindowParam.GetSelectedPrinterList();

            if (SelectedPrinterList.Count() == 1 && SelectedPrinterList[0].Interface == BaseWindowSystem.PrinterInterface.Ethernet)
            {
                // Because password is Ascii
                Byte[] AsciiPassword = new Byte[AuthenticationPassword.Length];
                // ASCII is one byte per character, so the array matches the string length.
                // Characters outside ASCII are encoded as '?'.
                Encoding.ASCII.GetBytes(AuthenticationPassword, 0, AuthenticationPassword.Length, AsciiPassword, 0);

                // Layout is three header bytes, the password, then a 0x00 terminator. The 30-byte
                // buffer fits up to 26 password characters (3 + 26 + 1 = 30); a longer password
                // throws IndexOutOfRangeException.
                Byte[] Command = new Byte[30];
                // Starts at -1 because every write pre-increments. The final increment turns the
                // last index into a length, e.g. an 8-character password ends at index 11 and
                // sends 12 bytes.
                int CommandIndex = -1;

                Command[++CommandIndex] = 0x1d;
                Command[++CommandIndex] = 0x54;
                Command[++CommandIndex] = 0x05;

                foreach(Byte PasswordValue in AsciiPassword)
                {
                    Command[++CommandIndex] = PasswordValue;
                }

                Command[++CommandIndex] = 0x00;
                CommandIndex++;

                // CommandIndex is passed as the length, so the unused tail of the buffer is not
                // sent.
                if( SendData(BaseWindowParam, ref Command, CommandIndex) == false)
                {
                    MessageBox.Show("Authentication Failed", "Information", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return false;
                }
                else
                {
                    // Give the printer 3 sec to process the authentication password
                    Thread.Sleep(3000);
                }
            }
            return true;
        }

        /// <summary>
        /// Only PingException is caught and counts as unreachable. Ping.Send throws
        /// ArgumentNullException for a null or empty name, and that is not caught.
        /// </summary>
        public static Boolean PingHost(string nameOrAddress)
        {
            Boolean pingable = false;
            Ping pinger = null;

            try
            {
                pinger = new Ping();
                PingReply reply = pinger.Send(nameOrAddress);
                pingable = reply.Status == IPStatus.Success;
            }
            catch (PingException)
            {
                // Discard PingExceptions and return false;
            }
            finally
            {
                if (pinger != null)
                {
                    pinger.Dispose();
                }
            }

            return pingable;
        }

        /// <summary>
        /// Waits while the host still answers ping, taken as the printer not yet restarting, for
        /// at most MaxSeconds seconds.
        /// </summary>
        public static void WaitWhilePingAnswered(string nameOrAddress, int MaxSeconds)
        {
            // Stops at the first failed ping or after MaxSeconds rounds. Each ping's own wait adds
            // to the 1-second sleep, so the total can exceed MaxSeconds. Zero or a negative value
            // returns without pinging.
            for (int second = 0; second < MaxSeconds && PingHost(nameOrAddress); second++)
            {
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Needs a non-empty selection. An Ethernet printer that cannot be initialised, or that
        /// answers 0x01, counts as not back yet and gives true. Non-Ethernet printers always give
        /// false.
        /// </summary>
        public static Boolean IsNeedTakeCareDhcpModeInRebootCase(BaseWindow BaseWindowParam)
        {
            ZALDEFENInterface ZALDEFENInterfaceParam = BaseWindowParam.ZALDEFENInterface;
            List<PrinterInformation> SelectedPrinterList = BaseWindowParam.GetSelectedPrinterList();

            if (SelectedPrinterList[0].Interface == BaseWindowSystem.PrinterInterface.Ethernet)
            {
                if (SelectedPrinterList[0].InitAsXXXX(ZALDEFENInterfaceParam) != 0)
                {
                    ZALDEFENInterfaceParam.Fini();
                    NeedWaitDhcpConnection = true;
                    return true;
                }

                Byte[] sentCommand = new Byte[] { 0x1F, 0x12, 0x81 };  // It'll response the ErrorFlag
                Byte[] receivedResponse = new Byte[1];

                ZALDEFENInterfaceParam.OpenPort(200);
                ZALDEFENInterfaceParam.SendPort(sentCommand, 3, 300);
                // Only a reply byte of 0x01 counts as not back; any other value, including the
                // buffer's initial 0, counts as back.
                ZALDEFENInterfaceParam.ReceivePort(ref receivedResponse, 300);
                ZALDEFENInterfaceParam.ClosePort();

                ZALDEFENInterfaceParam.Fini();

                // receivedResponse = 1, printer not back yet
                if (receivedResponse[0] == 0x01)
                {
                    NeedWaitDhcpConnection = true;
                    return true;
                }
            }

            NeedWaitDhcpConnection = false;
            return false;
        }

        

        /// <summary>
        /// Picks one of four embedded test prints from two one-byte queries, paper width first and
        /// then the 0x4B query. If the printer cannot be initialised, the 80 mm file with logo is
        /// used. Needs a non-empty selection.
        /// </summary>
        public string GetTestPrintFile(BaseWindow BaseWindowParam)
        {
            ZALDEFENInterface ZALDEFENInterfaceParam = BaseWindowParam.ZALDEFENInterface;
            List<PrinterInformation> SelectedPrinterList = BaseWindowParam.GetSelectedPrinterList();

            if (SelectedPrinterList[0].InitAsXXXX(ZALDEFENInterfaceParam) != 0)
            {
                ZALDEFENInterfaceParam.Fini();
                return ("TestPrint80mm.prn");
            }

            // The same buffer serves both queries; only the third byte changes before the second
            // one.
            Byte[] Command = new Byte[] { 0x1F, 0x12, 0x32 };
            Byte[] Response = new Byte[1];

            if (SelectedPrinterList[0].Interface == BaseWindowSystem.PrinterInterface.Serial)
            {
                // Serial printers use a single Transfer call. Other interfaces open, send, receive
                // and close the port themselves.
                ZALDEFENInterfaceParam.Transfer(TransferType.SerialAll, Command, 3, ref Response, 200);
            }
            else
            {
                ZALDEFENInterfaceParam.OpenPort(200);
                ZALDEFENInterfaceParam.SendPort(Command, 3, 300);
                ZALDEFENInterfaceParam.ReceivePort(ref Response, 300);
                ZALDEFENInterfaceParam.ClosePort();
            }

            // Taken from the first reply now, because the second query overwrites Response.
            Boolean Printer80mm = false;

            // Response == 0x00, 80mm
            if (Response[0] == 0x00)
            {
                // Support 80mm
                Printer80mm = true;
            }

            // Check if paper cutter installed
            Command[2] = 0x4B;

            if (SelectedPrinterList[0].Interface == BaseWindowSystem.PrinterInterface.Serial)
            {
                ZALDEFENInterfaceParam.Transfer(TransferType.SerialAll, Command, 3, ref Response, 200);
            }
            else
            {
                ZALDEFENInterfaceParam.OpenPort(200);
                ZALDEFENInterfaceParam.SendPort(Command, 3, 300);
                ZALDEFENInterfaceParam.ReceivePort(ref Response, 300);
                ZALDEFENInterfaceParam.ClosePort();
            }

            ZALDEFENInterfaceParam.Fini();

            // Response == 0x01, no logo
            if (Response[0] == 0x01)
            {
                // Any first reply other than 0x00 counts as 58 mm.
                if (Printer80mm == false)
                {
                    return ("TestPrint58mmNoLogo.prn");
                }
                else
                {
                    return ("TestPrint80mmNoLogo.prn");
                }
            }
            else
            {
                if (Printer80mm == false)
                {
                    return ("TestPrint58mm.prn");
                }
                else
                {
                    return ("TestPrint80mm.prn");
                }
            }
        }

        /// <summary>
        /// Returns the whole stored entry (name;value), not just the value. The zero-based index
        /// counts across every category whose name matches case-insensitively. An index out of
        /// range gives an empty string.
        /// </summary>
        public String GetSettingContent(PrinterSettings PrinterSettingsParam, String CategoryParam, int SettingIndexParam)
        {
            int SettingItemIndex = 0;

            foreach (String CategoriyItem in PrinterSettingsParam.Category)
            {
                if (String.Compare(CategoriyItem, CategoryParam, true) == 0)
                {
                    foreach (String SettingItem in PrinterSettingsParam.Setting[CategoriyItem])
                    {
                        String[] SplittedSetting = SettingItem.Split(';');
                        if (SettingIndexParam == SettingItemIndex)
                        {
                            return SettingItem;
                        }

                        SettingItemIndex++;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Zero-based position of the first entry whose name part matches case-insensitively,
        /// counted across every matching category so that it pairs with GetSettingContent. Returns
        /// -1 when absent.
        /// </summary>
        public int GetSettingIndex(PrinterSettings PrinterSettingsParam, String CategoryParam, String SettingNameParam)
        {
            int SettingItemIndex = 0;

            foreach (String CategoriyItem in PrinterSettingsParam.Category)
            {
                if (String.Compare(CategoriyItem, CategoryParam, true) == 0)
                {
                    foreach (String SettingItem in PrinterSettingsParam.Setting[CategoriyItem])
                    {
                        String[] SplittedSetting = SettingItem.Split(';');

                        if (String.Compare(SplittedSetting[0], SettingNameParam, true) == 0)
                        {
                            return SettingItemIndex;
                        }

                        SettingItemIndex++;
                    }
                }
            }

            // Setting name not found
            return -1;
        }

        /// <summary>
        /// Probes Ethernet and USB printers by initialising and opening the port, then releases it
        /// again. Any non-zero result shows a message and returns false. Other interfaces are not
        /// probed and return true. Needs a non-empty selection.
        /// </summary>
        public static Boolean ConnectionChecking(BaseWindow BaseWindowParam)
        {
            List<PrinterInformation> SelectedPrinterList = BaseWindowParam.GetSelectedPrinterList();
            ZALDEFENInterface ZALDEFENInterfaceParam = BaseWindowParam.ZALDEFENInterface;

            if (SelectedPrinterList[0].Interface == BaseWindowSystem.PrinterInterface.Ethernet)
            {
                int IpAddress = ZALDEFENInterfaceParam.InitAsEthernet(SelectedPrinterList[0].EthernetInterface.EthernetInformation.IPAddress, SelectedPrinterList[0].EthernetInterface.TCPNumber, SelectedPrinterList[0].EthernetInterface.UDPNumber);

                if (IpAddress != 0)
                {
                    MessageBox.Show("Error Connection", "Information", MessageBoxButton.OK, MessageBoxImage.Stop);
                    ZALDEFENInterfaceParam.Fini();
                    return false;
                }
                else
                {
                    if (ZALDEFENInterfaceParam.OpenPort(100) != 0)
                    {
                        MessageBox.Show("Error Connection", "Information", MessageBoxButton.OK, MessageBoxImage.Stop);
                        ZALDEFENInterfaceParam.Fini();
                        return false;
                    }
                    else
                    {
                        ZALDEFENInterfaceParam.ClosePort();
                        ZALDEFENInterfaceParam.Fini();
                    }
                }
            }
            else if (SelectedPrinterList[0].Interface == BaseWindowSystem.PrinterInterface.USB)
            {
                int UsbSerial = ZALDEFENInterfaceParam.InitAsUsb(SelectedPrinterList[0].UsbInterface.UsbInformation.FullAddress);

                if (UsbSerial != 0)
                {
                    MessageBox.Show("Error Connection", "Information", MessageBoxButton.OK, MessageBoxImage.Stop);
                    ZALDEFENInterfaceParam.Fini();
                    return false;
                }
                else
                {
                    if (ZALDEFENInterfaceParam.OpenPort(100) != 0)
                    {
                        MessageBox.Show("Error Connection", "Information", MessageBoxButton.OK, MessageBoxImage.Stop);
                        ZALDEFENInterfaceParam.Fini();
                        return false;
                    }
                    else
                    {
                        ZALDEFENInterfaceParam.ClosePort();
                        ZALDEFENInterfaceParam.Fini();
                    }
                }
            }
            else
            {
                return true;
            }

            return true;
        }

        /// <summary>
        /// Amy must carry PrinterModel2 and Clara PrinterModel1, compared case-insensitively; other
        /// types and an empty selection pass. Gives the same result as
        /// IsSelectedPrinterModelSameWithImportedXmlPrinterModel, because argument order does not
        /// matter for equality.
        /// </summary>
        public Boolean IsImportedXmlPrinterModelPrinterModelSameWithSelectedPrinter(BaseWindow BsWindow, String PrinterModel)
        {
            List<PrinterInformation> SelectedPrinterList = BsWindow.GetSelectedPrinterList();

            if (SelectedPrinterList.Count > 0)
            {
                if (SelectedPrinterList[0].Type == BaseWindowSystem.PrinterType.Amy)
                {
                    if (String.Compare(CommonFunction.PrinterModel2, PrinterModel, true) != 0)
                    {
                        return false;
                    }
                }
                else if (SelectedPrinterList[0].Type == BaseWindowSystem.PrinterType.Clara)
                {
                    if (String.Compare(CommonFunction.PrinterModel1, PrinterModel, true) != 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public Boolean IsSelectedPrinterModelSameWithImportedXmlPrinterModel(BaseWindow BsWindow, String PrinterModel)
        {
            List<PrinterInformation> SelectedPrinterList = BsWindow.GetSelectedPrinterList();

            if (SelectedPrinterList.Count > 0)
            {
                if (SelectedPrinterList[0].Type == BaseWindowSystem.PrinterType.Amy)
                {
                    if (String.Compare(PrinterModel, CommonFunction.PrinterModel2, true) != 0)
                    {
                        return false;
                    }
                }
                else if (SelectedPrinterList[0].Type == BaseWindowSystem.PrinterType.Clara)
                {
                    if (String.Compare(PrinterModel, CommonFunction.PrinterModel1, true) != 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Exact, case-sensitive match, unlike the model checks above: "trst-p1x" passes those but
        /// fails here.
        /// </summary>
        public Boolean IsPrinterModelAllowed(String PrinterModel)
        {
            if (PrinterModel == CommonFunction.PrinterModel1 || PrinterModel == CommonFunction.PrinterModel2)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends to each selected printer in turn and stops at the first failure, by which point
        /// earlier printers have already received the command. Only a failed InitAsXXXX or an
        /// exception counts as failure. An empty selection returns true.
        /// </summary>
        public static Boolean SendData(BaseWindow ParentBaseWindow, ref Byte[] Command, int CommandLength)
        {
            ZALDEFENInterface ZALDEFENInterfaceParam = ParentBaseWindow.ZALDEFENInterface;
            List<PrinterInformation> SelectedPrinterList = ParentBaseWindow.GetSelectedPrinterList();

            foreach (PrinterInformation PrinterItem in SelectedPrinterList)
            {
                try
                {
                    if (PrinterItem.InitAsXXXX(ZALDEFENInterfaceParam) != 0)
                    {
                        ZALDEFENInterfaceParam.Fini();
                        MessageBox.Show("Initialization Failed", "Information", MessageBoxButton.OK, MessageBoxImage.Stop);
                        return false;
                    }

                    ZALDEFENInterfaceParam.OpenPort(200);
                    ZALDEFENInterfaceParam.SendPort(Command, (UInt32)CommandLength, 1000);
                    ZALDEFENInterfaceParam.ClosePort();
                    ZALDEFENInterfaceParam.Fini();
                }
                catch
                {
                    if (SelectedPrinterList.Count > 0)
                    {
                        MessageBox.Show(string.Format("Transfer Failed"), "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                    }

                    ZALDEFENInterfaceParam.Fini();

                    return false;
                }
            }

            return true;
        }

        public static void DisableCloseButton(BaseWindow BaseWindowItem, Boolean IsDisable)
        {
            System.Windows.Interop.WindowInteropHelper windowInteropHelper = new System.Windows.Interop.WindowInteropHelper(BaseWindowItem);
            // 0xF060 is SC_CLOSE and flag 0 is MF_BYCOMMAND, so the Close item is removed by
            // command ID. The handle stays zero until the window has a native window, so this must
            // run after it is shown.
            RemoveMenu(GetSystemMenu(windowInteropHelper.Handle, IsDisable), 0xF060, 0x00000000);
        }

        /// <summary>
        /// Any leftover file is deleted first because FileMode.CreateNew throws if the file exists.
        /// PrintFile must name a resource embedded under SoldaTix.TestPrint.
        /// </summary>
        private void ExtractTestPrintFileFromAssembly(String PrintFile)
        {
            String TempXmlFile = CommonFunction.TempXml;

            if (File.Exists(TempXmlFile) == true)
            {
                File.Delete(TempXmlFile);
            }

            Stream input = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("SoldaTix.TestPrint." + PrintFile);
            FileStream output = File.Open(TempXmlFile, FileMode.CreateNew);
            CopyStream(input, output);
            input.Dispose();
            output.Dispose();
        }

        public String GetPrintingInformation()
        {
            // Printing information
            var AssemblyTitle = ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute))).Title;
            var AssemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // The slashes in the pattern become the current culture's date separator. The trailing
            // line feed is copied as is.
            var CurrentDate = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss \n");

            return CurrentDate + AssemblyTitle + "\nV" + AssemblyVersion + "\n\n\n\n\n\n"; // \n feed 6 line
        }

        public Boolean GetTestPrintData(ref Byte[] Command, String PrintFile)
        {
            ExtractTestPrintFileFromAssembly(PrintFile);
            // The temp file is read whole and then removed, so it exists only during this call.
            Command = System.IO.File.ReadAllBytes(CommonFunction.TempXml);

            if (File.Exists(CommonFunction.TempXml) == true)
            {
                File.Delete(CommonFunction.TempXml);
            }
            else
            {
                return false;
            }

            return true;
        }
    }
}
