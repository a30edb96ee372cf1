using System;
using System.Xml;
using System.IO;

namespace RalneTor.CUI
{
    /// <summary>
    /// The numeric values come from declaration order starting at 0, so inserting a member changes
    /// every later code.
    /// </summary>
    enum ExitCode : int
    {
        Success,
        OperationNotPermitted,
        InvalidSettingXML,
        IncorrectPathFormat,
        ImageConvertError,
        CommunicationError,
    }

    enum SupportedApplication : int
    {
        PrinterInformation,
        HistoricalLog,
        HealthAnalysis,
        ThermalHeadAnalyzer,
        PrinterConfiguration,
        FWDownload,
        ImageDownload,
    }
}

namespace RalneTor.CUI
{
    class InterfaceParameterXMLParser
    {
        #region PrivateProperty
        private XmlDocument mDoc { get; set; }
        private String mFilePath { get; set; }
        private bool mIsLogEnable;
        private bool mIsSilentMode;
        /// <summary>
        /// Verbatim string with leading and trailing backslashes, so it has to be appended to a
        /// root path.
        /// </summary>
        private static String gTempFWDownloadPath = @"\TOSHIBA\Console\";  // Temporal 폴더 path
        #endregion

        #region Constructor
        public InterfaceParameterXMLParser(String FilePath, bool IsLogEnable, bool IsSilentMode)
        {
            mDoc = new XmlDocument();
            // Stops external entities and DTDs from being resolved while the settings file loads.
            mDoc.XmlResolver = null;
            mDoc.Load(FilePath);
            this.mFilePath = FilePath;
            this.mIsLogEnable = IsLogEnable;
            this.mIsSilentMode = IsSilentMode;
        }
        #endregion

        #region Public Method

