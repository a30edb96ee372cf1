using System;
using System.Collections.Generic;
using System.IO;

using BaseWindowSystem;

namespace SoldaTix.LanSetup
{
    public class LanSetupInfo
    {
        /// <summary>
        /// Built by string concatenation, so the result has a double backslash, since GetTempPath
        /// already ends with a separator. Windows still accepts this path.
        /// </summary>
        public static string TempXml { get { return Path.GetTempPath() + "\\temp.xml"; } }
        /// <summary>
        /// This is the manifest resource prefix. Each GetEmbeddedXmlPath result is this prefix plus
        /// a file name, so it must match the project's resource namespace and folder.
        /// </summary>
        public static String BaseXmlLink = "SoldaTix.PrinterConfiguration.XML.";
        public enum PrinterModel{ GENT, CLARA, AMY, VEGAS, PONY }

        public List<String> Category { get; set; }
        public Dictionary<String, List<String>> Setting { get; set; }
        public Dictionary<String, List<String>> Item { get; set; }
        public Dictionary<String, List<String>> Property { get; set; }

        public LanSetupInfo()
        {
            Category = new List<string>();
            Setting = new Dictionary<string, List<string>>();
            Item = new Dictionary<string, List<string>>();
            Property = new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// Parallel is mapped here but not in LanSetupInformation.GetTransferType. Any unlisted
        /// interface falls back to Lan.
        /// </summary>
        public ValviRia.TransferType GetTransferType(PrinterInformation PrinterInfo)
        {
            switch (PrinterInfo.Interface)
            {
                case PrinterInterface.Ethernet:
                    return ValviRia.TransferType.EthernetTcp;
                case PrinterInterface.Serial:
                    return ValviRia.TransferType.SerialAll;
                case PrinterInterface.USB:
                    return ValviRia.TransferType.UsbBulk;
            }
            return ValviRia.TransferType.EthernetTcp;
        }

        /// <summary>
        /// Returns an empty string for a null PrinterInfo or an unlisted type. The casing
        /// "TRST-Axx" differs from the enum overload's "TRST-AXX", so the two results can't be
        /// compared as exact strings.
        /// </summary>
        public string GetPrinterModel(PrinterInformation PrinterInfo)
        {
            if(PrinterInfo == null)
            {
                return "";
            }
            switch (PrinterInfo.Type)
            {
                case PrinterType.GENT:
                    return "TRST-Axx";
                case PrinterType.Clara:
                    return "TRST-P1X";
                case PrinterType.Amy:
                    return "TRST-P2X";
                case PrinterType.Vegas:
                    return "LOP-3X";
                case PrinterType.Pony:
                    return "KOP-3X";
            }
            return "";
        }

        /// <summary>
        /// Returns an empty string for an undefined enum value, which will not resolve as a
        /// resource.
        /// </summary>
        public string GetEmbeddedXmlPath(PrinterModel PrinterModel)
        {
            switch (PrinterModel)
            {
                case PrinterModel.GENT:     return BaseXmlLink + "PrinterConfig_Gent.xml";
                case PrinterModel.CLARA:    return BaseXmlLink + "PrinterConfig_Clara.xml";
                case PrinterModel.AMY:      return BaseXmlLink + "PrinterConfig_Amy.xml";
                case PrinterModel.VEGAS:    return BaseXmlLink + "PrinterConfig_Vegas.xml";
                case PrinterModel.PONY:     return BaseXmlLink + "PrinterConfig_Pony.xml";
                default:                    return "";
            }
        }

        /// <summary>
        /// This enum to model-name table must stay in step with the XML file chosen in
        /// GetEmbeddedXmlPath for the same model.
        /// </summary>
        public string GetPrinterModel(PrinterModel PrinterModel)
        {
            switch (PrinterModel)
            {
                case PrinterModel.GENT:     return "TRST-AXX";
                case PrinterModel.CLARA:    return "TRST-P1X";
                case PrinterModel.AMY:      return "TRST-P2X";
                case PrinterModel.VEGAS:    return "LOP-3X";
                case PrinterModel.PONY:     return "KOP-3X";
                default:                    return "";
            }
        }
    }
}
