using BaseWindowSystem;
using CheckSum;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Linq;
using EvveNex;
using ValviRia;
using CalriTec.Information.Printer;

namespace CalriTec.Information
{
    /// <summary>
    /// Dispatches per printer type to the Clara and Amy limitation objects, and parses maintenance
    /// bytes using the layout described in the per-printer XML resource.
    /// </summary>
    class Limitation
    {
        AmyLimitation mLimitation_Amy;
        ClaraLimitation mLimitation_Clara;
        ZALDEFENLog mLog;

        const int gModelNumberInImportDataIndex = 16;
        const int gModelNumberIndex = 4;
        const int gModelNumberSize = 30; //If hard-coded again use this constant please
        const int gMaintenanceDataStartIndex = 24;
        const int gAdditionalImportDataSize = 26;

        public byte[] RawMaintenanceData;
        public string IconName = "";
        private string mLatestErrorMessage = "";

        public Limitation(ZALDEFENLog Log)
        {
            mLimitation_Clara = new ClaraLimitation(Log);
            mLimitation_Amy = new AmyLimitation(Log);

            mLog = Log;
        }

        private static string[] gSupportedQR1Information_GroupNames = new[]
        {
                        "PrinterInformation",
                        "FirmwareRevision",
                        "PrinterConfiguration",
                        "TallyInformation",
                        "CurrentSensorValues",
                        "SensorCalibrationValues",
                        "CutCycleTime",
                        "OtherSensorStatus"
        };

        private static string[] gSupportedQR2Information_GroupNames = new[]
        {
                        "ErrorIDNumber",
                        "ErrorCodeInformation",
                        "PrinterStatus",
                        "HoursONTally"
        };

        enum gQR1TranslationCase
        {
            printerInformation = 0,
            firmwareRevision = 1,
            printerConfiguration = 2,
            tallyInformation = 3,
            currentSensorValue = 4,
            sensorCalibrationValue = 5,
            cutCycleTime = 6,
            otherSensorStatus = 7

        }

        enum gQR2TranslationCase
        {
            ErrorIDNumber = 0,
            ErrorCodeInformation = 1,
            PrinterStatus = 2,
            HoursONTally = 3
        }

        /// <summary>
        /// Returns the XML file path according to the printer type
        /// </summary>
        /// <param name="PrinterInfo">printer information that connects to PC</param>
        /// <returns></returns>
        public string GetXMLPath(PrinterType PrinterInfo)
        {
            if (PrinterInfo == PrinterType.Clara)
                return mLimitation_Clara.GetXMLPath();
            else if (PrinterInfo == PrinterType.Amy)
                return mLimitation_Amy.GetXMLPath();
            else
                return string.Empty;


        }

        /// <summary>
        /// Returns the name of the icon that will be showed in the printer information tab
        /// </summary>
        /// <param name="XMLPath">XML file path</param>
        /// <returns></returns>
        public string GetIconName(string XMLPath)
        {
            Stream xmlFile = null;
            try
            {
                xmlFile = App.GetResourceStream(new Uri(XMLPath,UriKind.RelativeOrAbsolute)).Stream;
            }
            catch
            {
                // Any failure to open the resource gives an empty name, which callers treat as
                // failure.
                return "";
            }
            string resultIconName = "";
            XDocument xmlDoc = new XDocument();
            try
            {
                xmlDoc = XDocument.Load(xmlFile);
            }
            catch (Exception)
            {
                return resultIconName;
            }
            XElement printerInformationElement = xmlDoc.Element("PrinterInformation");
            if (printerInformationElement == null)
                return resultIconName;

            if (printerInformationElement.Attribute("icon") == null)
                return resultIconName;

            resultIconName = printerInformationElement.Attribute("icon").Value;

            return resultIconName;

        }

        /// <summary>
        /// Analyzes the XML file and returns the Maintenance data size and indexes
        /// </summary>
        /// <param name="XMLPath">XML file path</param>
        /// <returns></returns>
        public MaintenanceData GetMaintenanceDataSize(string XMLPath)
        {
            MaintenanceData resultData = new MaintenanceData();
            Stream xmlFile = null;
            try
            {
                xmlFile = App.GetResourceStream(new Uri(XMLPath,UriKind.RelativeOrAbsolute)).Stream;
            }
            catch
            {
                return null;
            }
            XDocument xmlDoc = new XDocument();
            try
            {
                xmlDoc = XDocument.Load(xmlFile);
            }
            catch (Exception)
            {
                return null;
            }
            XElement printerInformationElement = xmlDoc.Element("PrinterInformation");
            if (printerInformationElement == null)
                return null;

            XElement QR1Information = printerInformationElement.Element("QRCode1");

            if (QR1Information == null)
                return null;

            if (QR1Information.Attribute("size") == null)
                return null;

            XElement printerInformationGroup = null;
            // If more than one child has this name, the last one wins.
            foreach (XElement printerInformationElementChild in QR1Information.Elements())
            {
                if (printerInformationElementChild.Attribute("name") != null && printerInformationElementChild.Attribute("name").Value == "PrinterInformation")
                {
                    printerInformationGroup = printerInformationElementChild;
                }
            }
            //Identified Printer information Group serial number and model number index
            if (printerInformationGroup != null)
            {
                foreach (XElement element in printerInformationGroup.Elements())
                {
                    if (element.Attribute("name") != null && element.Attribute("name").Value == "ModelNumber")
                    {
                        // A missing size or index attribute becomes 0. A non-numeric value makes
                        // Convert.ToInt32 throw, and that is not caught in this method.
                        resultData.ModelNumberDataSize = element.Attribute("size") == null ? 0 : Convert.ToInt32(element.Attribute("size").Value);
                        resultData.ModelNumberIndex = element.Attribute("index") == null ? 0 : Convert.ToInt32(element.Attribute("index").Value);
                    }
                    else if (element.Attribute("name") != null && element.Attribute("name").Value == "SerialNumber")
                    {
                        resultData.SerialNumberDataSize = element.Attribute("size") == null ? 0 : Convert.ToInt32(element.Attribute("size").Value);
                        resultData.SerialNumberIndex = element.Attribute("index") == null ? 0 : Convert.ToInt32(element.Attribute("index").Value);
                    }

                }
            }

            XElement otherSensorStatusGroup = null;
            foreach (XElement OtherSensorStatus in QR1Information.Elements())
            {
                if (OtherSensorStatus.Attribute("name") != null && OtherSensorStatus.Attribute("name").Value == "OtherSensorStatus")
                {
                    otherSensorStatusGroup = OtherSensorStatus;
                }
            }
            if (otherSensorStatusGroup != null)
            {
                foreach (XElement element in otherSensorStatusGroup.Elements())
                {
                    if (element.Attribute("name") != null && element.Attribute("name").Value == "sensorStatusByte")
                    {
                        resultData.PrinterStatusIndex = element.Attribute("index") == null ? 0 : Convert.ToInt32(element.Attribute("index").Value);
                        break;
                    }
                }
            }
            
           
            XElement QR2Information = printerInformationElement.Element("QRCode2");

            if (QR2Information == null)
                return null;

            if (QR2Information.Attribute("size") == null)
                return null;

            // QRCode2 must define size and errorlogsize, or no size information is returned at
            // all.
            if (QR2Information.Attribute("errorlogsize") == null)
                return null;
            resultData.QR1Size = Convert.ToInt32 (QR1Information.Attribute("size").Value);
            resultData.QR2Size = Convert.ToInt32(QR2Information.Attribute("size").Value);
            resultData.ErrorLogSize = Convert.ToInt32(QR2Information.Attribute("errorlogsize").Value);
            return resultData;

        }