        /// <summary>
        /// Replaces any attribute with the same name and hands the new one back through Attribute,
        /// so callers read xAttribute.Value just after a call to show what was written.
        /// </summary>
        public void SetNode(ref XmlNode Node, ref XmlAttribute Attribute, String AttributeName, String AttributeValue)
        {
            Attribute = mDoc.CreateAttribute(AttributeName);
            Attribute.Value = AttributeValue;
            Node.Attributes.SetNamedItem(Attribute);
        }
        /// <summary>
        /// Sets the silent flag on /Application, then rewrites every Interface node so that only
        /// the attributes for the chosen type remain, and saves over the same file. The save
        /// happens only after all nodes are updated.
        /// </summary>
        public void UpdateInterfaceXMLFile(String SelectedPrinter, InterfaceParameter IFParameter, ParameterArgument Parameter)
        {
            XmlNode xNode;
            XmlAttribute xAttribute = null;
            XmlNode xNodeSilent = mDoc.SelectSingleNode("/Application");

            #region Silent Mode Set
            // Assumes the root element is named Application; if it is not, SelectSingleNode
            // returns null and the write fails.
            SetNode(ref xNodeSilent, ref xAttribute, "isSilentModeEnabled", (Parameter.IsSilentMode)?"true":"false");
            #endregion
            // Application>Interfaces>Interface
            foreach (XmlNode Node in mDoc.SelectNodes("/Application/Interfaces/Interface"))
            {
                xNode = Node;                

                // Interface Attribute remove
                Node.Attributes.RemoveNamedItem("pid");
                Node.Attributes.RemoveNamedItem("serial");
                Node.Attributes.RemoveNamedItem("printerSerialNumber");

                Node.Attributes.RemoveNamedItem("ip");
                Node.Attributes.RemoveNamedItem("tcp");
                Node.Attributes.RemoveNamedItem("udp");
                Node.Attributes.RemoveNamedItem("authPassword");

                Node.Attributes.RemoveNamedItem("port");
                Node.Attributes.RemoveNamedItem("baudrate");
                Node.Attributes.RemoveNamedItem("dataBits");
                Node.Attributes.RemoveNamedItem("parity");
                Node.Attributes.RemoveNamedItem("stopBits");
                Node.Attributes.RemoveNamedItem("flowControl");

                switch (IFParameter.Type)
                {
                    case InterfaceParameter.InterfaceType.USB_TYPE:
                        DisplayConsoleInformation("Connection     : USB", Parameter.LogPath);
                        SetNode(ref xNode, ref xAttribute, "type", "USB");
                        // Only these two model names get a pid; for any other model, xAttribute
                        // still holds the "type" attribute and the next line prints "USB" as the
                        // PID.
                        if (String.Compare(SelectedPrinter, "TRST-P1X") == 0)
                        {
                            SetNode(ref xNode, ref xAttribute, "pid", "A000");
                        }
                        else if(String.Compare(SelectedPrinter, "TRST-P2X") == 0)
                        {
                            SetNode(ref xNode, ref xAttribute, "pid", "A001");
                        }
                        DisplayConsoleInformation("PID            : " + xAttribute.Value, Parameter.LogPath);
                        SetNode(ref xNode, ref xAttribute, "printerSerialNumber", IFParameter.PrinterSerialNumber);
                        DisplayConsoleInformation("Serial Number  : " + IFParameter.PrinterSerialNumber, Parameter.LogPath);
                        SetNode(ref xNode, ref xAttribute, "serial", IFParameter.USBSerialNumber);
                        break;
                    case InterfaceParameter.InterfaceType.ETHERNET_TYPE:
                        DisplayConsoleInformation("Connection     : Ethernet", Parameter.LogPath);
                        SetNode(ref xNode, ref xAttribute, "type", "LAN");
                        SetNode(ref xNode, ref xAttribute, "ip", IFParameter.IpAddress);
                        DisplayConsoleInformation("IP Address     : " + xAttribute.Value, Parameter.LogPath);
                        SetNode(ref xNode, ref xAttribute, "tcp", IFParameter.TCP);
                        DisplayConsoleInformation("TCP            : " + xAttribute.Value, Parameter.LogPath);
                        SetNode(ref xNode, ref xAttribute, "udp", IFParameter.UDP);
                        SetNode(ref xNode, ref xAttribute, "authPassword", IFParameter.AuthPassword);
                        break;
                    case InterfaceParameter.InterfaceType.RS232C_TYPE:
                        DisplayConsoleInformation("Connection     : Serial", Parameter.LogPath);
                        SetNode(ref xNode, ref xAttribute, "type", "COM");
                        SetNode(ref xNode, ref xAttribute, "port", IFParameter.Com);
                        DisplayConsoleInformation("PORT           : " + xAttribute.Value, Parameter.LogPath);
                        SetNode(ref xNode, ref xAttribute, "baudrate", IFParameter.BaudRate);
                        DisplayConsoleInformation("Baudrate       : " + xAttribute.Value, Parameter.LogPath);
                        SetNode(ref xNode, ref xAttribute, "dataBits", IFParameter.DataBits);
                        DisplayConsoleInformation("Data Bit       : " + xAttribute.Value, Parameter.LogPath);
                        SetNode(ref xNode, ref xAttribute, "parity", IFParameter.Parity);
                        DisplayConsoleInformation("Parity         : " + xAttribute.Value, Parameter.LogPath);
                        SetNode(ref xNode, ref xAttribute, "stopBits", IFParameter.StopBits);
                        DisplayConsoleInformation("Stop Bit       : " + xAttribute.Value, Parameter.LogPath);
                        // Maps "None" to itself, "XonXoff" to "XOnXOff", and anything else to
                        // "RequestToSend", the Handshake names the job reader compares with.
                        SetNode(ref xNode, ref xAttribute, "flowControl", (IFParameter.FlowControl == "None") ? IFParameter.FlowControl : (IFParameter.FlowControl == "XonXoff") ? "XOnXOff" : "RequestToSend");
                        DisplayConsoleInformation("Flow Control   : " + xAttribute.Value, Parameter.LogPath);
                        break;
                }
            }
            WriteLog("XML Destination: " + this.mFilePath, Parameter.LogPath);
            mDoc.Save(mFilePath);
        }
        #endregion

        #region Private Method
        private void DisplayConsoleInformation(string StrMsg)
        {
            if (!mIsSilentMode)
                System.Console.WriteLine(StrMsg);
            if (mIsLogEnable)
                WriteLog(StrMsg);
        }
        private void DisplayConsoleInformation(string StrMsg, string FolderPath)
        {
            if (!mIsSilentMode)
                System.Console.WriteLine(StrMsg);
            if (mIsLogEnable)
                WriteLog(StrMsg, FolderPath);
        }


        /// <summary>
        /// With an empty folder the file goes to the current directory. The file name uses the long
        /// date, so one file is written per day. Any I/O failure is dropped silently so logging
        /// never stops the update.
        /// </summary>
        private void WriteLog(String LogMsg, String FolderPath = "")
        {
            if (mIsLogEnable)
            {
                try
                {
                    String Path = (FolderPath != "") ? FolderPath + @"\" : "";
                    String LogName = @"FirmwareUpdater_";
                    using (StreamWriter sw = File.AppendText(Path + LogName + DateTime.Now.ToLongDateString() + ".log"))
                    {
                        sw.Write(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "  :");
                        sw.WriteLine(LogMsg);
                    }
                }
                catch(Exception)
                {
                    return;
                }
            }
        }
        #endregion
    }
}
