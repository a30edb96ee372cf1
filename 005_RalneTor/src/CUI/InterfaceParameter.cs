using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;

namespace RalneTor.CUI
{
    /// <summary>
    /// Holds the connection settings chosen for one printer; the field defaults are what gets
    /// written when the matching argument is not given.
    /// </summary>
    class InterfaceParameter
    {
        #region Enum

        /// <summary>
        /// Selects which attribute set UpdateInterfaceXMLFile writes; USB is the default set by the
        /// constructor.
        /// </summary>
        public enum InterfaceType
        {
            USB_TYPE = 0,
            ETHERNET_TYPE,
            RS232C_TYPE,
        }

        // Value of array
        public enum EthernetIFArgs
        {
            IPAddress = 0,
            AuthPassword = 1,
            TCPPort = 2,
            UDPPort = 3,
        }

        // Value of array
        public enum SerialIFArgs
        {
            ComPort = 0,
            BaudRate = 1,
            DataBit = 2,
            Parity = 3,
            StopBit = 4,
            FlowControl = 5,
        }

        #endregion
        #region Property Member

        public InterfaceType Type;
        /// <summary>
        /// Empty by default, so a USB entry written without a serial gets an empty "serial"
        /// attribute rather than none.
        /// </summary>
        public String USBSerialNumber = "";
        public String PrinterSerialNumber = "";

        // Ethernet
        public String IpAddress = "192.168.1.99";
        public String TCP = "9100";
        public String UDP = "3000";
        public String AuthPassword = "admin";

        // Serial
        public String Com = "COM1";
        public String BaudRate = "19200";
        public String DataBits = "8";
        public String Parity = "None";
        public String StopBits = "1";
        public String FlowControl = "None";

        #endregion
        #region PInnvoke Constructor

        public InterfaceParameter() { Type = InterfaceType.USB_TYPE; }

        #endregion
        #region Child Class

        public class EthernetParameterVerifier
        {
            #region Public Static Method

            public static String[] RetrieveEthernetParameters(String Argument)
            {
                String[] EthernetParameter = null;
                try
                {
                    EthernetParameter = Argument.Split(':');
                    if (EthernetParameter.Length < 2) return null;
                }
                catch { return null; }

                return EthernetParameter;
            }


            public static Boolean VerifyIpAddressFormat(String IpString)
            {
                byte TempForParsing;

                // Snippet 1: void parameter verifier
                if (String.IsNullOrWhiteSpace(IpString)) return false;

                // Snippet 2: IP Address format verifier by LINQ
                string[] splitValues = IpString.Split('.');
                if (splitValues.Length != 4) return false;

                return splitValues.All(r => byte.TryParse(r, out TempForParsing));
            }

            /// <summary>
            /// Digits only, so a sign or a space is rejected; an empty string passes the digit
            /// check but Convert.ToInt32 then throws and the catch returns false. A value above int
            /// range also throws and is rejected.
            /// </summary>
            public static Boolean VerifyTCPPortNumberFormat(String PortNumber)
            {
                try
                {
                    // Verify whether digits only compose port number string
                    if (IsDigitsOnly(PortNumber) == false) return false;

                    // Port number check
                    if (Convert.ToInt32(PortNumber) < 0 || Convert.ToInt32(PortNumber) > 0xFFFF) return false;
                }
                catch { return false; }

                return true;
            }

            /// <summary>
            /// Accepts 4 to 16 characters of any kind; a null password throws on Length and is
            /// rejected by the catch.
            /// </summary>
            public static Boolean VerifyAuthPasswordFormat(String Password)
            {
                try
                {
                    if (Password.Length < 4 || Password.Length > 16) return false;
                }
                catch { return false; }

                return true;
            }

            /// <summary>
            /// Same rules as the TCP check; the lower bound is -1 here, but a minus sign never gets
            /// past the digit check, so 0 is the smallest accepted value.
            /// </summary>
            public static Boolean VerifyUDPPortNumberFormat(String PortNumber)
            {
                try
                {
                    // Verify whether digits only compose port number string
                    if (IsDigitsOnly(PortNumber) == false) return false;

                    // Port number check
                    if (Convert.ToInt32(PortNumber) < -1 || Convert.ToInt32(PortNumber) > 0xFFFF) return false;
                }
                catch { return false; }

                return true;
            }

            #endregion
            #region Private Static Method

            /// <summary>
            /// A null string throws in the foreach; every caller wraps this in a try.
            /// </summary>
            private static Boolean IsDigitsOnly(String Str)
            {
                foreach (char c in Str) if (c < '0' || c > '9') return false;
                return true;
            }

            #endregion
        }

        public class SerialParameterVerifier
        {
            #region Constant Value Member

