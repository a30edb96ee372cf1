using BaseWindowSystem;
using System;
using System.Collections.Generic;
using System.IO;
using ValviRia;

namespace SoldaTix.EcoSetting
{
    public class EcoSettingInformation
    {
        public List<string> Category { get; set; }
        public Dictionary<string, List<string>> Setting { get; set; }
        public Dictionary<string, List<string>> Item { get; set; }

        /// <summary>
        /// Every caller gets the same fixed file name in the temp folder, so concurrent uses
        /// overwrite each other.
        /// </summary>
        public static string TempXml
        {
            get { return Path.GetTempPath() + "\\temp.xml"; }
        }

        /// <summary>
        /// Example: GENT resolves to "SoldaTix.EcoSetting.XML.EcoSetting_Gent.xml".
        /// </summary>
        public static string BaseXmlLink = "SoldaTix.EcoSetting.XML.";

        public enum PrinterModel { GENT, CLARA, AMY, VEGAS, PONY }
        /// <summary>
        /// Collections start empty so callers can fill them without null checks.
        /// </summary>
        public EcoSettingInformation()
        {
            Category = new List<string>();
            Setting = new Dictionary<string, List<string>>();
            Item = new Dictionary<string, List<string>>();
        }

        public TransferType GetTransferType(PrinterInformation PrinterInfo)
        {
            // A null PrinterInfo throws here, unlike GetPrinterModel, which returns an empty
            // string.
            switch (PrinterInfo.Interface)
            {
                case PrinterInterface.Ethernet:
                    return TransferType.EthernetTcp;
                case PrinterInterface.Serial:
                    return TransferType.SerialAll;
                case PrinterInterface.USB:
                    return TransferType.UsbBulk;
                // Any interface not listed falls back to USB rather than failing.
                default:
                    return TransferType.UsbBulk;
            }
        }

        public string GetPrinterModel(PrinterInformation PrinterInfo)
        {
            // Null or unmapped printers give an empty label, not an exception.
            if (PrinterInfo == null)
                return "";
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
                default:
                    return "";
            }
        }

        public string GetEmbeddedXmlPath(EcoSettingInformation.PrinterModel PrinterModel)
        {
            // An enum value outside the five names yields an empty string, which callers must
            // check before opening the resource.
            switch (PrinterModel)
            {
                // Resource names are built from the default namespace and folder, joined by dots,
                // so renaming the folder or namespace breaks every lookup below.
                case EcoSettingInformation.PrinterModel.GENT:
                    return BaseXmlLink + "EcoSetting_Gent.xml";
                case EcoSettingInformation.PrinterModel.CLARA:
                    return BaseXmlLink + "EcoSetting_Clara.xml";
                case EcoSettingInformation.PrinterModel.AMY:
                    return BaseXmlLink + "EcoSetting_Amy.xml";
                case EcoSettingInformation.PrinterModel.VEGAS:
                    return BaseXmlLink + "EcoSetting_Vegas.xml";
                case EcoSettingInformation.PrinterModel.PONY:
                    return BaseXmlLink + "EcoSetting_Pony.xml";
                default:
                    return "";
            }
        }

        public string GetPrinterModel(EcoSettingInformation.PrinterModel PrinterModel)
        {
            // Each enum value maps to the label the PrinterInformation overload gives for the
            // matching printer type.
            switch (PrinterModel)
            {
                case EcoSettingInformation.PrinterModel.GENT:
                    return "TRST-AXX";
                case EcoSettingInformation.PrinterModel.CLARA:
                    return "TRST-P1X";
                case EcoSettingInformation.PrinterModel.AMY:
                    return "TRST-P2X";
                case EcoSettingInformation.PrinterModel.VEGAS:
                    return "LOP-3X";
                case EcoSettingInformation.PrinterModel.PONY:
                    return "KOP-3X";
                default:
                    return "";
            }
        }
    }
}