        /// <summary>
        /// Begin Printer communication and retrieves Maintenance data from printers
        /// </summary>
        /// <param name="PrinterInfo">Printer information from which Maintenance data is requested</param>
        /// <param name="ZaldefenIf">TECPMI interface that will be used to communicate with the printer</param>
        /// <param name="ReceiveSize">Amount of Maintenance data requested to the printer. If data amount is not correct, an invalid maintenance data will be received</param>
        /// <returns></returns>
        public byte[] GetMaintenanceData(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, int ReceiveSize)
        {
            byte[] returnBytes = new byte[ReceiveSize];

            if (PrinterInfo.Type == PrinterType.Clara)
            {
                // A count of zero or less from the printer-specific read counts as failure. The
                // buffer is preallocated to exactly ReceiveSize.
                if (mLimitation_Clara.GetMaintenanceData(PrinterInfo, ZaldefenIf, (uint)ReceiveSize, ref returnBytes) <= 0)
                    return null;
            }
            else if (PrinterInfo.Type == PrinterType.Amy)
            { 
                if (mLimitation_Amy.GetMaintenanceData(PrinterInfo, ZaldefenIf, (uint)ReceiveSize, ref returnBytes) <= 0)
                        return null;
            }
            else
            {
                return null;
            }

            return returnBytes;
        }

        /// <summary>
        /// Separates QR Code data information
        /// </summary>
        /// <param name="Data">Data to be separated</param>
        /// <param name="QR1Size">Size of data belonging to first QR</param>
        /// <param name="QR2Size">Size of data belonging to second QR</param>
        /// <param name="QR1Data">Resulting QR1 Data</param>
        /// <param name="QR2Data">Resulting QR2 Data</param>
        public void SeparateQRData(byte[] Data, int QR1Size, int QR2Size, ref byte[] QR1Data, ref byte[] QR2Data)
        {
            if(Data == null)
            {
                QR1Data = null;
                QR2Data = null;
                return;
            }

            // The data must split exactly into QR1 followed by QR2. Any other length leaves both
            // outputs null and sets the last error.
            if (Data.Length != QR1Size + QR2Size)
            {
                QR1Data = null;
                QR2Data = null;
                mLatestErrorMessage = "Maintenance data length is not correct";
                return;
            }

            QR1Data = new byte[QR1Size];
            QR2Data = new byte[QR2Size];

            //Got to split the QR1 data and QR2 Data
            //Going to iterate through the QR1 data first
            for (int i = 0; i < QR1Size; i++)
            {
                QR1Data[i] = Data[i];
            }

            //Should start at the index of size of QR1
            for (int i = 0; i < QR2Size; i++)
            {
                QR2Data[i] = Data[i + QR1Size];
            }
        }

        /// <summary>
        /// Combines the Serial Number and Model Number into the QR data so that the string can be created and printed.
        /// </summary>
        /// <param name="QRData">QRCode data information</param>
        /// <param name="SerialNumberData">Serial number data information</param>
        /// <param name="ModelNumberData">Model number data information</param>
        /// <returns></returns>
        public void CombinePrinterIDNumberToQRData(ref byte[] QRData, byte[] ModelNumberData, byte[] SerialNumberData, MaintenanceData MaintenanceDataInfo)
        {
            if (QRData == null)
                return;

            // The serial and model numbers are written over their XML-defined positions in the raw
            // data. Those positions must fit inside Total and inside the source arrays, or
            // Array.Copy throws and QRData is nulled.
            if(QRData.Length != MaintenanceDataInfo.Total)
            {
                QRData = null;
                mLatestErrorMessage = "Maintenance data length is not correct";
                return;
            }
            
            try
            {
                //Identified the serial and model numbers indexes, now copy the serialnumbers into QRData
                Array.Copy(ModelNumberData, 0, QRData, MaintenanceDataInfo.ModelNumberIndex, MaintenanceDataInfo.ModelNumberDataSize);
                Array.Copy(SerialNumberData, 0, QRData, MaintenanceDataInfo.SerialNumberIndex, MaintenanceDataInfo.SerialNumberDataSize);
                  
                
            
            }
            catch
            {

                QRData = null;
                mLatestErrorMessage = "Failed to combine the QR Maintenance Data with the Serial and Model Number data";
                return;
               
            }

        }

        /// <summary>
        /// Returns the Printer's Model Number from the Data
        /// </summary>
        /// <param name="Data">Data from which Model Number will be retrieved</param>
        /// <returns></returns>
        public string GetModelNumber(byte[] Data)
        {
            if (Data == null)
                return string.Empty;


            byte[] modelNumberData = new byte[gModelNumberSize];
            // 34 is gModelNumberIndex (4) plus gModelNumberSize (30), the last byte read. The 30
            // ASCII hex characters become 15 bytes.
            if (Data.Length < 34) // Maintenance Data size 
                return string.Empty;
            for (int i = 0; i < gModelNumberSize; i++)
                modelNumberData[i] = Data[gModelNumberIndex + i];
            byte[] Converted_modelNumberData = GetConvertedData(modelNumberData, 0);

            return StringBytesToString(Converted_modelNumberData);
            
        }

