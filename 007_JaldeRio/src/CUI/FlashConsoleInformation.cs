using BaseWindowSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using EvveNex;
using ValviRia;
using JaldeRio.FirmwareDownload;
using JaldeRio.ImageDownload;

namespace JaldeRio.CUI
{
    /// <summary>
    /// Turns one settings XML document into the target printers plus either a firmware list or a
    /// logo job list, chosen by the root "name" attribute.
    /// </summary>
    class FlashConsoleInformation
    {
        private ZALDEFENInterface mZaldefenIf;
        private FirmwareDownload.Limitation mFWLimitation;

        /// <summary>
        /// Firmware Download / Logo Download
        /// </summary>
        public DownloadType DLType { get; set; }

        /// <summary>
        /// There would be 1 interface defined. There would be multiple device IDs related to the interface.
        /// E.g. Model1 means use RS or USBVCOM to download firmware to Model1
        ///      TCP/IP Printer_IP1 and Printer_IP2 means use TCP/IP to download firmware to the two FuturePRINTs
        ///      
        /// Printer Address, ZALDEFEN TCP/IP Port => PrinterInformation
        /// Printer Address, ZALDEFEN USB Port => PrinterInformation
        /// Printer Address, ZALDEFEN Serial Port => PrinterInformation
        /// </summary>
        public List<PrinterInformation> PrinterList { get; set; }

        /// <summary>
        /// This value is only used while doing Logo Download
        /// The defined file type would be download logo, print logo, delete downloaded logo
        /// </summary>
        public List<ParameterOption> LogoDownloadList { get; set; }

        /// <summary>
        /// This value is only used while doing firmware download
        /// The defined file type would be RAMLoader.hex, Mainframe.Tag.hex, SBCS.Tag.hex
        /// </summary>
        public List<FirmwareInformation> FirmwareDownloadList { get; set; }

        /// <summary>
        /// FUlashConsole.exe preprocessor
        /// </summary>
        /// <param name="ZaldefenIf"></param>
        public FlashConsoleInformation(ZALDEFENInterface ZaldefenIf, ZALDEFENLog Log)
        {
            mZaldefenIf = ZaldefenIf;
            mFWLimitation = new FirmwareDownload.Limitation(Log);

            PrinterList = new List<PrinterInformation>();
            LogoDownloadList = new List<ParameterOption>();
            FirmwareDownloadList = new List<FirmwareInformation>();
        }

        /// <summary>
        /// Preconditions: the root element must be "Application" with a "name" attribute, or a
        /// NullReferenceException is thrown. ExecParam is always replaced, so values passed in are
        /// ignored.
        /// </summary>
        public void Parse(string FilePath, ref ExecutionParameter ExecParam)
        {
            XElement root = XDocument.Load(FilePath).Element("Application");

            // Only the exact names FWDownload and LogoDownload pass; anything else, including a
            // different letter case, stops the parse before any child element is read.
            if (!Regex.IsMatch(root.Attribute("name").Value, "^(FWDownload|LogoDownload)$"))
            {
                throw new Exception("Unknown Application Name Attribute: " + root.Attribute("name").Value);
            }

            DLType = root.Attribute("name").Value.Equals("FWDownload") ? DownloadType.Firmware : DownloadType.Logo;

            /* check IsSilentModeEnabled */
            ExecParam = new ExecutionParameter() { IsSilentMode = false };
            // A missing isSilentModeEnabled attribute lands in the catch and leaves silent mode
            // off. Only the exact text "true" turns it on.
            try
            {
                ExecParam.IsSilentMode = root.Attribute("isSilentModeEnabled").Value.Equals("true") ? true : false;
            }
            catch
            {
                ExecParam.IsSilentMode = false;
            }

            // Children are handled in document order. A repeated Interfaces, Logos or Firmwares
            // element replaces the earlier list instead of adding to it, and any other tag throws.
            foreach (var item in root.Elements())
            {
                if (item.Name.LocalName.Equals("Interfaces"))
                {
                    PrinterList = ZALDEFENCommon.ParseInterfacesXML(item, mZaldefenIf);
                }
                else if (item.Name.LocalName.Equals("Logos"))
                {
                    LogoDownloadList = ParseLogosXML(item);
                }
                else if (item.Name.LocalName.Equals("Firmwares"))
                {
                    // The download attribute is required here; "online" marks each firmware as an
                    // online download, and "IPL" marks it as not online.
                    if (Regex.IsMatch(item.Attribute("download").Value, "^(online|IPL)$"))
                    {
                        FirmwareDownloadList = ParseFirmwaresXML(item, item.Attribute("download").Value.Equals("online"));
                    }
                    else
                    {
                        throw new Exception("Unsupport DownloadAction: " + item.Attribute("download").Value);
                    }
                }
                else
                {
                    throw new Exception("Unsupport XML Tag: " + item.Name.LocalName);
                }
            }
        }

