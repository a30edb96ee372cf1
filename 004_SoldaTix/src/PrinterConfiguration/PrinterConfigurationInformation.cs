using BaseWindowSystem;
using System.Collections.Generic;
using System.Windows;
using ValviRia;

namespace SoldaTix.PrinterConfiguration
{
    /// <summary>
    /// Class containing the main attributes of the printer configuration tab
    /// </summary>
    public partial class PrinterConfigurationInformation
    {
        /// <summary>
        /// Tab categories; NONE is a value of its own and has no entry in the category-allowed
        /// check, which only lets software and hardware through.
        /// </summary>
        public enum Categorypage { SOFTWARE, HARDWARE, RS232C, ETHERNET, NONE };
        /// <summary>
        /// Every model must have a case in both the code switch and the embedded file switch, or it
        /// falls to the empty-string default.
        /// </summary>
        public enum PrinterModel { GENT, CLARA, AMY, VEGAS, PONY };
        /// <summary>
        /// Fixed file name under the user temp folder, so every instance of the tool reads and
        /// writes the same file.
        /// </summary>
        public static string TempXml
        {
            get
            {
                // GetTempPath already ends in a separator, so the result holds a doubled
                // backslash, which Windows path handling accepts.
                return System.IO.Path.GetTempPath() + @"\temp.xml";
            }
        }
        /// <summary>
        /// Resource name prefix: the default namespace plus the folder, joined with dots, so the
        /// file name is appended straight after the last dot.
        /// </summary>
        public static string BaseXmlLink = @"SoldaTix.PrinterConfiguration.XML.";

        /// <summary>
        /// Store current opened tab categoty
        /// </summary>
        public Categorypage CurrentCategorypage
        {
            get;
            set;
        }

        /// <summary>
        /// Store information about the possible sub headings in each tab
        /// </summary>
        public List<string> Category
        {
            get;
            set;
        }

        /// <summary>
        /// Store the information about all the subheadings that display text, Text Lists and text boxes for each subheadings
        /// </summary>
        public Dictionary<string, List<string>> Setting
        {
            get;
            set;
        }

        /// <summary>
        /// Store the information about all the subheadings that display check boxes and the checkbox items 
        /// </summary>
        public Dictionary<string, List<string>> Item
        {
            get;
            set;
        }

        /// <summary>
        /// Store information about the Top and Bottom Logo Section
        /// </summary>
        public TopBottomLogoSetting TopBotLogoSetting
        {
            get;
            set;
        }

        /// <summary>
        /// Starts on no tab (NONE) with empty collections, so callers can add to them without
        /// null checks.
        /// </summary>
        public PrinterConfigurationInformation()
        {
            CurrentCategorypage = Categorypage.NONE;
            Category = new List<string>();
            Setting = new Dictionary<string, List<string>>();
            Item = new Dictionary<string, List<string>>();
            TopBotLogoSetting = new TopBottomLogoSetting();
        }

        /// <summary>
        /// get the short form of the printer model.
        /// </summary>
        public string GetPrinterModel(PrinterModel PrinterModel)
        {
            // Model codes here must match, ignoring case, the strings the limitation class
            // compares against.
            switch (PrinterModel)
            {
                case PrinterConfigurationInformation.PrinterModel.GENT:
                    return "TRST-AXX";
                case PrinterConfigurationInformation.PrinterModel.CLARA:
                    return "TRST-P1X";
                case PrinterConfigurationInformation.PrinterModel.AMY:
                    return "TRST-P2X";
                case PrinterConfigurationInformation.PrinterModel.VEGAS:
                    return "LOP-3X";
                case PrinterConfigurationInformation.PrinterModel.PONY:
                    return "KOP-3X";
                default:
                    // An empty string means no model, and callers must not use it to look up
                    // limits.
                    return "";
            }
        }

        /// <summary>
        /// get the short form of the printer model in this project
        /// </summary>
        public string GetPrinterModel(PrinterInformation PrinterInfo)
        {
            // A null printer gives the same empty code as an unknown type.
            if (PrinterInfo == null)
                return "";

            switch (PrinterInfo.Type)
            {
                case PrinterType.GENT:
                    // Lowercase letters here differ from the enum overload; any comparison against
                    // this code must ignore case.
                    return "TRST-Axx";
                case PrinterType.Clara:
                    return "TRST-P1X";
                case PrinterType.Amy:
                    return "TRST-P2X";
                case PrinterType.Vegas:
                    return "LOP-3X";
                case PrinterType.Pony:
                    return "KOP-3X";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Get the TransferType according to the printer interface.
        /// </summary>
        public TransferType GetTransferType(PrinterInformation PrinterInfo)
        {
            // No null guard here, unlike the overload above, so a null printer throws.
            switch (PrinterInfo.Interface)
            {
                case PrinterInterface.USB:
                    return TransferType.UsbBulk;
                case PrinterInterface.Serial:
                    return TransferType.SerialAll;
                case PrinterInterface.Ethernet:
                    // Ethernet printers are sent through the DUET transfer rather than a type
                    // named after the interface.
                    return TransferType.EthernetTcp;
                default:
                    return TransferType.WindowsDriverForOneTime;
            }
        }

        /// <summary>
        /// Get the embebbed xml address of the printer
        /// </summary>
        public string GetEmbeddedXmlPath(PrinterModel PrinterModel)
        {
            // An unknown model gives an empty name, so loading the resource by it finds nothing.
            switch (PrinterModel)
            {
                case PrinterConfigurationInformation.PrinterModel.GENT:
                    return BaseXmlLink + "PrinterConfig_Gent.xml";
                case PrinterConfigurationInformation.PrinterModel.CLARA:
                    return BaseXmlLink + "PrinterConfig_Clara.xml";
                case PrinterConfigurationInformation.PrinterModel.AMY:
                    return BaseXmlLink + "PrinterConfig_Amy.xml";
                case PrinterConfigurationInformation.PrinterModel.VEGAS:
                    return BaseXmlLink + "PrinterConfig_Vegas.xml";
                case PrinterConfigurationInformation.PrinterModel.PONY:
                    return BaseXmlLink + "PrinterConfig_Pony.xml";
                default:
                    return "";
            }
        }
    }
}
