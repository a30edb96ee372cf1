using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using ValviRia;
using System.Windows.Media;
using System.Windows;

using BaseWindowSystem.WindowComponents;

namespace BaseWindowSystem
{
    public class ZALDEFENCommon
    {
        /// <summary>
        /// Shared static brushes. Any code that changes one of these changes it for every user,
        /// since they are not frozen.
        /// </summary>
        public static SolidColorBrush RedBrush { get; } = new SolidColorBrush(Colors.Red);
        public static SolidColorBrush BlackBrush { get; } = new SolidColorBrush(Colors.Black);
        public static SolidColorBrush WhiteBrush { get; } = new SolidColorBrush(Colors.White);
        public static SolidColorBrush GrayBrush { get; } = new SolidColorBrush(Colors.Gray);
        public static SolidColorBrush BaseWindowBlue { get; } = new SolidColorBrush(Color.FromRgb(30, 136, 168));
        public static SolidColorBrush ListEnableBrush { get; } = new SolidColorBrush(Color.FromRgb(236, 236, 236));
        public static SolidColorBrush ListDisableBrush { get; } = new SolidColorBrush(Color.FromRgb(187, 187, 187));

        /// <summary>
        /// Both bounds are inclusive: IsWithInRange(1, 5, 5) is true.
        /// </summary>
        public static bool IsWithInRange(int Min, int Target, int Max)
        {
            return (Min <= Target) && (Target <= Max) ? true : false;
        }

        /// <summary>
        /// Text that does not parse as an int, including null or empty, counts as out of range
        /// instead of throwing.
        /// </summary>
        public static bool IsWithInRange(int Min, String Target, int Max)
        {
            int Number = 0;

            if (!int.TryParse(Target, out Number)) return false;

            return ZALDEFENCommon.IsWithInRange(Min, Number, Max);
        }

        public static bool IsWithInRange(double Min, double Target, double Max)
        {
            return (Min <= Target) && (Target <= Max) ? true : false;
        }

        /// <summary>
        /// double.TryParse uses the current culture, so "1.5" may be rejected where the decimal
        /// separator is a comma.
        /// </summary>
        public static bool IsWithInRange(double Min, string Target, double Max)
        {
            double Number = 0.0;

            if (!double.TryParse(Target, out Number)) return false;

            return ZALDEFENCommon.IsWithInRange(Min, Number, Max);
        }