        /// <summary>
        /// Builds one ParameterOption per Logo element, in document order. Each type needs its own
        /// required attributes, and a missing one throws a NullReferenceException.
        /// </summary>
        private List<ParameterOption> ParseLogosXML(XElement Element)
        {
            List<ParameterOption> tempList = new List<ParameterOption>();

            foreach (var item in Element.Elements("Logo"))
            {
                ParameterOption temp = new ParameterOption();

                if (!Regex.IsMatch(item.Attribute("type").Value, "^(download|print|delete|watermark)$"))
                {
                    throw new Exception("Unsupport Logo Type: " + item.Attribute("type").Value);
                }

                // The regex check above has already limited type to four values, so the last
                // branch of this chain can only be "delete".
                temp.Method = item.Attribute("type").Value.Equals("download") ? MethodType.DownloadLogo :
                              item.Attribute("type").Value.Equals("print") ? MethodType.PrintLogo :
                              item.Attribute("type").Value.Equals("watermark") ? MethodType.WatermarkOption : MethodType.DeleteLogo;

                if (temp.Method ==  MethodType.DownloadLogo)
                {
                    // A raw "cmd" hex string takes priority. When it is present, destination,
                    // keys, path and color are not read at all.
                    if (item.Attribute("cmd") != null)
                    {
                        string hex = item.Attribute("cmd").Value;
                        temp.DownloadLogoParameters.DownloadCommand = StringToByteArray(hex);
                    }
                    else
                    {
                        if (!Regex.IsMatch(item.Attribute("destination").Value, "^(RAM|FlashMemory)$"))
                        {
                            throw new Exception("Unsupport Logo Destination: " + item.Attribute("destination").Value);
                        }

                        // The text is compared with the enum member name, so the XML value must be
                        // spelled exactly "RAM" to select RAM; the regex only lets "FlashMemory"
                        // reach the other branch.
                        temp.DownloadLogoParameters.Memory = item.Attribute("destination").Value.Equals(nameof(MemoryDestination.RAM)) ? MemoryDestination.RAM : MemoryDestination.FlashMemory;
                        /* Setting Logo Key1, Key2 */
                        temp.DownloadLogoParameters.Key1 = uint.Parse(item.Attribute("key1").Value);
                        // uint.Parse throws on negative, non-numeric or out-of-range text, such as
                        // 4294967296.
                        temp.DownloadLogoParameters.Key2 = uint.Parse(item.Attribute("key2").Value);
                        /* Check Logo filepath */
                        temp.FilePath = item.Attribute("path").Value;

                        if (!Regex.IsMatch(item.Attribute("color").Value, "^(Gray|Mono_D|Mono_C|Mono_E|Mono_T)$"))
                        {
                            throw new Exception("Unsupport Color Type: " + item.Attribute("color").Value);
                        }

                        // The regex has already passed the value, so only "Mono_T" reaches the
                        // final MonochromeThreshold branch.
                        temp.DownloadLogoParameters.Conversion = item.Attribute("color").Value.Equals("Gray") ? RegisterColor.Grayscale :
                                                                 item.Attribute("color").Value.Equals("Mono_D") ? RegisterColor.MonochromeDispersedOrderedDither :
                                                                 item.Attribute("color").Value.Equals("Mono_C") ? RegisterColor.MonochromeClusteredOrderedDither :
                                                                 item.Attribute("color").Value.Equals("Mono_E") ? RegisterColor.MonochromeErrorDiffusion : RegisterColor.MonochromeThreshold;
                    }
                }
                else if (temp.Method == MethodType.PrintLogo)
                {
                    /* Check Destination */
                    if (!Regex.IsMatch(item.Attribute("destination").Value, "^(RAM|FlashMemory)$"))
                    {
                        throw new Exception("Unsupport Logo Destination: " + item.Attribute("destination").Value);
                    }

                    temp.PrintDownloadedLogoParameters.Memory = item.Attribute("destination").Value.Equals(nameof(MemoryDestination.RAM)) ? MemoryDestination.RAM : MemoryDestination.FlashMemory;
                    /* Setting Logo Key1, Key2 */
                    temp.PrintDownloadedLogoParameters.Key1 = uint.Parse(item.Attribute("key1").Value);
                    temp.PrintDownloadedLogoParameters.Key2 = uint.Parse(item.Attribute("key2").Value);

                    // Any value other than exactly "true" counts as false, but the attribute must
                    // still be present.
                    temp.PrintDownloadedLogoParameters.IsDoubleWidth = item.Attribute("doubleW").Value.Equals("true");
                    temp.PrintDownloadedLogoParameters.IsDoubleHeight = item.Attribute("doubleH").Value.Equals("true");
                }
                else if (temp.Method == MethodType.DeleteLogo)
                {
                    /* Check Destination */
                    if (!Regex.IsMatch(item.Attribute("destination").Value, "^(RAM|FlashMemory)$"))
                    {
                        throw new Exception("Unsupport Logo Destination: " + item.Attribute("destination").Value);
                    }

                    temp.DeleteDownloadedLogoParameters.Memory = item.Attribute("destination").Value.Equals(nameof(MemoryDestination.RAM)) ? MemoryDestination.RAM : MemoryDestination.FlashMemory;
                    /* Setting Logo Key1, Key2 */
                    temp.DeleteDownloadedLogoParameters.Key1 = uint.Parse(item.Attribute("key1").Value);
                    temp.DeleteDownloadedLogoParameters.Key2 = uint.Parse(item.Attribute("key2").Value);
                }
                else if (temp.Method == MethodType.WatermarkOption)
                {
                    if (!Regex.IsMatch(item.Attribute("isEnable").Value, "^(true|false)$"))
                    {
                        throw new Exception("Unsupport Watermark Enable option: " + item.Attribute("isEnable").Value);
                    }

                    temp.WatermarkSettingParameters.IsEnable = item.Attribute("isEnable").Value.Equals("true");

                    // When watermark is disabled, alignment, offset, keys and size flags are
                    // neither read nor required.
                    if (temp.WatermarkSettingParameters.IsEnable)
                    {
                        if (!Regex.IsMatch(item.Attribute("alignment").Value, "^(left|center|right|roll1|roll2|twist)$"))
                        {
                            throw new Exception("Unsupport Watermark Alignment: " + item.Attribute("alignment").Value);
                        }

                        // After the regex check, only "twist" reaches the final Twist branch.
                        temp.WatermarkSettingParameters.Alignment = item.Attribute("alignment").Value.Equals("left") ? PrintAlignment.Left :
                                                                    item.Attribute("alignment").Value.Equals("center") ? PrintAlignment.Center :
                                                                    item.Attribute("alignment").Value.Equals("right") ? PrintAlignment.Right :
                                                                    item.Attribute("alignment").Value.Equals("roll1") ? PrintAlignment.Roll1 :
                                                                    item.Attribute("alignment").Value.Equals("roll2") ? PrintAlignment.Roll2 : PrintAlignment.Twist;

                        temp.WatermarkSettingParameters.Offset = uint.Parse(item.Attribute("offset").Value);
                        temp.WatermarkSettingParameters.Key1 = uint.Parse(item.Attribute("key1").Value);
                        temp.WatermarkSettingParameters.Key2 = uint.Parse(item.Attribute("key2").Value);
                        temp.WatermarkSettingParameters.IsDoubleWidth = item.Attribute("doubleW").Value.Equals("true");
                        temp.WatermarkSettingParameters.IsDoubleHeight = item.Attribute("doubleH").Value.Equals("true");
                    }
                }

                tempList.Add(temp);
            }

            return tempList;
        }