        /// <summary>
        /// Retrieves the model number from the Export data
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        public string GetModelNumberFromImportData(byte[] Data)
        {
            string modelNumber = "";
            if (Data == null)
                return string.Empty;

            byte[] modelNumberData = new byte[gModelNumberSize];
            //Compare data size
            if (Data.Length < 46)
                return string.Empty;
            for (int i = 0; i < gModelNumberSize; i++)
                modelNumberData[i] = Data[gModelNumberInImportDataIndex + i];

            try
            {
                modelNumber = Encoding.ASCII.GetString(modelNumberData);

            }
            catch
            {
                return string.Empty;
            }

            return modelNumber;

        }
        /// <summary>
        /// Returns the converted data where the ascii representation of hex is actually converted into a Hex Value
        /// Data Entered 12345678 becomes 0x12345678
        /// Ex: 0x31 0x41 becomes 0x1A.
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="DataType">The data type of Data to return. If 0 every two ASCII hex characters become one byte. If 1 the data is returned unchanged</param>
        /// <returns></returns>
        public byte[] GetConvertedData(byte[] Data, int DataType)
        {
            byte num = 0;
            byte[] numArray = null;
            if (Data == null || Data.Length == 0)
            {
                return null;
            }
            if (DataType == 0)
            {
                // This assumes an even length. With an odd length, Data[index + 1] goes out of
                // range on the last pair and the method returns null.
                numArray = new byte[Data.Length / 2];

                for (int index = 0; index < Data.Length; index = index + 2)
                {
                    string strHexByte = "";
                    try
                    {
                        strHexByte += Convert.ToChar(Data[index]).ToString();
                        strHexByte += Convert.ToChar(Data[index + 1]).ToString();
                    }
                    catch
                    {
                        return null;
                    }
                    // Invalid hex such as "G1" makes StringToByte return 0 instead of failing, so
                    // bad characters become zero bytes silently.
                    num = StringToByte(strHexByte);
                    numArray[index / 2] = num;
                }
            }
            else if (DataType == 1)
            {
                numArray = Data;
            }
            return numArray;
        }
        /// <summary>
        /// Converts string into Hex Byte
        /// </summary>
        /// <param name="HexByte">Hex representation of string</param>
        /// <returns></returns>
        public byte StringToByte(string HexByte)
        {
            byte[] buffer = null;
            
            
                try
                {
                    // Only the first two characters are used. A string of odd length makes
                    // Substring throw, and the method then returns 0.
                    buffer = Enumerable.Range(0, HexByte.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(HexByte.Substring(x, 2), 16)).ToArray();
                }
                catch
                {
                    return 0;
                }
                if (buffer == null || buffer.Length == 0)
                    return 0;
                
               
            
            return buffer[0];
        }

        /// <summary>
        /// Converts a Byte array into the ASCII representation of the array
        /// Ex: 0x48 0x65 0x6C 0x6C 0x6F becomes "Hello" 
        /// </summary>
        /// <param name="DataArray">Byte Array to be converted</param>
        /// <returns></returns>
        public string StringBytesToString(byte[] DataArray)
        {
            string output = "";
            for (int i = 0; i < DataArray.Length; i++)
            {
                try
                {
                    // Each byte maps to the character with the same code (0–255), so bytes above
                    // 127 become Latin-1 characters rather than failing.
                    output = output + Convert.ToChar(DataArray[i]);
                }
                catch
                {
                    return string.Empty;
                }
                
            }
            return output;
        }

        /// <summary>
        /// Gets a list of error log QR data
        /// </summary>
        /// <param name="QR2Data">QRCode 2 Data</param>
        /// <returns></returns>
        public List<byte[]> GetListOfErrorLogData(byte[] QR2Data, int ErrorLogSize)
        {
            List<byte[]> listOfErrorLog = new List<byte[]>();
            if (QR2Data == null)
                return listOfErrorLog;

            // The buffer must hold 4 leading bytes plus 20 error logs. The expression equals 20 *
            // ErrorLogSize + 4; with an ErrorLogSize of 10, at least 84 bytes are needed.
            if (QR2Data.Length < ErrorLogSize + 19*ErrorLogSize+4)
                return listOfErrorLog;

            // At most 20 logs are read. The first log whose first four bytes are all 70 ends the
            // list early, and that log is not included.
            for (int i = 0; i < 20; i++)
            {
                byte[] errorLog = new byte[ErrorLogSize];
                for (int j = 0; j < ErrorLogSize; j++)
                {
                    // Log i occupies bytes 4 + i*ErrorLogSize up to 4 + (i+1)*ErrorLogSize - 1 of
                    // QR2Data.
                    errorLog[j] = QR2Data[j + (i * ErrorLogSize) + 4]; //First 4 bytes do not belong
                }

                // This check reads indexes 0 to 3, so ErrorLogSize must be at least 4 or this line
                // throws.
                if (errorLog[0] == 70 && errorLog[1] == 70 && errorLog[2] == 70 && errorLog[3] == 70)
                    return listOfErrorLog;

                listOfErrorLog.Add(errorLog);
            }

            return listOfErrorLog;
        }


