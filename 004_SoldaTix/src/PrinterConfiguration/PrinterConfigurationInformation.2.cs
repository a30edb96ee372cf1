using System;
using System.Collections.Generic;
using ValviRia;
using BaseWindowSystem;

namespace SoldaTix.PrinterConfiguration
{
    public partial class PrinterConfigurationInformation
    {
        public static readonly String BaseXmlLink = "SoldaTix.";

        public static readonly String TempXml = "temp.xml";

        public enum PrinterModel
        {
            NONE,
            GENT,
            CLARA,
            AMY,
            IMIX,
            VEGAS,
            PONY,
        }

        // child page type
        public enum Categorypage
        {
            NONE,
            SOFTWARE,
            HARDWARE,
            RS232C,
            ETHERNET,
            USB
        }
        public Categorypage CurrentCategorypage
        {
            get;
            set;
        } = Categorypage.NONE;

        // setting
        // Category > Setting > Item
        //          (1)          (n)
        public List<String> Category
        {
            get;
            set;
        } = new List<String>();
        public Dictionary<String, List<String>> Setting
        {
            get;
            set;
        } = new Dictionary<String, List<string>>();
        public Dictionary<String, List<String>> Item
        {
            get;
            set;
        } = new Dictionary<String, List<String>>();

        /// <summary>
        /// Derives the model name from the protocol and model reported on the interface. An
        /// unmatched printer gives "", which never equals a combobox entry.
        /// </summary>
        public string GetPrinterModel(PrinterInformation Printer)
        {
            String PrinterModel = "";

            if (Printer.Interface == PrinterInterface.Serial)
            {
                if (Printer.RS232CInterface.Protocol == PrinterProtocol.PRT_POS
                    && Printer.RS232CInterface.Model == PrinterModelType.PRT_TYPE_GENT)
                {
                    return "TRST-AXX";
                }

                // apart from PONY, the model type is not checked because of known issue that printer replies correct model type but it is not set properly
                if (Printer.RS232CInterface.Protocol == PrinterProtocol.PRT_POS_X
                    && Printer.RS232CInterface.Model != PrinterModelType.PRT_TYPE_PONY)
                {
                    return "TRST-P1X";
                }

                // apart from PONY, the model type is not checked because of known issue that printer replies correct model type but it is not set properly
                if (Printer.RS232CInterface.Protocol == PrinterProtocol.PRT_POS_X
                    && Printer.RS232CInterface.Model != PrinterModelType.PRT_TYPE_PONY)
                {
                    return "TRST-P2X";
                }

                if (Printer.RS232CInterface.Protocol == PrinterProtocol.PRT_BIXOLON_XML
                    && Printer.RS232CInterface.Model == PrinterModelType.PRT_TYPE_VEGAS)
                {
                    return "LOP-3X";
                }

                // PONY on PRT_POS_X is excluded from the TRST-P1X and TRST-P2X checks above.
                if (Printer.RS232CInterface.Protocol == PrinterProtocol.PRT_POS_X
                    && Printer.RS232CInterface.Model == PrinterModelType.PRT_TYPE_PONY)
                {
                    return "KOP-3X";
                }
            }
            else if (Printer.Interface == PrinterInterface.Ethernet)
            {
                if (Printer.EthernetInterface.Protocol == PrinterProtocol.PRT_POS
                    && Printer.EthernetInterface.Model == PrinterModelType.PRT_TYPE_GENT)
                {
                    return "TRST-AXX";
                }

                // apart from PONY, the model type is not checked because of known issue that printer replies correct model type but it is not set properly
                if (Printer.EthernetInterface.Protocol == PrinterProtocol.PRT_POS_X
                    && Printer.EthernetInterface.Model != PrinterModelType.PRT_TYPE_PONY)
                {
                    return "TRST-P1X";
                }

                // apart from PONY, the model type is not checked because of known issue that printer replies correct model type but it is not set properly
                if (Printer.EthernetInterface.Protocol == PrinterProtocol.PRT_POS_X
                    && Printer.EthernetInterface.Model != PrinterModelType.PRT_TYPE_PONY)
                {
                    return "TRST-P2X";
                }

                if (Printer.EthernetInterface.Protocol == PrinterProtocol.PRT_BIXOLON_XML
                    && Printer.EthernetInterface.Model == PrinterModelType.PRT_TYPE_VEGAS)
                {
                    return "LOP-3X";
                }

                // PONY on PRT_POS_X is excluded from the TRST-P1X and TRST-P2X checks above.
                if (Printer.EthernetInterface.Protocol == PrinterProtocol.PRT_POS_X
                    && Printer.EthernetInterface.Model == PrinterModelType.PRT_TYPE_PONY)
                {
                    return "KOP-3X";
                }
            }
            else if (Printer.Interface == PrinterInterface.USB)
            {
                if (Printer.USBInterface.Protocol == PrinterProtocol.PRT_POS
                    && Printer.USBInterface.Model == PrinterModelType.PRT_TYPE_GENT)
                {
                    return "TRST-AXX";
                }
            }

            return PrinterModel;
        }

        /// <summary>
        /// Resource names are prefixed with the assembly's default namespace; models without a file
        /// give "".
        /// </summary>
        public String GetEmbeddedXmlPath(PrinterModel printerModel)
        {
            string xmlPath = "";

            switch (printerModel)
            {
                case PrinterModel.GENT:
                    xmlPath = BaseXmlLink + "PrinterConfig_Gent.xml";
                    break;
                case PrinterModel.CLARA:
                    xmlPath = BaseXmlLink + "PrinterConfig_TST_P1XXV.xml";
                    break;
                case PrinterModel.AMY:
                    xmlPath = BaseXmlLink + "PrinterConfig_TST_P2XX.xml";
                    break;
                case PrinterModel.VEGAS:
                    xmlPath = BaseXmlLink + "PrinterConfig_VEGAS.xml";
                    break;
                case PrinterModel.PONY:
                    xmlPath = BaseXmlLink + "PrinterConfig_KOP-3X.xml";
                    break;
                default:
                    break;
            }

            return xmlPath;

        }

        /// <summary>
        /// Only POS-protocol GENT uses direct command transfer; every other printer is polled. An
        /// unknown interface gets the enum's default value.
        /// </summary>
        public TransferType GetTransferType(PrinterInformation Printer)
        {
            if (Printer.Interface == PrinterInterface.Serial)
            {
                if (Printer.RS232CInterface.Protocol == PrinterProtocol.PRT_POS && Printer.RS232CInterface.Model == PrinterModelType.PRT_TYPE_GENT)
                    return TransferType.TET_DIRECTIO_TYPE_COMMAND;

                return TransferType.SerialAll;
            }
            else if (Printer.Interface == PrinterInterface.Ethernet)
            {
                if (Printer.EthernetInterface.Protocol == PrinterProtocol.PRT_POS && Printer.EthernetInterface.Model == PrinterModelType.PRT_TYPE_GENT)
                    return TransferType.TET_DIRECTIO_TYPE_COMMAND;

                return TransferType.SerialAll;
            }
            else if (Printer.Interface == PrinterInterface.USB)
            {
                if (Printer.USBInterface.Protocol == PrinterProtocol.PRT_POS && Printer.USBInterface.Model == PrinterModelType.PRT_TYPE_GENT)
                    return TransferType.TET_DIRECTIO_TYPE_COMMAND;

                return TransferType.SerialAll;
            }
            else
            {
                return default(TransferType);
            }
        }
    }
}