        /// <summary>
        /// Convert hex string to byte array string
        /// a37d0010ffff => 0xa3 0x7d 0x00 0x10 0xff 0xff
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static byte[] StringToByteArray(string hex)
        {
            hex = hex.Replace(" ", "");
            // Each even index starts a byte. For example, "a37d" gives indices 0 and 2, which
            // become 0xa3 and 0x7d.
            return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
        }

        /// <summary>
        /// The Limitation check adds each accepted file into the shared collection, so the output
        /// follows whatever it collected, not a direct copy of the Firmware elements.
        /// </summary>
        private List<FirmwareInformation> ParseFirmwaresXML(XElement Element, bool IsOnlineDownload)
        {
            var tempList = new System.Collections.ObjectModel.ObservableCollection<FirmwareInformation>();
            foreach (var item in Element.Elements("Firmware"))
            {
                mFWLimitation.InspectFirmwareFile(new string[] { item.Attribute("path").Value }, tempList);
            }

            List<FirmwareInformation> FirmwareDownloadList = new List<FirmwareInformation>();
            foreach (var item in tempList)
            {
                item.IsOnlineDownload = IsOnlineDownload;

                try
                {
                    // The flags are read from the Firmwares element, so every firmware in the list
                    // gets the same values. A missing attribute means false.
                    item.IsForceSameFWDownload = Element.Attribute("isForceSameFWDownloadEnabled").Value.Equals("true") ? true : false;
                }
                catch
                {
                    item.IsForceSameFWDownload = false;
                }

                try
                {
                    item.IsPrintDownloadMessage = Element.Attribute("isShowFWFileVersionEnabled").Value.Equals("true") ? true : false;
                }
                catch
                {
                    item.IsPrintDownloadMessage = false;
                }

                FirmwareDownloadList.Add(item);
            }

            return FirmwareDownloadList;
        }

        public enum DownloadType
        {
            Firmware,
            Logo
        };
    }//End of Class
}