        /// <summary>
        /// Lists all Maintenance information group by group
        /// </summary>
        /// <param name="XMLPath">XML file path</param>
        /// <param name="QR1Data">Data from which Maintenance information data will be extracted</param>
        /// <returns></returns>
        public List<MaintenanceGroup> ListAllPrinterInformationGroupMember(string XMLPath, PrinterType Printertype, byte[] QR1Data)
        {
            List<MaintenanceGroup> tempPrinterMaintenanceInformation = new List<MaintenanceGroup>();
            Stream xmlFile = null;
            try
            {
                xmlFile = App.GetResourceStream(new Uri(XMLPath,UriKind.RelativeOrAbsolute)).Stream;
            }
            catch
            {
                return null;
            }
            XDocument xmlDoc = new XDocument();
            try
            {
                xmlDoc = XDocument.Load(xmlFile);
            }
            catch (Exception)
            {
                return null;
            }
            XElement printerInformationElement = xmlDoc.Element("PrinterInformation");
            XElement QR1Information = null;
            if (printerInformationElement == null)
                return null;

            string[] supportedQR1Information = new string[0];

            if (Printertype == PrinterType.Clara)
                supportedQR1Information = mLimitation_Clara.SupportedQR1GroupNames;
            else if (Printertype == PrinterType.Amy)
                supportedQR1Information = mLimitation_Amy.SupportedQR1GroupNames;
            else
                supportedQR1Information = gSupportedQR1Information_GroupNames;

            // The loop always follows the order of the full group list, and unsupported groups add
            // a null placeholder. Position in the result therefore equals the gQR1TranslationCase
            // value, which ConvertMaintenanceInformation relies on.
            foreach (string groupName in gSupportedQR1Information_GroupNames)
            {
                MaintenanceGroup group = new MaintenanceGroup();

                if (!supportedQR1Information.Contains(groupName))
                {
                    tempPrinterMaintenanceInformation.Add(null);
                    continue;
                }

                // QR1Information keeps its value from the previous group, so a group missing from
                // the XML reuses the last group's element instead of returning null. Every child
                // of QRCode1 must carry a name attribute, or this line throws.
                foreach (XElement QR1 in printerInformationElement.Elements("QRCode1").Elements())
                {
                    if (QR1.Attribute("name").Value == groupName)
                    {
                        QR1Information = QR1;
                        break;
                    }
                }

                if (QR1Information == null)
                    return null;

                group.MaintenanceItems = new List<MaintenanceItem>();
                foreach (XElement element in QR1Information.Elements())
                {
                    MaintenanceItem item = new MaintenanceItem();

                    if (element.Attribute("index") == null || element.Attribute("size") == null)
                        return null;

                    //Contains keys that will define how the data will be translated into string on the printer information page.

                    item.Content = element.Attribute("content") == null ? null : element.Attribute("content").Value;
                    item.ConversionType = element.Attribute("conversiontype") == null ? 0 : Convert.ToInt32(element.Attribute("conversiontype").Value);
                    item.DataType = element.Attribute("datatype") == null ? 0 : Convert.ToInt32(element.Attribute("datatype").Value);
                    int index = Convert.ToInt32(element.Attribute("index").Value);
                    int size = Convert.ToInt32(element.Attribute("size").Value);
                    item.Data = new byte[size];

                    // Items whose index + size go past the data end the whole listing with null,
                    // not just that item.
                    if (QR1Data == null || QR1Data.Length < size + index)
                    {
                        return null;
                    }

                    for (int i = 0; i < size; i++)
                    {
                        item.Data[i] = QR1Data[i + index];
                    }

                    group.MaintenanceItems.Add(item);
                    // Name is set only when the group has items, so an empty group keeps a null
                    // Name.
                    group.Name = groupName;
                }

                tempPrinterMaintenanceInformation.Add(group);
            }

            return tempPrinterMaintenanceInformation;
        }


        /// <summary>
        /// Lists all Maintenance information group by group. Use only on QR Code 2
        /// </summary>
        /// <param name="XMLPath">XML file path</param>
        /// <param name="QR2Data">Data from which Maintenance information data will be extracted</param>
        /// <returns></returns>
        public List<MaintenanceGroup> ListAllErrorLogGroupMember(string XMLPath, PrinterType Printertype, byte[] QR2Data)
        {
            List<MaintenanceGroup> tempErrorLogInformation = new List<MaintenanceGroup>();
            Stream xmlFile = null;
            try
            {
                xmlFile = App.GetResourceStream(new Uri(XMLPath,UriKind.RelativeOrAbsolute)).Stream;
            }
            catch
            {
                return null;
            }
            XDocument xmlDoc = new XDocument();
            try
            {
                xmlDoc = XDocument.Load(xmlFile);
            }
            catch (Exception)
            {
                return null;
            }
            XElement printerInformationElement = xmlDoc.Element("PrinterInformation");
            XElement QR2Information = null;
            if (printerInformationElement == null)
                return null;

            string[] supportedQR2Information = new string[0];

            if (Printertype == PrinterType.Clara)
                supportedQR2Information = mLimitation_Clara.SupportedQR2GroupNames;
            else if (Printertype == PrinterType.Amy)
                supportedQR2Information = mLimitation_Amy.SupportedQR2GroupNames;
            else
                supportedQR2Information = gSupportedQR2Information_GroupNames;

            // The same positional rule as the QR1 list applies here. Slot order must match
            // gQR2TranslationCase.
            foreach (string groupName in gSupportedQR2Information_GroupNames)
            {
                MaintenanceGroup group = new MaintenanceGroup();

                if (!supportedQR2Information.Contains(groupName))
                {
                    tempErrorLogInformation.Add(null);
                    continue;
                }

                foreach (XElement QR2 in printerInformationElement.Elements("QRCode2").Elements())
                {
                    if (QR2.Attribute("name").Value == groupName)
                    {
                        QR2Information = QR2;
                        break;
                    }
                }

                if (QR2Information == null)
                    return null;

                group.MaintenanceItems = new List<MaintenanceItem>();
                foreach (XElement element in QR2Information.Elements())
                {
                    MaintenanceItem item = new MaintenanceItem();

                    if (element.Attribute("index") == null || element.Attribute("size") == null)
                        return null;

                    //Contains keys that will define how the data will be translated into string on the printer information page.

                    item.Content = element.Attribute("content") == null ? null : element.Attribute("content").Value;
                    item.ConversionType = element.Attribute("conversiontype") == null ? 0 : Convert.ToInt32(element.Attribute("conversiontype").Value);
                    item.DataType = element.Attribute("datatype") == null ? 0 : Convert.ToInt32(element.Attribute("datatype").Value);
                    int index = Convert.ToInt32(element.Attribute("index").Value);
                    int size = Convert.ToInt32(element.Attribute("size").Value);
                    item.Data = new byte[size];

                    if (QR2Data == null || QR2Data.Length < size + index)
                    {
                        return null;
                    }

                    for (int i = 0; i < size; i++)
                    {
                        item.Data[i] = QR2Data[i + index];
                    }

                    group.MaintenanceItems.Add(item);
                    group.Name = groupName;
                }

                tempErrorLogInformation.Add(group);
            }

            return tempErrorLogInformation;
        }