        public static bool IsIpAddress(string Address)
        {
            try
            {
                return Regex.IsMatch(Address, @"^(([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Ids run from 0 in the order of the supported Interface elements. Unknown types are
        /// skipped without using an Id. Each new PrinterInformation talks to its printer right
        /// away, so this call blocks on device I/O. A missing required attribute or bad number
        /// throws out of the whole parse.
        /// </summary>
        public static List<PrinterInformation> ParseInterfacesXML(XElement IntefacesElement, ZALDEFENInterface ZaldefenIf)
        {
            int Id = 0;
            List<PrinterInformation> Result = new List<PrinterInformation>();

            foreach (var item in IntefacesElement.Elements("Interface"))
            {
                if (item.Attribute("type").Value.Equals("USB"))
                {
                    string FullAddress = item.Attribute("serial") != null ? item.Attribute("serial").Value : null;
                    string PrinterSerialNumber = item.Attribute("printerSerialNumber") != null ? item.Attribute("printerSerialNumber").Value : null;
                    // The pid attribute is hex without a "0x" prefix. For example, "A000" gives
                    // 40960.
                    UsbInterfaceInformation UsbIfInfo = new UsbInterfaceInformation(ZaldefenIf.GetUsbDevice(BaseWindow.ZALDEFENVendorId, int.Parse(item.Attribute("pid").Value, System.Globalization.NumberStyles.HexNumber), FullAddress, PrinterSerialNumber));
                    Result.Add(new PrinterInformation(UsbIfInfo, Id++, ZaldefenIf));
                }

                else if (item.Attribute("type").Value.Equals("LAN"))
                {
                    int udpNumber;
                    // A missing udp attribute throws here before TryParse runs. Only a present but
                    // non-numeric value becomes -1.
                    if (!int.TryParse(item.Attribute("udp").Value, out udpNumber)) udpNumber = -1;

                    EthernetInterfaceInformation EthernetIfInfo = new EthernetInterfaceInformation(ZaldefenIf.GetEthernetDevice(item.Attribute("ip").Value), int.Parse(item.Attribute("tcp").Value), udpNumber, (item.Attribute("authPassword") != null) ? item.Attribute("authPassword").Value : "");
                    Result.Add(new PrinterInformation(EthernetIfInfo, Id++, ZaldefenIf));
                }

                else if (item.Attribute("type").Value.Equals("COM"))
                {
                    // Enum.ToObject does not check the number, so a baud rate or data-bit count
                    // outside the enum is kept as a raw value.
                    BaudRate BondRate = (BaudRate)Enum.ToObject(typeof(BaudRate), int.Parse(item.Attribute("baudrate").Value));
                    DataBits Databits = (DataBits)Enum.ToObject(typeof(DataBits), int.Parse(item.Attribute("dataBits").Value));
                    // Any parity text other than None, Odd, Even or Mark, including wrong casing,
                    // falls through to Space.
                    System.IO.Ports.Parity Parity = item.Attribute("parity").Value.Equals(System.IO.Ports.Parity.None.ToString()) ? System.IO.Ports.Parity.None :
                                                    item.Attribute("parity").Value.Equals(System.IO.Ports.Parity.Odd.ToString()) ? System.IO.Ports.Parity.Odd :
                                                    item.Attribute("parity").Value.Equals(System.IO.Ports.Parity.Even.ToString()) ? System.IO.Ports.Parity.Even :
                                                    item.Attribute("parity").Value.Equals(System.IO.Ports.Parity.Mark.ToString()) ? System.IO.Ports.Parity.Mark :
                                                    System.IO.Ports.Parity.Space;
                    // StopBits is read by its numeric value: 0 None, 1 One, 2 Two, 3 OnePointFive.
                    System.IO.Ports.StopBits StopBits = (System.IO.Ports.StopBits)Enum.ToObject(typeof(System.IO.Ports.StopBits), int.Parse(item.Attribute("stopBits").Value));
                    // Any flow-control text other than the first three names becomes
                    // RequestToSendXOnXOff.
                    System.IO.Ports.Handshake FlowControl = item.Attribute("flowControl").Value.Equals(System.IO.Ports.Handshake.None.ToString()) ? System.IO.Ports.Handshake.None :
                                                            item.Attribute("flowControl").Value.Equals(System.IO.Ports.Handshake.XOnXOff.ToString()) ? System.IO.Ports.Handshake.XOnXOff :
                                                            item.Attribute("flowControl").Value.Equals(System.IO.Ports.Handshake.RequestToSend.ToString()) ? System.IO.Ports.Handshake.RequestToSend :
                                                            System.IO.Ports.Handshake.RequestToSendXOnXOff;

                    SerialInterfaceInformation SerialIfInfo = new SerialInterfaceInformation(item.Attribute("port").Value, BondRate, Databits, Parity, StopBits, FlowControl);
                    Result.Add(new PrinterInformation(SerialIfInfo, Id++, ZaldefenIf));
                }
            }

            return Result;
        }

        /// <summary>
        /// Falls back to the key itself when there is no dictionary or no entry, so an untranslated
        /// text still shows its key.
        /// </summary>
        public static string Msg(string Key, Dictionary<string, string> TranslateDictionary = null)
        {
            if (null == TranslateDictionary) return Key;
            if (TranslateDictionary.ContainsKey(Key)) return TranslateDictionary[Key];
            else return Key;
        }

        /// <summary>
        /// Opens a modal list or text editor chosen by the setting's type, using the same ranges as
        /// the parser. It returns the dialog's Setting after the dialog closes. It returns null
        /// when the type is missing or outside 0-19.
        /// </summary>
        public static Dictionary<string, string> ShowSubXXXWindow(Window ParentWindow, Dictionary<string, string> Setting, SolidColorBrush OKBtnBGColor, Dictionary<string, string> TranslateDictionary = null)
        {
            Dictionary<string, string> resetSetting;

            if (Setting.ContainsKey("type") && Regex.IsMatch(Setting["type"], "^([0-9]|1[0-9])$"))
            {
                if (Regex.IsMatch(Setting["type"], "^1[0-9]$"))
                {
                    SubTextInputWindow TextInputWindow = new SubTextInputWindow(Setting, OKBtnBGColor, TranslateDictionary);
                    TextInputWindow.Owner = ParentWindow;
                    TextInputWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    TextInputWindow.ShowDialog();

                    resetSetting = TextInputWindow.Setting;

                }
                else if (Regex.IsMatch(Setting["type"], "^[0-9]$"))
                {
                    SubListInputWindow ListInputWindow = new SubListInputWindow(Setting, OKBtnBGColor, TranslateDictionary);
                    ListInputWindow.Owner = ParentWindow;
                    ListInputWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    ListInputWindow.ShowDialog();

                    resetSetting = ListInputWindow.Setting;
                }
                else return null;
            }
            else return null;

            return resetSetting;
        }

        /// <summary>
        /// A malformed String element stops the loop, but entries read before it are kept. Later
        /// duplicate names overwrite earlier ones.
        /// </summary>
        public static Dictionary<string, string> ParseTranslateXML(XElement TranslateElement)
        {
            Dictionary<string, string> TranslateDictionary = new Dictionary<string, string>();
            try
            {
                foreach (var item in TranslateElement.Elements("String"))
                {
                    TranslateDictionary[item.Attribute("name").Value.ToString()] = item.Attribute("value").Value.ToString();
                }
            }
            catch (Exception) { }

            return TranslateDictionary;
        }
    }
}