            // Supported Character definition
            private static String[] SupportedBaudRate = { "9600", "19200", "38400", "57600", "115200" };
            private static String[] SupportedDataBit = { "7", "8" };
            /// <summary>
            /// Parity and flow control are compared ignoring case, unlike the numeric lists.
            /// </summary>
            private static String[] SupportedParityBit = { "None", "Odd", "Even" };
            private static String[] SupportedStopBit = { "1", "2" };
            private static String[] SupportedFlowControl = { "None", "XonXoff", "DtrDsr" };

            #endregion
            #region Public Static Method

            /// <summary>
            /// Expects "COMn:baud,data,parity,stop,flow" and returns six items in SerialIFArgs
            /// order, or null when there is no ':' or the count is not six. For example,
            /// "COM3:9600,8,None,1,None" gives ["COM3","9600","8","None","1","None"]. A null
            /// argument throws here instead of returning null.
            /// </summary>
            public static String[] RetrieveSerialParameters(String Argument)
            {
                String[] SerialParameter = null;

                // COMXX:2400,7,Even,1,XonXoff,None
                if (!Argument.Contains(":")) return null;
                List<String> SerialParameterList = Argument.Split(':').ToList();
                List<String> OptionParameterList = SerialParameterList[ 1 ].Split( ',' ).ToList();
                // Only the part after the first ':' is treated as options; any further
                // colon-separated parts stay after the port and make the count wrong, so null is
                // returned.
                SerialParameterList.RemoveAt( 1 );

                var TotalSerialArgs = new List<String>();
                TotalSerialArgs.InsertRange( 0,                     SerialParameterList );
                TotalSerialArgs.InsertRange( SerialParameterList.Count, OptionParameterList );
                SerialParameter = TotalSerialArgs.ToArray();
                if(SerialParameter.Length != 6) return null;

                return SerialParameter;
            }


            /// <summary>
            /// Accepts "com" in any case followed by 1 to 255, so "COM1" and "com255" pass and
            /// "COM0" fails. Strings shorter than three characters throw in Substring and are
            /// rejected.
            /// </summary>
            public static Boolean VerifyComPortFormat(String ComPort)
            {
                try
                {
                    // Snippet 1: Whether receiving string is formatted as "COMXX"?
                    if (ComPort.Substring(0, 3).Equals("com", StringComparison.OrdinalIgnoreCase) == false) return false;

                    String Port = ComPort.Substring(3);

                    // Snippet 2: Verify whether digits only compose port number string
                    if (IsDigitsOnly(Port) == false) return false;

                    // Port number check
                    if (Convert.ToInt32(Port) < 1 || Convert.ToInt32(Port) > 0xFF) return false;
                }
                catch { return false; }

                return true;
            }


            public static Boolean VerifyBaudRateFormat(String BaudRate)
            {
                try
                {
                    // Supported BaudRate is same of Solvimex's configration utillity
                    // (9600, 19200, 38400, 57600, 115200)
                    if (SupportedBaudRate.Contains(BaudRate) == false) return false;
                }
                catch { return false; }

                return true;
            }


            public static Boolean VerifyDataBitFormat(String DataBit)
            {
                try
                {
                    // Supported DataBit is same of Solvimex's configration utillity
                    // (7, 8)                    
                    if (SupportedDataBit.Contains(DataBit) == false) return false;
                }
                catch { return false; }

                return true;
            }


            public static Boolean VerifyStopBitFormat(String StopBit)
            {
                try
                {
                    // Supported StopBit is same of Solvimex's configration utillity
                    // (1, 2)
                    if (SupportedStopBit.Contains(StopBit) == false) return false;
                }
                catch { return false; }

                return true;
            }


            public static Boolean VerifyParityBitFormat(String Parity)
            {
                try
                {
                    // Supported Parity is same of Solvimex's configration utillity
                    // (None, Odd, Even)
                    if (SupportedParityBit.Contains(Parity, StringComparer.OrdinalIgnoreCase) == false) return false;
                }
                catch { return false; }

                return true;
            }


            public static Boolean VerifyFlowControlFormat(String FlowControl)
            {
                try
                {
                    // Supported FlowControl is same of Solvimex's configration utillity
                    // (None, XonXoff, DtrDsr)
                    if (SupportedFlowControl.Contains(FlowControl, StringComparer.OrdinalIgnoreCase) == false) return false;
                }
                catch { return false; }

                return true;
            }

            #endregion
            #region Private Static Method

            private static Boolean IsDigitsOnly(String Str)
            {
                foreach (char c in Str) if (c < '0' || c > '9') return false;
                return true;
            }

            #endregion
        }

        #endregion
    }
}