        /// <summary>
        /// Converts the maintenance information from the printer into the maintenance information class
        /// </summary>
        /// <param name="PrinterInfo">Printer to which translation will be applied</param>
        /// <param name="MaintenanceGroups">List of maintenance data items</param>
        /// <returns></returns>
        public PrinterMaintenanceInformation ConvertMaintenanceInformation(PrinterType PrinterInfo, List<MaintenanceGroup> MaintenanceGroups)
        {
            PrinterMaintenanceInformation resultInformation = new PrinterMaintenanceInformation();
            int listCase = 0;

            if (MaintenanceGroups == null)
                return null;

            // listCase is the position in the list, and it also advances past null placeholders,
            // so it matches the enum values only if the list came from
            // ListAllPrinterInformationGroupMember.
            foreach (MaintenanceGroup group in MaintenanceGroups)
            {
                if (group == null)
                {
                    listCase++;
                    continue;
                }

                foreach (MaintenanceItem item in group.MaintenanceItems)
                {
                    switch (listCase)
                    {
                        case (int)gQR1TranslationCase.printerInformation:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string data = mLimitation_Clara.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode1");
                                // Dictionary.Add throws on a duplicate Content key, so item
                                // contents must be unique within each group.
                                resultInformation.ModelInformation.Add(item.Content, data);
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                    string data = mLimitation_Amy.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode1");
                                resultInformation.ModelInformation.Add(item.Content, data);
                            }
                            else
                                return null;

                            break;
                        case (int)gQR1TranslationCase.firmwareRevision:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string data = mLimitation_Clara.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode1");
                                resultInformation.FirmwareRevision.Add(item.Content, data);
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                    string data = mLimitation_Amy.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode1");
                                resultInformation.FirmwareRevision.Add(item.Content, data);
                            }
                            else
                                return null;
                            break;
                        case (int)gQR1TranslationCase.printerConfiguration:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string data = mLimitation_Clara.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode1");
                                resultInformation.PrinterConfiguration.Add(item.Content, data);
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                    string data = mLimitation_Amy.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode1");
                                resultInformation.PrinterConfiguration.Add(item.Content, data);
                            }
                            else
                                return null;
                            break;
                        case (int)gQR1TranslationCase.tallyInformation:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string data = mLimitation_Clara.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode1");
                                resultInformation.TallyInformation.Add(item.Content, data);
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                    string data = mLimitation_Amy.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode1");
                                resultInformation.TallyInformation.Add(item.Content, data);
                            }
                            else
                                return null;
                            break;
                        case (int)gQR1TranslationCase.cutCycleTime:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string data = mLimitation_Clara.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode1");
                                resultInformation.CutCycleTime.Add(item.Content, data);
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                    string data = mLimitation_Amy.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode1");
                                resultInformation.CutCycleTime.Add(item.Content, data);
                            }
                            else
                                return null;
                            break;
                        case (int)gQR1TranslationCase.sensorCalibrationValue:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string data = mLimitation_Clara.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode1");
                                resultInformation.SensorCalibrationValue.Add(item.Content, data);
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                    string data = mLimitation_Amy.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode1");
                                resultInformation.SensorCalibrationValue.Add(item.Content, data);
                            }
                            else
                                return null;
                            break;
                        case (int)gQR1TranslationCase.currentSensorValue:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string data = mLimitation_Clara.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode1");
                                resultInformation.CurrentSensorValue.Add(item.Content, data);
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                    string data = mLimitation_Amy.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode1");
                                resultInformation.CurrentSensorValue.Add(item.Content, data);
                            }
                            else
                                return null;
                            break;
                        case (int)gQR1TranslationCase.otherSensorStatus:
                            //Sensor Status 
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string data = mLimitation_Clara.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode1");
                                resultInformation.PrinterStatus.Add(data);
                            } // Printer State (QR1Data)
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                    string data = mLimitation_Amy.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode1");
                                resultInformation.PrinterStatus.Add(data);
                            }
                            else
                                return null;
                            break;
                    }
                }
                listCase++;
            }

            return resultInformation;
        }


        /// <summary>
        /// Converts the maintenance information from the printer into the maintenance information class
        /// </summary>
        /// <param name="PrinterInfo">Printer to which translation will be applied</param>
        /// <param name="MaintenanceGroups">List of maintenance data items</param>
        /// <returns></returns>
        public MaintenanceErrorLog ConvertErrorLogInformation(PrinterType PrinterInfo, List<MaintenanceGroup> MaintenanceGroups)
        {
            MaintenanceErrorLog resultInformation = new MaintenanceErrorLog();
            if (MaintenanceGroups == null)
                return null;

            int listCase = 0;
            foreach (MaintenanceGroup group in MaintenanceGroups)
            {
                if (group == null)
                {
                    listCase++;
                    continue;
                }

                foreach (MaintenanceItem item in group.MaintenanceItems)
                {
                    switch (listCase)
                    {
                        case (int)gQR2TranslationCase.ErrorIDNumber:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string data = mLimitation_Clara.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode2");
                                // The converted text must be numeric, or Convert.ToInt32 throws.
                                // That exception is not caught here.
                                resultInformation.ErrorID = Convert.ToInt32(data);
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                    string data = mLimitation_Amy.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode2");
                                resultInformation.ErrorID = Convert.ToInt32(data);
                            }
                            else
                                return null;
                            break;
                        case (int)gQR2TranslationCase.HoursONTally:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string data = mLimitation_Clara.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode2");
                                resultInformation.HoursON = Convert.ToInt64(data);
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                    string data = mLimitation_Amy.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode2");
                                resultInformation.HoursON = Convert.ToInt64(data);
                            }
                            else
                                return null;
                            break;
                        case (int)gQR2TranslationCase.ErrorCodeInformation:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string data = mLimitation_Clara.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode2");
                                // ErrorCode and PrinterStatus join every item's text in XML order.
                                resultInformation.ErrorCode += data;
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                    string data = mLimitation_Amy.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode2");
                                resultInformation.ErrorCode += data;
                            }
                            else
                                return null;
                            break;
                        case (int)gQR2TranslationCase.PrinterStatus:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string data = mLimitation_Clara.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode2");
                                resultInformation.PrinterStatus += data;
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                    string data = mLimitation_Amy.StartMaintenanceDataConversion(item.Content, item.DataType, item.ConversionType, item.Data, group.Name, "QRCode2");
                                resultInformation.PrinterStatus += data;
                            }
                            else
                                return null;
                            break;
                    }
                }
                listCase++;
            }

            return resultInformation;
        }

        /// <summary>
        /// Reads the Modelnumber data from the printer
        /// </summary>
        /// <param name="PrinterInfo">Printer Information that will be read</param>
        /// <param name="ZaldefenIf">ZALDEFENInterface that will be used to communicate with printer</param>
        /// <returns></returns>
        public int GetModelNumber(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, ref byte[] ReturnedBytes)
        {
            if (PrinterInfo.Type == PrinterType.Clara)
                return mLimitation_Clara.GetModelNumber(PrinterInfo, ZaldefenIf, ref ReturnedBytes);

            else if (PrinterInfo.Type == PrinterType.Amy)
                return mLimitation_Amy.GetModelNumber(PrinterInfo, ZaldefenIf, ref ReturnedBytes);
            else
                return 0;
        }

        /// <summary>
        /// Reads the Serial Number data from the printer
        /// </summary>
        /// <param name="PrinterInfo">Printer Information that will be read</param>
        /// <param name="ZaldefenIf">ZALDEFENInterface that will be used to communicate with printer</param>
        /// <returns></returns>
        public int GetSerialNumber(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, ref byte[] ReturnedBytes)
        {
            if (PrinterInfo.Type == PrinterType.Clara)
                return mLimitation_Clara.GetSerialNumber(PrinterInfo, ZaldefenIf, ref ReturnedBytes);

            else if (PrinterInfo.Type == PrinterType.Amy)
                return mLimitation_Amy.GetSerialNumber(PrinterInfo, ZaldefenIf, ref ReturnedBytes);
            else
                return 0;
        }


        /// <summary>
        /// Returns whether or not the printer is in near end condition
        /// </summary>
        /// <param name="PrinterInfo"></param>
        /// <param name="ZaldefenIf"></param>
        /// <returns></returns>
        public bool? IsPrinterInNearEndCondition(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, ref byte[] ReturnedBytes)
        {
            if (PrinterInfo.Type == PrinterType.Clara)
                return mLimitation_Clara.IsPrinterInNearEndCondition(PrinterInfo, ZaldefenIf, ref ReturnedBytes);

            else if (PrinterInfo.Type == PrinterType.Amy)
                return mLimitation_Amy.IsPrinterInNearEndCondition(PrinterInfo, ZaldefenIf, ref ReturnedBytes);

            // null means the printer type has no near-end check, as distinct from false.
            return null;
        }

        /// <summary>
        /// Create a Maintenance information class
        /// </summary>
        /// <param name="PrinterInfo">Printer information that will be read</param>
        /// <param name="ZaldefenIf">ZALDEFENInterface that will be used to communicate with printer</param>
        /// <returns></returns>
        public PrinterMaintenanceInformation CreateMaintenanceInformation(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf ) 
        {
            PrinterMaintenanceInformation resultMaintenanceInformation = new PrinterMaintenanceInformation();
            mLatestErrorMessage = string.Empty;
            resultMaintenanceInformation.Printer = PrinterInfo.Type;
            string XMLPath = GetXMLPath(PrinterInfo.Type);
            // GetXMLPath returns an empty string for printer types it does not handle.
            if (XMLPath == string.Empty)
                return null;

            IconName = GetIconName(XMLPath);

            // A missing or unreadable XML, or one without an icon attribute, gives an empty icon
            // name, and the method stops here.
            if (IconName == string.Empty)
                return null;

            MaintenanceData mData = GetMaintenanceDataSize(XMLPath);
            if (mData == null)
                return null;

            byte[] Data = GetMaintenanceData(PrinterInfo,ZaldefenIf,mData.Total);
            if (Data == null)
            {
                mLatestErrorMessage = "Failed to get data from printer. Please make sure the correct printer is connected to the PC";
                return null;
            }


            byte[] printerSerialNumberRawData = null;
            if (GetSerialNumber(PrinterInfo, ZaldefenIf, ref printerSerialNumberRawData) <= 0)
            {
                
                mLatestErrorMessage = "Failed to get serial number from printer. Please make sure the correct printer is connected to the PC";
                return null;
            }

            byte[] printerModelNumberRawData = null;
            if (GetModelNumber(PrinterInfo, ZaldefenIf, ref printerModelNumberRawData) <= 0)
            {
                mLatestErrorMessage = "Failed to get model number from printer. Please make sure the correct printer is connected to the PC";
                return null;
            }

            if (printerSerialNumberRawData == null || printerModelNumberRawData == null)
            {
                mLatestErrorMessage = "Failed to get data from printer. Please make sure the correct printer is connected to the PC";
                return null;
            }

            // This must run before SeparateQRData so that QR1 and QR2 already contain the serial
            // and model numbers read separately from the printer.
            CombinePrinterIDNumberToQRData(ref Data, printerModelNumberRawData, printerSerialNumberRawData, mData);

            if (Data == null)
                return null;

            RawMaintenanceData = Data;
            byte[] QR1Data = null;
            byte[] QR2Data = null;
            SeparateQRData(Data, mData.QR1Size, mData.QR2Size, ref QR1Data, ref QR2Data);


            List<MaintenanceGroup> group = ListAllPrinterInformationGroupMember(XMLPath, PrinterInfo.Type, QR1Data);
            if (group == null)
                return null;

            // ConvertMaintenanceInformation builds a new object, so the Printer value set at the
            // start is replaced. As in the import path, Printer is set again.
            resultMaintenanceInformation = ConvertMaintenanceInformation(PrinterInfo.Type, group);
            resultMaintenanceInformation.Printer = PrinterInfo.Type;

            List<byte[]> listOfQR2Data = GetListOfErrorLogData(QR2Data, mData.ErrorLogSize);

            foreach (byte[] datum in listOfQR2Data)
            {
                List<MaintenanceGroup> QR2Group = ListAllErrorLogGroupMember(XMLPath, PrinterInfo.Type,datum);
                // A null QR2Group gives a null error log, and that null is still added to
                // ErrorLogs.
                MaintenanceErrorLog errorLog = ConvertErrorLogInformation(PrinterInfo.Type, QR2Group);
                resultMaintenanceInformation.ErrorLogs.Add(errorLog);
            }
            
            return resultMaintenanceInformation;
        }

       
        
        /// <summary>
        /// Retrieves the Maintenance Data from a Import Export memory array
        /// </summary>
        public byte[] RetrieveRawMaintenanceDataFromImportData(byte[] ImportData, int StartIndex, int Size)
        {
            byte[] maintenanceData = new byte[Size];
            try
            {
                for (int i = 0; i < Size; i++)
                {
                    maintenanceData[i] = ImportData[StartIndex + i];

                }


            }
            catch
            {

                return null;

            }

            return maintenanceData;
        }
        /// <summary>
        /// Create maintenance information using imported memory and converting the Memory into the Printer Maintenance Information
        /// </summary>
        /// <param name="FileMaintenanceData">Memory array that containsw all data for importing printer information</param>
        /// <returns></returns>
        public PrinterMaintenanceInformation CreateMaintenanceInformationFromLog(byte[] FileMaintenanceData)
        {
            PrinterMaintenanceInformation maintenanceInformation = new PrinterMaintenanceInformation();

            mLatestErrorMessage = string.Empty;
            //Check if data integrity is okay

            byte[] checkSum = CheckSum.CheckSumAnalyzer.CalculateCheckSum(FileMaintenanceData);

            // The checksum over the whole exported file, trailing check bytes included, must come
            // out as two zero bytes for the file to be accepted. The check bytes come from
            // CalculateCheckSumCheckBytes in ModifyBinaryExportData.
            if (checkSum[0] != 0 || checkSum[1] != 0)
            {
                mLatestErrorMessage = "Failed to create Maintenance information. \r\nChecksum is mismatched. \r\nPlease make sure the file has not been corrupted.";
                return null;
            }



            if (GetModelNumberFromImportData(FileMaintenanceData) == string.Empty)
            {

                return null;
            }
            //Check if printer model number is correct

            string modelNumber = GetModelNumberFromImportData(FileMaintenanceData).Substring(0, 8);

            PrinterType printerType = PrinterType.UnknownPrinter;

            if (modelNumber == mLimitation_Clara.GetModelNumber())
                printerType = PrinterType.Clara;
            else if (modelNumber == mLimitation_Amy.GetModelNumber())
                printerType = PrinterType.Amy;
            else
            {
                mLatestErrorMessage = "Failed to create Maintenance information. \r\nPlease make sure if the file size is correct or Printer Model Number information is registered";
                return null;
            }

            string XMLPath = GetXMLPath(printerType);
            IconName = GetIconName(XMLPath);

            MaintenanceData mData = GetMaintenanceDataSize(XMLPath);
            if (mData == null)
                return null;

            //Incorrect data amount

            if (FileMaintenanceData.Length != (mData.Total + gAdditionalImportDataSize))
            {
                return null;
            }


            // The maintenance block starts at byte 24 of the exported file. That leaves 2 trailing
            // bytes of the 26 extra bytes after the block.
            byte[] maintenanceData = RetrieveRawMaintenanceDataFromImportData(FileMaintenanceData, gMaintenanceDataStartIndex, mData.Total);

            if (maintenanceData == null)
                return null;

            if (maintenanceData.Length != mData.Total)
                return null;
            RawMaintenanceData = maintenanceData;

            byte[] QR1Data = null;
            byte[] QR2Data = null;

            SeparateQRData(maintenanceData, mData.QR1Size, mData.QR2Size, ref QR1Data, ref QR2Data);

            List<MaintenanceGroup> group = ListAllPrinterInformationGroupMember(XMLPath, printerType, QR1Data);
            if (group == null)
                return null;

            maintenanceInformation = ConvertMaintenanceInformation(printerType, group);

            List<byte[]> listOfQR2Data = GetListOfErrorLogData(QR2Data, mData.ErrorLogSize);

            foreach (byte[] datum in listOfQR2Data)
            {
                List<MaintenanceGroup> QR2Group = ListAllErrorLogGroupMember(XMLPath, printerType, datum);
                MaintenanceErrorLog errorLog = ConvertErrorLogInformation(printerType, QR2Group);
                maintenanceInformation.ErrorLogs.Add(errorLog);
            }

            // Printer is set after conversion because ConvertMaintenanceInformation returns a new
            // object.
            maintenanceInformation.Printer = printerType;

            return maintenanceInformation;
        }

        /// <summary>
        /// Tries to perform a healthcheck
        /// </summary>
        /// <param name="MaintenanceInfo">Maintenance information to analyze</param>
        /// <param name="Printertype">Printer information</param>
        /// <param name="Results">List of errors that healthcheck has pointed out</param>
        /// <param name="OperatingHour">Operating Hour</param>
        /// <param name="Type">0 for Thermal Head, 1 for Cutter Unit, 2 for Sensor, 3 for Imminent replacement check, 4 is not supported</param>
        public bool TryPerformHealthCheck(PrinterMaintenanceInformation MaintenanceInfo, PrinterType Printertype, out  List<ErrorType> Results, out List<string> Messages, int OperatingHour, int Type)
        {
            Results = new List<ErrorType>();
            Messages = new List<string>();
            if (MaintenanceInfo == null)
                return false;

            //Type 0 is for Printer Thermal head health check
            //Type 1 is for Printer Cutter Unit health check

            if (Type == 0)
            {
                if (Printertype == PrinterType.Clara)
                    return mLimitation_Clara.TryPerformThermalHeadHealthCheck(MaintenanceInfo,out Results,out Messages);
                else if (Printertype == PrinterType.Amy)
                    return mLimitation_Amy.TryPerformThermalHeadHealthCheck(MaintenanceInfo, out Results, out Messages);
                return false;
            }

            if (Type == 1)
            {
                if (Printertype == PrinterType.Clara)
                    return mLimitation_Clara.TryPerformCutterHealthCheck(MaintenanceInfo, out Results, out Messages);
                else if (Printertype == PrinterType.Amy)
                    return mLimitation_Amy.TryPerformCutterHealthCheck(MaintenanceInfo, out Results, out Messages);
                return false;
            }

            if (Type == 2)
            {
                if (Printertype == PrinterType.Clara)
                    return mLimitation_Clara.TryPerformSensorHealthCheck(MaintenanceInfo, out Results, out Messages);
                else if (Printertype == PrinterType.Amy)
                    return mLimitation_Amy.TryPerformSensorHealthCheck(MaintenanceInfo, out Results, out Messages);
                return false;
            }

            if (Type == 3)
            {
                if (Printertype == PrinterType.Clara)
                    return mLimitation_Clara.TryPerformImminentHealthCheck(MaintenanceInfo,OperatingHour, out Results, out Messages);
                else if (Printertype == PrinterType.Amy)
                    return mLimitation_Amy.TryPerformImminentHealthCheck(MaintenanceInfo, OperatingHour, out Results, out Messages);
                return false;
            }

            if (Type == 4)
            {


                return false;
            }
            // A Type above 4 or below 0 returns true with empty results. Type 4 returns false.
            return true;

        }

        /// <summary>
        /// Modifies binary to create compatible data
        /// </summary>
        /// <param name="PrinterModel">Printer information</param>
        /// <param name="InputArray">Input data</param>
        public byte[] ModifyBinaryExportData(PrinterType PrinterModel, byte[] InputArray)
        {
             List<byte> resultData = new List<byte>();
            try
            {
                byte[] modelNumberData;
                if (PrinterModel == PrinterType.Clara)
                    modelNumberData = Encoding.ASCII.GetBytes(mLimitation_Clara.GetModelNumber());
                else if (PrinterModel == PrinterType.Amy)
                    modelNumberData = Encoding.ASCII.GetBytes(mLimitation_Amy.GetModelNumber());
                else
                    return null;

                string applicationVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                 
                string[] seperatedApplicationVersion = applicationVersion.Split('.');
                 applicationVersion = "V";
                int numberCounter = 0;
                foreach (string splitString in seperatedApplicationVersion)
                {
                   
                     numberCounter++;
                    for (int i = 0; i < 3 - splitString.Length; i++)
                    {
                        applicationVersion += "0";
                    }
                    
                     applicationVersion += numberCounter == 4 ? splitString : splitString + ".";
                }
                // The export layout is version text, then model number text, then the input data,
                // then the check bytes. The checksum is calculated over the first three, so it
                // must be appended last.
                resultData.AddRange(Encoding.ASCII.GetBytes(applicationVersion));
                resultData.AddRange(modelNumberData);
                resultData.AddRange(InputArray);





                byte[] checkSumBytes = CheckSum.CheckSumAnalyzer.CalculateCheckSumCheckBytes(resultData.ToArray());
                resultData.AddRange(checkSumBytes);




            }
            catch
            {
                return null;
            }

            return resultData.ToArray();

        }

        public int TCPAuthentification(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, string UserName, string Password, ref bool IsVerificationSuccessfull)
        {

            IsVerificationSuccessfull = false;

            if (PrinterInfo.Type == PrinterType.Clara)
                return mLimitation_Clara.TCPAuthentification(PrinterInfo, ZaldefenIf, UserName, Password, ref IsVerificationSuccessfull);
            else if (PrinterInfo.Type == PrinterType.Amy)
                return mLimitation_Amy.TCPAuthentification(PrinterInfo, ZaldefenIf, UserName, Password, ref IsVerificationSuccessfull);
            else
                return 0;
        }

        public int TCPAuthentification(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, string AuthPassword)
        {
            if (PrinterInfo.Type == PrinterType.Clara)
                return mLimitation_Clara.TCPAuthentification(PrinterInfo, ZaldefenIf, AuthPassword);
            else if (PrinterInfo.Type == PrinterType.Amy)
                return mLimitation_Amy.TCPAuthentification(PrinterInfo, ZaldefenIf, AuthPassword);

            // Unlike the other overload, an unknown printer type here returns -1 rather than 0.
            return -1;
        }

        /// <summary>
        /// Retrieves the Ethernet Mac address from the printer
        /// </summary>
        public string GetEthernetMacAddress(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            if (PrinterInfo.Type == PrinterType.Clara)
                return mLimitation_Clara.GetEthernetMacAddress(PrinterInfo, ZaldefenIf);
            else if (PrinterInfo.Type == PrinterType.Amy)
                return mLimitation_Amy.GetEthernetMacAddress(PrinterInfo, ZaldefenIf);
            else
                return "";
        }


        /// <summary>
        /// Returns last error that happened with the CreateMaintenanceInformation()
        /// </summary>
        public string GetLastError()
        {
            return mLatestErrorMessage;
        }

        /// <summary>
        /// Analyzes the overall Maintenance Data size and QR1 and QR2 Data range
        /// </summary>

        public class MaintenanceData
        {
            /// <summary>
            /// Gets / Sets QR1 Data size
            /// </summary>
            public int QR1Size { get; set; }

            /// <summary>
            /// Gets / Sets QR2 Data size
            /// </summary>
            public int QR2Size { get; set; }

            /// <summary>
            /// Gets / Sets Serial number index
            /// </summary>
            public int SerialNumberIndex { get; set; }

            /// <summary>
            /// Gets / Sets Serial number data size
            /// </summary>
            public int SerialNumberDataSize { get; set; }

            /// <summary>
            /// Gets / Sets Model number index
            /// </summary>
            public int ModelNumberIndex { get; set; }


            /// <summary>
            /// Gets / Sets Model number data size
            /// </summary>

            public int ModelNumberDataSize { get; set; }

            /// <summary>
            /// Gets / Sets Printer current status index
            /// </summary>
            public int PrinterStatusIndex { get; set; }

            /// <summary>
            /// Gets / Sets Error Log Size
            /// </summary>
            public int ErrorLogSize { get; set; }

            /// <summary>
            /// Gets Total size of maintenance data
            /// </summary>
            public int Total
            {
                get
                {
                    // Total is the combined length expected from the printer, and the length
                    // expected inside an exported file excluding its 26 extra bytes.
                    return (QR1Size + QR2Size);
                }
            }
        }

        //Contains Maintenance data definitions
        public class MaintenanceGroup
        {
            /// <summary>
            /// Gets / Sets Group Name
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Gets / Sets List of maintenanceitem
            /// </summary>
            public List<MaintenanceItem> MaintenanceItems { get; set; }
        }

        public class MaintenanceItem
        {
            /// <summary>
            /// Gets / Sets Text content of maintenanceitem
            /// </summary>
            public string Content { get; set; }

            /// <summary>
            /// Gets / Sets Data of maintenanceitem
            /// </summary>
            public byte[] Data { get; set; }

            /// <summary>
            /// Gets / Sets Conversion Type of maintenancedata
            /// </summary>
            public int ConversionType { get; set; }

            /// <summary>
            /// Gets / Sets Data Type of maintenanceitem
            /// </summary>
            public int DataType { get; set; }

           
        }
    }
}
