using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using CheckSum;
using BaseWindowSystem;
using System.Xml.Linq;
using System.Linq.Expressions;
using System.Reflection;
using CalriTec.PrinterHealthPrediction.Printer;
using EvveNex;
using ValviRia;
using System.Text;

namespace CalriTec.PrinterHealthPrediction
{
    internal class Limitation
    {
        static private string[] gSupportedQR1Information_GroupNames = new string[]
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
        static private string[] gSupportedQR2Information_GroupNames = new string[]
        {
            "ErrorIDNumber",
            "ErrorCodeInformation",
            "PrinterStatus",
            "HoursONTally"
        };

        private enum gQR1TranslationCase
        {
            printerInformation,
            firmwareRevision,
            printerConfiguration,
            tallyInformation,
            currentSensorValue,
            sensorCalibrationValue,
            cutCycleTime,
            otherSensorStatus,
        }

        private enum gQR2TranslationCase
        {
            ErrorIDNumber,
            ErrorCodeInformation,
            PrinterStatus,
            HoursONTally,
        }

        public class MaintenanceData
        {
            public int QR1Size { get; set; }
            public int QR2Size { get; set; }
            public int ErrorLogSize { get; set; }
            /// <summary>
            /// Total covers the bytes requested from the printer. ErrorLogSize is the length of
            /// each error log inside QR2 and is not part of the total.
            /// </summary>
            public int Total { get { return QR1Size + QR2Size; } }
        }

        public class MaintenanceGroup
        {
            public string Name { get; set; }
            public List<MaintenanceItem> MaintenanceItems { get; set; }
        }

        public class MaintenanceItem
        {
            public string Content { get; set; }
            public byte[] Data { get; set; }
            public int ConversionType { get; set; }
            public int DataType { get; set; }
        }

        public byte[] RawMaintenanceData;

        ClaraLimitation mLimitation_Clara;
        AmyLimitation mLimitation_Amy;
        ZALDEFENLog mLog;
        public String IconName = "";

        /// <summary>
        /// Offset and length of the model number inside import data and inside raw maintenance
        /// data. Raw data holds it as 30 hex-text bytes, which decode to 15 bytes. Import data
        /// holds it as 30 plain ASCII bytes.
        /// </summary>
        const int gModelNumberInImportDataIndex = 16;
        const int gModelNumberIndex = 4;
        const int gModelNumberSize = 30;
        const int gMaintenanceDataStartIndex = 24;
        const int gAdditionalImportDataSize = 26;
        private string mLatestErrorMessage = "";
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Log"></param>
        public Limitation(ZALDEFENLog Log)
        {
            mLimitation_Clara = new ClaraLimitation(Log);
            mLimitation_Amy = new AmyLimitation(Log);
            mLog = Log;
        }

        /// <summary>
        /// This function returns the Limitation XML File name depending on the printer type.
        /// </summary>
        /// <param name="PrinterInfo"></param>
        /// <returns></returns>
        public String GetXMLPath(PrinterType PrinterInfo)
        {
            if (PrinterInfo == PrinterType.Clara)
                return mLimitation_Clara.GetXMLPath();
            else if (PrinterInfo == PrinterType.Amy)
                return mLimitation_Amy.GetXMLPath();
            return String.Empty;
        }

        /// <summary>
        /// This function extracts print model icon name tag from Limitation.
        /// </summary>
        /// <param name="XMLPath"></param>
        /// <returns></returns>
        public string GetIconName(String XMLPath)
        {
            Stream stream = null;
            try
            {
                // Limitation files are read as application resources, so XMLPath must be a
                // resource URI. A missing resource gives an empty icon name, which
                // CreateMaintenanceInformation treats as failure.
                stream = Application.GetResourceStream(new Uri(XMLPath, UriKind.RelativeOrAbsolute)).Stream;
            }
            catch
            {
                return "";
            }
            String retStr = "";

            XDocument PrinterLimitation = new XDocument();
            try
            {
                PrinterLimitation = XDocument.Load(stream);
            }
            catch (Exception)
            {
                return retStr;
            }

            XElement PrinterInformation = PrinterLimitation.Element("PrinterInformation");
            if (PrinterInformation == null)
            {
                return retStr;
            }

            if (PrinterInformation.Attribute("icon") == null)
            {
                return retStr;
            }
            retStr = PrinterInformation.Attribute("icon").Value;

            return retStr;
        }

        /// <summary>
        /// This function extracts total Maintenance Data size from Limitation.
        /// </summary>
        /// <param name="XMLPath"></param>
        /// <returns></returns>
        public MaintenanceData GetMaintenanceDataSize(String XMLPath)
        {
            MaintenanceData MaintenanceSize = new MaintenanceData();
            Stream stream = null;
            try
            {
                stream = Application.GetResourceStream(new Uri(XMLPath, UriKind.RelativeOrAbsolute)).Stream;
            }
            catch
            {
                return null;
            }

            XDocument PrinterLimitation = new XDocument();
            try
            {
                PrinterLimitation = XDocument.Load(stream);
            }
            catch (Exception)
            {
                return null;
            }

            XElement PrinterInformation = PrinterLimitation.Element("PrinterInformation");
            if (PrinterInformation == null)
            {
                return null;
            }
            XElement elem_QR1 = PrinterInformation.Element("QRCode1");
            if (elem_QR1 == null)
                return null;
            if (elem_QR1.Attribute("size") == null)
                return null;
            XElement elem_QR2 = PrinterInformation.Element("QRCode2");
            if (elem_QR2 == null)
                return null;
            if (elem_QR2.Attribute("size") == null)
                return null;
            if (elem_QR2.Attribute("errorlogsize") == null)
                return null;

            // A non-numeric size attribute throws here and is not caught, unlike the
            // missing-attribute cases, which return null.
            MaintenanceSize.QR1Size = Convert.ToInt32(elem_QR1.Attribute("size").Value);
            MaintenanceSize.QR2Size = Convert.ToInt32(elem_QR2.Attribute("size").Value);
            MaintenanceSize.ErrorLogSize = Convert.ToInt32(elem_QR2.Attribute("errorlogsize").Value);
            return MaintenanceSize;
        }

        public byte[] GetMaintenanceData(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, int ReceiveSize)
        {
            byte[] Data = new byte[ReceiveSize];
            if (PrinterInfo.Type == PrinterType.Clara)
            {
                if (mLimitation_Clara.GetMaintenanceData(PrinterInfo, ZaldefenIf, (uint)ReceiveSize, ref Data) <= 0)
                {
                    return null;
                }
            }
            else if (PrinterInfo.Type == PrinterType.Amy)
            {
                if (mLimitation_Amy.GetMaintenanceData(PrinterInfo, ZaldefenIf, (uint)ReceiveSize, ref Data) <= 0)
                {
                    return null;
                }
            }
            else
                return null;

            return Data;
        }

        /// <summary>
        /// This function separates 1 Maintenance Command Data into 2 QR Codes Data.
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="QR1Size"></param>
        /// <param name="QR2Size"></param>
        /// <param name="QR1Data"></param>
        /// <param name="QR2Data"></param>
        public void SeparateQRData(byte[] Data, int QR1Size, int QR2Size, ref byte[] QR1Data, ref byte[] QR2Data)
        {
            if (Data == null)
            {
                QR1Data = null;
                QR2Data = null;
                return;
            }
            //check whether Data contains 2 QR Codes.
            if (Data.Length != (QR1Size + QR2Size))
            {
                QR1Data = null;
                QR2Data = null;
                this.mLatestErrorMessage = "Maintenance data length is not correct";
                return;
            }

            QR1Data = new byte[QR1Size];
            QR2Data = new byte[QR2Size];

            for (int i = 0; i < QR1Size; i++)
            {
                QR1Data[i] = Data[i];
            }
            for (int i = 0; i < QR2Size; i++)
            {
                QR2Data[i] = Data[i + QR1Size];
            }
        }

        /// <summary>
        /// This function creates modelnumber byte array from Maintenance Data. 
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        public String GetModelNumber(byte[] Data)
        {
            if (Data == null)
                return String.Empty;
            byte[] ModelNumberData = new byte[gModelNumberSize];
            if (Data.Length < gModelNumberIndex + gModelNumberSize)
                return String.Empty;
            for (int i = 0; i < gModelNumberSize; i++)
            {
                ModelNumberData[i] = Data[gModelNumberIndex + i];
            }
            byte[] ModelNumber = GetConvertedData(ModelNumberData, 0);
            return StringBytesToString(ModelNumber);

        }

        /// <summary>
        /// This function creates modelnumber byte array from Import Data. 
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        public String GetModelNumberFromImportData(byte[] Data)
        {
            string retStr = "";

            if (Data == null)
                return String.Empty;
            byte[] BinaryModelNumber = new byte[gModelNumberSize];
            if (Data.Length < gModelNumberInImportDataIndex + gModelNumberSize)
                return String.Empty;
            for (int i = 0; i < gModelNumberSize; i++)
            {
                BinaryModelNumber[i] = Data[gModelNumberInImportDataIndex + i];
            }
            try
            {
                // Import data holds the model number as plain ASCII, unlike raw maintenance data,
                // where it is hex text. Bytes above 0x7F decode as '?' rather than throwing.
                retStr = Encoding.ASCII.GetString(BinaryModelNumber);
            }
            catch(Exception)
            {
                return string.Empty;
            }

            return retStr;
        }


        /// <summary>
        /// This function takes string input and convert to byte array
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="DataType"></param>
        /// <returns></returns>
        public byte[] GetConvertedData(byte[] Data, int DataType)
        {
            byte ConvertedData = 0x00;
            byte[] ConvertedDataArray = null;

            if (Data == null || Data.Length == 0)
                return null;

            if (DataType == 0)
            {
                // Type 0 treats the input as hex text, two characters per output byte, so 30 input
                // bytes become 15. With an odd length the last pair reads out of range and the
                // whole result becomes null.
                ConvertedDataArray = new byte[Data.Length / 2];
                for (int Index = 0; Index < Data.Length; Index += 2)
                {
                    string HexData = "";
                    try
                    {
                        HexData += Convert.ToChar(Data[Index]);
                        HexData += Convert.ToChar(Data[Index + 1]);
                    }
                    catch(Exception)
                    {
                        return null;
                    }
                    // An invalid hex pair does not fail here. StringToByte turns it into 0x00, so
                    // bad text shows up as zero bytes in the result.
                    ConvertedData = StringToByte(HexData);
                    ConvertedDataArray[Index / 2] = ConvertedData;
                }
            }
            else if (DataType == 1)
            {
                // Type 1 returns the input array itself, not a copy. Any other type value returns
                // null.
                ConvertedDataArray = Data;
            }
            return ConvertedDataArray;
        }

        /// <summary>
        /// This function takes in string with maximum length of 2 containing letter or number
        /// and convert to byte value inside range of byte. (0x00~0xFF)
        /// </summary>
        /// <param name="HexByte"></param>
        /// <returns></returns>
        public byte StringToByte(string HexByte)
        {
            byte[] DataArray = null;
            try
            {
                // Only the first byte of the parsed result is returned. A one-character string
                // throws in Substring and yields 0x00, as does any non-hex text.
                DataArray = Enumerable.Range(0, HexByte.Length)
                         .Where(x => x % 2 == 0)
                         .Select(x => Convert.ToByte(HexByte.Substring(x, 2), 16))
                         .ToArray();

            }
            catch (Exception)
            {
                return 0x00;
            }
            if (DataArray == null)
                return 0x00;
            if (DataArray.Length == 0)
                return 0x00;
            return DataArray[0];
        }

        /// <summary>
        /// This function takes in string byte array and return a string
        /// </summary>
        /// <param name="DataArray"></param>
        /// <returns></returns>
        public string StringBytesToString(byte[] DataArray)
        {
            string RetString = "";
            for (int Index = 0; Index < DataArray.Length; Index++)
            {
                try
                {
                    RetString += Convert.ToChar(DataArray[Index]);
                }
                catch (Exception)
                {
                    return String.Empty;
                }
            }
            return RetString;
        }

        /// <summary>
        /// This function splits Error Log Data into list of Error Log
        /// Normally, there are 20 error logs and ended by "FFFFFFFF" as Error ID
        /// </summary>
        /// <param name="QR2Data"></param>
        /// <param name="ErrorLogSize"></param>
        /// <returns></returns>
        public List<byte[]> GetListOfErrorLogData(byte[] QR2Data, int ErrorLogSize)
        {
            List<byte[]> RetList = new List<byte[]>();
            if (QR2Data == null)
                return RetList;
            // The buffer must hold a 4-byte prefix plus 20 full error logs, that is 20 *
            // ErrorLogSize + 4 bytes. With ErrorLogSize 24 the minimum is 484 bytes; anything
            // shorter yields an empty list rather than a partial one.
            if (QR2Data.Length < ErrorLogSize + 19 * ErrorLogSize + 4)
                return RetList;
            for (int Index = 0; Index < 20; Index++)
            {
                byte[] TempErrorLog = new byte[ErrorLogSize];
                for (int j = 0; j < ErrorLogSize; j++)
                {
                    // Error logs start after a 4-byte prefix and are packed back to back, each
                    // ErrorLogSize bytes long.
                    TempErrorLog[j] = QR2Data[j + Index * ErrorLogSize + 4];
                }
                // A log whose first four bytes are ASCII "FFFF" ends the list, and it and any
                // later entries are dropped. At most 20 logs are returned. ErrorLogSize must be at
                // least 4, or this check reads past the copied log.
                if (TempErrorLog[0] == 0x46 &&
                    TempErrorLog[1] == 0x46 &&
                    TempErrorLog[2] == 0x46 &&
                    TempErrorLog[3] == 0x46)
                    return RetList;
                RetList.Add(TempErrorLog);
            }
            return RetList;
        }

        /// <summary>
        /// This function takes QR1 Data from Maintenance Command and parse it into
        /// groups according to limitaiton file. Each groups contain MaintenanceItems
        /// which are extracted from Maintenance Data.
        /// </summary>
        /// <param name="XMLPath"></param>
        /// <param name="Printertype"></param>
        /// <param name="QR1Data"></param>
        /// <returns></returns>
        /// 
        public List<MaintenanceGroup> ListAllPrinterInformationGroupMember(String XMLPath, PrinterType Printertype, byte[] QR1Data)
        {
            List<MaintenanceGroup> MaintenanceGroups = new List<MaintenanceGroup>();

            Stream stream = null;
            try
            {
                stream = Application.GetResourceStream(new Uri(XMLPath, UriKind.RelativeOrAbsolute)).Stream;
            }
            catch
            {
                return null;
            }

            XDocument PrinterLimitation = new XDocument();
            try
            {
                PrinterLimitation = XDocument.Load(stream);
            }
            catch (Exception)
            {
                return null;
            }

            XElement PrinterInformation = PrinterLimitation.Element("PrinterInformation");
            XElement QR1 = null;
            if (PrinterInformation == null)
            {
                return null;
            }

            string[] SupportedGroupNames = null;
            if (Printertype == PrinterType.Clara)
            {
                SupportedGroupNames = mLimitation_Clara.SupportedQR1GroupNames;
            }
            else if (Printertype == PrinterType.Amy)
            {
                SupportedGroupNames = mLimitation_Amy.SupportedQR1GroupNames;
            }
            else
            {
                SupportedGroupNames = gSupportedQR1Information_GroupNames;
            }
            // The loop walks the full master list of group names, not the model's own list. This
            // keeps the output positions fixed, so each position matches gQR1TranslationCase. A
            // group the model does not support is stored as null, which keeps later groups in
            // their slots.
            foreach (string GroupName in gSupportedQR1Information_GroupNames)
            {
                MaintenanceGroup Group = new MaintenanceGroup();
                if (!SupportedGroupNames.Contains(GroupName))
                {
                    MaintenanceGroups.Add(null);
                    continue;
                }
                // QR1 is declared outside the loop and never reset. If a later group name is
                // missing from the file, the element found for the previous group is reused rather
                // than failing. Only the first group can trigger the null return.
                foreach (XElement CurrentElement in PrinterInformation.Elements("QRCode1").Elements())
                {
                    // Every child of QRCode1 must carry a "name" attribute, or this line throws.
                    if (CurrentElement.Attribute("name").Value == GroupName)
                    {
                        QR1 = CurrentElement;
                        break;
                    }
                }
                if (QR1 == null)
                    return null;

                Group.MaintenanceItems = new List<MaintenanceItem>();
                foreach (XElement PrinterInfo in QR1.Elements())
                {
                    MaintenanceItem Item = new MaintenanceItem();
                    if (PrinterInfo.Attribute("index") == null || PrinterInfo.Attribute("size") == null)
                        return null;

                    Item.Content = PrinterInfo.Attribute("content") == null ? null :PrinterInfo.Attribute("content").Value;
                    Item.ConversionType = PrinterInfo.Attribute("conversiontype") == null ? 0 : Convert.ToInt32(PrinterInfo.Attribute("conversiontype").Value);
                    Item.DataType = PrinterInfo.Attribute("datatype") == null ? 0 : Convert.ToInt32(PrinterInfo.Attribute("datatype").Value);
                    int Index = Convert.ToInt32(PrinterInfo.Attribute("index").Value);
                    int TotalSize = Convert.ToInt32(PrinterInfo.Attribute("size").Value);

                    Item.Data = new byte[TotalSize];
                    // An item is copied only if index + size fits in QR1Data. One item out of
                    // range, or QR1Data being null, discards the whole result rather than only
                    // that item.
                    if (QR1Data == null || QR1Data.Length < TotalSize + Index)
                        return null;
                    for (int ByteIndex = 0; ByteIndex < TotalSize; ByteIndex++)
                    {
                        Item.Data[ByteIndex] = QR1Data[ByteIndex + Index];
                    }
                    Group.MaintenanceItems.Add(Item);
                    // If a group element has no children, Name stays null but the group is still
                    // added with an empty item list.
                    Group.Name = GroupName;
                }
                MaintenanceGroups.Add(Group);

            }
            return MaintenanceGroups;
        }

        /// <summary>
        /// This function takes Error Log Data from Maintenance Command and parse it into
        /// groups according to limitaiton file. Each groups contain MaintenanceItems
        /// which are extracted from Maintenance Data.
        /// </summary>
        /// <param name="XMLPath"></param>
        /// <param name="Printertype"></param>
        /// <param name="QR2Data"></param>
        /// <returns></returns>
        public List<MaintenanceGroup> ListAllErrorLogGroupMember(String XMLPath, PrinterType Printertype, byte[] QR2Data)
        {
            List<MaintenanceGroup> MaintenanceGroups = new List<MaintenanceGroup>();

            Stream stream = null;
            try
            {
                stream = Application.GetResourceStream(new Uri(XMLPath, UriKind.RelativeOrAbsolute)).Stream;
            }
            catch
            {
                return null;
            }

            XDocument PrinterLimitation = new XDocument();
            try
            {
                PrinterLimitation = XDocument.Load(stream);
            }
            catch (Exception)
            {
                return null;
            }

            XElement PrinterInformation = PrinterLimitation.Element("PrinterInformation");
            XElement QR2 = null;
            if (PrinterInformation == null)
            {
                return null;
            }

            string[] SupportedGroupNames = null;
            if (Printertype == PrinterType.Clara)
            {
                SupportedGroupNames = mLimitation_Clara.SupportedQR2GroupNames;
            }
            else if (Printertype == PrinterType.Amy)
            {
                SupportedGroupNames = mLimitation_Amy.SupportedQR2GroupNames;
            }
            else
            {
                SupportedGroupNames = gSupportedQR2Information_GroupNames;
            }

            // This works the same way as the QR1 version: the fixed master order keeps positions
            // aligned with gQR2TranslationCase, unsupported groups become null placeholders, and
            // the QR2 element carries over between groups if a name is not found.
            foreach (string GroupName in gSupportedQR2Information_GroupNames)
            {
                MaintenanceGroup Group = new MaintenanceGroup();
                if (!SupportedGroupNames.Contains(GroupName))
                {
                    MaintenanceGroups.Add(null);
                    continue;
                }
                foreach (XElement CurrentElement in PrinterInformation.Elements("QRCode2").Elements())
                {
                    if (CurrentElement.Attribute("name").Value == GroupName)
                    {
                        QR2 = CurrentElement;
                        break;
                    }
                }
                if (QR2 == null)
                    return null;

                Group.MaintenanceItems = new List<MaintenanceItem>();
                foreach (XElement PrinterInfo in QR2.Elements())
                {
                    MaintenanceItem Item = new MaintenanceItem();
                    if (PrinterInfo.Attribute("index") == null || PrinterInfo.Attribute("size") == null)
                        return null;
                    Item.Content = PrinterInfo.Attribute("content") == null ? null : PrinterInfo.Attribute("content").Value;
                    Item.ConversionType = PrinterInfo.Attribute("conversiontype") == null ? 0 : Convert.ToInt32(PrinterInfo.Attribute("conversiontype").Value);
                    Item.DataType = PrinterInfo.Attribute("datatype") == null ? 0 : Convert.ToInt32(PrinterInfo.Attribute("datatype").Value);
                    int Index = Convert.ToInt32(PrinterInfo.Attribute("index").Value);
                    int TotalSize = Convert.ToInt32(PrinterInfo.Attribute("size").Value);

                    Item.Data = new byte[TotalSize];
                    // Here QR2Data is a single error log, so index and size are offsets within one
                    // ErrorLogSize slice, not within the whole QR2 block.
                    if (QR2Data == null || QR2Data.Length < TotalSize + Index)
                        return null;
                    for (int ByteIndex = 0; ByteIndex < TotalSize; ByteIndex++)
                    {
                        Item.Data[ByteIndex] = QR2Data[ByteIndex + Index];
                    }
                    Group.MaintenanceItems.Add(Item);
                    Group.Name = GroupName;
                }
                MaintenanceGroups.Add(Group);

            }
            return MaintenanceGroups;
        }

        /// <summary>
        /// This function takes in list of MaintenanceGroups obtained from
        /// ListAllPrinterInformationGroupMember and process it into 
        /// PrinterMaintenanceInformation structures. It looks up the 
        /// translation file according to printer, and assigned datas to 
        /// the corresponding category
        /// </summary>
        /// <param name="PrinterInfo"></param>
        /// <param name="MaintenanceGroups"></param>
        /// <returns></returns>
        public PrinterMaintenanceInformation ConvertMaintenanceInformation(PrinterType PrinterInfo, List<MaintenanceGroup> MaintenanceGroups)
        {
            PrinterMaintenanceInformation MaintenanceInformation = new PrinterMaintenanceInformation();
            int GroupIndex = 0;

            if(MaintenanceGroups == null)
                return null;
            foreach (MaintenanceGroup Group in MaintenanceGroups)
            {
                // Null placeholders must still advance GroupIndex; otherwise every later group
                // would be mapped to the wrong category.
                if (Group == null)
                {
                    GroupIndex++;
                    continue;
                }
                foreach (MaintenanceItem Item in Group.MaintenanceItems)
                {
                    // The category comes only from the group's position, so the order of
                    // gSupportedQR1Information_GroupNames and the gQR1TranslationCase values must
                    // be kept identical.
                    switch (GroupIndex)
                    {
                        case (int)gQR1TranslationCase.printerInformation:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string Data = mLimitation_Clara.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode1");
                                // These are Dictionary Add calls, so two items in the same group
                                // with the same content attribute, or a null content, would throw.
                                MaintenanceInformation.ModelInformation.Add(Item.Content, Data);
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                string Data = mLimitation_Amy.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode1");
                                MaintenanceInformation.ModelInformation.Add(Item.Content, Data);
                            }
                            else
                                return null;
                            break;
                        case (int)gQR1TranslationCase.firmwareRevision:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string Data = mLimitation_Clara.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode1");
                                MaintenanceInformation.FirmwareRevision.Add(Item.Content, Data);
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                string Data = mLimitation_Amy.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode1");
                                MaintenanceInformation.FirmwareRevision.Add(Item.Content, Data);
                            }
                            else
                                return null;
                            break;
                        case (int)gQR1TranslationCase.printerConfiguration:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string Data = mLimitation_Clara.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode1");
                                MaintenanceInformation.PrinterConfiguration.Add(Item.Content, Data);
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                string Data = mLimitation_Amy.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode1");
                                MaintenanceInformation.PrinterConfiguration.Add(Item.Content, Data);
                            }
                            else
                                return null;
                            break;

                        case (int)gQR1TranslationCase.tallyInformation:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string Data = mLimitation_Clara.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode1");
                                MaintenanceInformation.TallyInformation.Add(Item.Content, Data);
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                string Data = mLimitation_Amy.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode1");
                                MaintenanceInformation.TallyInformation.Add(Item.Content, Data);
                            }
                            else
                                return null;
                            break;
                        case (int)gQR1TranslationCase.cutCycleTime:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string Data = mLimitation_Clara.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode1");
                                MaintenanceInformation.CutCycleTime.Add(Item.Content, Data);
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                string Data = mLimitation_Amy.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode1");
                                MaintenanceInformation.CutCycleTime.Add(Item.Content, Data);
                            }
                            else
                                return null;
                            break;
                        case (int)gQR1TranslationCase.sensorCalibrationValue:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string Data = mLimitation_Clara.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode1");
                                MaintenanceInformation.SensorCalibrationValue.Add(Item.Content, Data);
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                string Data = mLimitation_Amy.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode1");
                                MaintenanceInformation.SensorCalibrationValue.Add(Item.Content, Data);
                            }
                            else
                                return null;
                            break;

                        case (int)gQR1TranslationCase.currentSensorValue:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string Data = mLimitation_Clara.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode1");
                                MaintenanceInformation.CurrentSensorValue.Add(Item.Content, Data);
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                string Data = mLimitation_Amy.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode1");
                                MaintenanceInformation.CurrentSensorValue.Add(Item.Content, Data);
                            }
                            else
                                return null;
                            break;

                        case (int)gQR1TranslationCase.otherSensorStatus:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string Data = mLimitation_Clara.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode1");
                                // For other sensor status only the converted value is stored; the
                                // content name is dropped.
                                MaintenanceInformation.PrinterStatus.Add(Data);
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                string Data = mLimitation_Amy.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode1");
                                MaintenanceInformation.PrinterStatus.Add(Data);
                            }
                            else
                                return null;
                            break;
                        default:
                            break;
                    }
                }
                GroupIndex++;


            }
            return MaintenanceInformation;
        }

        /// <summary>
        /// This function takes in list of MaintenanceGroups obtained from
        /// ListAllErrorLogGroupMember and process it into 
        /// MaintenanceErrorLog structures. It looks up the 
        /// translation file according to printer, and assigned datas to 
        /// the corresponding category
        /// </summary>
        /// <param name="PrinterInfo"></param>
        /// <param name="MaintenanceGroups"></param>
        /// <returns></returns>
        public MaintenanceErrorLog ConvertErrorLogInformation(PrinterType PrinterInfo, List<MaintenanceGroup> MaintenanceGroups)
        {
            MaintenanceErrorLog ErrorLogInformation = new MaintenanceErrorLog();

            if(MaintenanceGroups == null)
                return null;
            int GroupIndex = 0;
            foreach (MaintenanceGroup Group in MaintenanceGroups)
            {
                if (Group == null)
                {
                    GroupIndex++;
                    continue;
                }
                foreach (MaintenanceItem Item in Group.MaintenanceItems)
                {
                    switch (GroupIndex)
                    {

                        case (int)gQR2TranslationCase.ErrorIDNumber:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string Data = mLimitation_Clara.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode2");
                                // The converted text must parse as a decimal integer, or this
                                // throws. An ErrorID group with several items keeps only the last
                                // one.
                                ErrorLogInformation.ErrorID = Convert.ToInt32(Data);
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                string Data = mLimitation_Amy.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode2");
                                ErrorLogInformation.ErrorID = Convert.ToInt32(Data);
                            }
                            else
                                return null;
                            break;
                        case (int)gQR2TranslationCase.HoursONTally:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string Data = mLimitation_Clara.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode2");
                                ErrorLogInformation.HoursON = Convert.ToInt64(Data);
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                string Data = mLimitation_Amy.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode2");
                                ErrorLogInformation.HoursON = Convert.ToInt64(Data);
                            }
                            else
                                return null;
                            break;
                        case (int)gQR2TranslationCase.ErrorCodeInformation:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string Data = mLimitation_Clara.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode2");
                                // Error code and status strings are built by joining the converted
                                // values of every item in the group, in the order they appear in
                                // the file.
                                ErrorLogInformation.ErrorCode += Data;
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                string Data = mLimitation_Amy.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode2");
                                ErrorLogInformation.ErrorCode += Data;
                            }
                            else
                                return null;
                            break;

                        case (int)gQR2TranslationCase.PrinterStatus:
                            if (PrinterInfo == PrinterType.Clara)
                            {
                                string Data = mLimitation_Clara.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode2");
                                ErrorLogInformation.PrinterStatus += Data;
                            }
                            else if (PrinterInfo == PrinterType.Amy)
                            {
                                string Data = mLimitation_Amy.StartMaintenanceDataConversion(Item.Content, Item.DataType, Item.ConversionType, Item.Data, Group.Name, "QRCode2");
                                ErrorLogInformation.PrinterStatus += Data;
                            }
                            else
                                return null;
                            break;
                        default:
                            break;
                    }

                }
                GroupIndex++;
            }
            return ErrorLogInformation;
        }

        /// <summary>
        /// This function create maintenance information from the printer
        /// </summary>
        /// <param name="PrinterInfo"></param>
        /// <param name="ZaldefenIf"></param>
        /// <returns></returns>
        public PrinterMaintenanceInformation CreateMaintenanceInformation(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            PrinterMaintenanceInformation MaintenanceInformation = new PrinterMaintenanceInformation();

            mLatestErrorMessage = String.Empty;

            String XMLPath = GetXMLPath(PrinterInfo.Type);
            if (XMLPath == String.Empty)
                return null;

            IconName = GetIconName(XMLPath);
            if (IconName == String.Empty)
                return null;

            MaintenanceData QRSize = GetMaintenanceDataSize(XMLPath);
            if (QRSize == null)
                return null;

            // The receive size is QR1Size + QR2Size. The error-log size is not added here, because
            // the logs live inside the QR2 block.
            byte[] MaintenanceData = GetMaintenanceData(PrinterInfo, ZaldefenIf, QRSize.Total);
            if (MaintenanceData == null)
            {
                mLatestErrorMessage = "Failed to get data from printer. Please make sure the correct printer is connected to the PC";
                return null;
            }

            // RawMaintenanceData is set before parsing, so it keeps the received bytes even when a
            // later step returns null.
            RawMaintenanceData = MaintenanceData;
            byte[] RecvQR1Data = null;
            byte[] RecvQR2Data = null;
            // On a length mismatch both outputs become null. The next step then fails on its QR1
            // size check and returns null, while this method's message stays set.
            SeparateQRData(MaintenanceData, QRSize.QR1Size, QRSize.QR2Size, ref RecvQR1Data, ref RecvQR2Data);


            List<MaintenanceGroup> PrinterInformationMaintenaceGroups = ListAllPrinterInformationGroupMember(XMLPath, PrinterInfo.Type, RecvQR1Data);
            if (PrinterInformationMaintenaceGroups == null)
                return null;

            // ConvertMaintenanceInformation can return null for an unknown type, but only Clara or
            // Amy reach this point because an XML path was found.
            MaintenanceInformation = ConvertMaintenanceInformation(PrinterInfo.Type, PrinterInformationMaintenaceGroups);
            List<byte[]> QR2Info = GetListOfErrorLogData(RecvQR2Data, QRSize.ErrorLogSize);

            foreach (byte[] UnitErrorLog in QR2Info)
            {
                List<MaintenanceGroup> ErrorLogMaintenceGroups = ListAllErrorLogGroupMember(XMLPath, PrinterInfo.Type, UnitErrorLog);
                // A log that fails to parse adds a null entry to ErrorLogs rather than being
                // skipped, so consumers must allow for null entries.
                MaintenanceErrorLog ErrorLogInformation = ConvertErrorLogInformation(PrinterInfo.Type, ErrorLogMaintenceGroups);
                MaintenanceInformation.ErrorLogs.Add(ErrorLogInformation);
            }
            return MaintenanceInformation;
        }

        /// <summary>
        /// This function create maintenance information from the imported log
        /// </summary>
        /// <param name="FileMaintenanceData"></param>
        /// <returns></returns>
        public PrinterMaintenanceInformation CreateMaintenanceInformationFromLog(byte[] FileMaintenanceData)
        {
            PrinterMaintenanceInformation MaintenanceInformation = new PrinterMaintenanceInformation();

            mLatestErrorMessage = String.Empty;

            // The file is accepted only when the computed checksum over the whole file, check
            // bytes included, comes out as two zero bytes. This is the counterpart of
            // CalculateCheckSumCheckBytes in ModifyBinaryExportData, so the overall layout must
            // match what that method writes.
            byte[] ChkSum = CheckSumAnalyzer.CalculateCheckSum(FileMaintenanceData);
            if (ChkSum[0] != 0 || ChkSum[1] != 0)
            {
                mLatestErrorMessage = "Failed to create Maintenance information. \r\nChecksum is mismatched. \r\nPlease make sure the file has not been corrupted.";
                return null;
            }

            if (GetModelNumberFromImportData(FileMaintenanceData) == String.Empty)
                return null;
            // Only the first 8 characters of the 30-byte model field are compared with the
            // registered model numbers. Substring(0, 8) would throw if the decoded text were
            // shorter, but ASCII decoding of 30 bytes always yields 30 characters.
            String ModelNumber = GetModelNumberFromImportData(FileMaintenanceData).Substring(0, 8);

            PrinterType Type = PrinterType.UnknownPrinter;
            if (ModelNumber == mLimitation_Clara.GetModelNumber())
            {
                Type = PrinterType.Clara;
            }
            else if (ModelNumber == mLimitation_Amy.GetModelNumber())
            {
                Type = PrinterType.Amy;
            }
            else
            {
                mLatestErrorMessage = "Failed to create Maintenance information. \r\nPlease make sure if the file size is correct or Printer Model Number information is registered";
                return null;
            }

            String XMLPath = GetXMLPath(Type);
            // Unlike the live path, an empty icon name is not treated as an error here.
            IconName = GetIconName(XMLPath);

            MaintenanceData QRSize = GetMaintenanceDataSize(XMLPath);
            if (QRSize == null)
                return null;

            // An import file is the maintenance data plus 26 bytes of overhead; the data itself
            // starts at byte 24, so 24 bytes come before it and 2 bytes follow it, which are taken
            // by the check bytes appended in ModifyBinaryExportData. For example, with QR1Size 400
            // and QR2Size 600 the file must be exactly 1026 bytes long.
            if (FileMaintenanceData.Length != QRSize.Total + gAdditionalImportDataSize)
                return null;

            byte[] MaintenanceData = RetrieveRawMaintenanceDataFromImportData(FileMaintenanceData, gMaintenanceDataStartIndex, QRSize.Total);
            if (MaintenanceData == null)
                return null;

            if (MaintenanceData.Length != QRSize.Total)
                return null;
            
            RawMaintenanceData = MaintenanceData;
            byte[] RecvQR1Data = null;
            byte[] RecvQR2Data = null;
            SeparateQRData(MaintenanceData, QRSize.QR1Size, QRSize.QR2Size, ref RecvQR1Data, ref RecvQR2Data);
            
            
            List<MaintenanceGroup> PrinterInformationMaintenaceGroups = ListAllPrinterInformationGroupMember(XMLPath, Type, RecvQR1Data);
            if (PrinterInformationMaintenaceGroups == null)
                return null;
            
            MaintenanceInformation = ConvertMaintenanceInformation(Type, PrinterInformationMaintenaceGroups);
            
            List<byte[]> QR2Info = GetListOfErrorLogData(RecvQR2Data, QRSize.ErrorLogSize);
            
            foreach (byte[] UnitErrorLog in QR2Info)
            {
                List<MaintenanceGroup> ErrorLogMaintenceGroups = ListAllErrorLogGroupMember(XMLPath, Type, UnitErrorLog);
                MaintenanceErrorLog ErrorLogInformation = ConvertErrorLogInformation(Type, ErrorLogMaintenceGroups);
                MaintenanceInformation.ErrorLogs.Add(ErrorLogInformation);
            }

            MaintenanceInformation.Printer = Type;
            return MaintenanceInformation;
        }

        /// <summary>
        /// This function retrieves the raw maintenance data from imported file.
        /// Whole import file contains header, model identifier and checksum string as
        /// overhead.
        /// </summary>
        /// <param name="ImportData"></param>
        /// <param name="StartIndex"></param>
        /// <param name="Size"></param>
        /// <returns></returns>
        public byte[] RetrieveRawMaintenanceDataFromImportData(byte[] ImportData, int StartIndex, int Size)
        {
            byte[] MaintenanceData = new byte[Size];
            try
            {
                for (int i = 0; i < Size; i++)
                {
                    // Any read past the end of ImportData makes the whole result null; nothing is
                    // returned partially.
                    MaintenanceData[i] = ImportData[StartIndex + i];
                }
            }
            catch
            {
                return null;
            }
            return MaintenanceData;
        }

        /// <summary>
        /// This function try perform health check on the printer by the type of error.
        /// Different types of error has different health check method.
        /// </summary>
        /// <param name="MaintenanceInfo"></param>
        /// <param name="Printertype"></param>
        /// <param name="Result"></param>
        /// <param name="Messages"></param>
        /// <param name="OperatingHour"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        public bool TryPerformHealthCheck(PrinterMaintenanceInformation MaintenanceInfo, PrinterType Printertype, out ErrorType Result, out string Messages, int OperatingHour, int Type)
        {
            Result = ErrorType.NoError;
            Messages = "";

            if (MaintenanceInfo == null)
                return false;
            if (Type == (int)HealthIssue.ThermalHead)
            {
                if (Printertype == PrinterType.Clara)
                    return mLimitation_Clara.TryPerformThermalHeadHealthCheck(MaintenanceInfo, out Result, out Messages);
                if (Printertype == PrinterType.Amy)
                    return mLimitation_Amy.TryPerformThermalHeadHealthCheck(MaintenanceInfo, out Result, out Messages);
                return false;
            }
            else if (Type == (int)HealthIssue.Cutter)
            {
                if (Printertype == PrinterType.Clara)
                    return mLimitation_Clara.TryPerformCutterHealthCheck(MaintenanceInfo, out Result, out Messages);
                if (Printertype == PrinterType.Amy)
                    return mLimitation_Amy.TryPerformCutterHealthCheck(MaintenanceInfo, out Result, out Messages);
                return false;
            }
            else if (Type == (int)HealthIssue.Sensor)
            {
                if (Printertype == PrinterType.Clara)
                    return mLimitation_Clara.TryPerformSensorHealthCheck(MaintenanceInfo, out Result, out Messages);
                if (Printertype == PrinterType.Amy)
                    return mLimitation_Amy.TryPerformSensorHealthCheck(MaintenanceInfo, out Result, out Messages);
                return false;
            }
            else if (Type == (int)HealthIssue.Imminent)
            {
                if (Printertype == PrinterType.Clara)
                    return mLimitation_Clara.TryPerformImminentHealthCheck(MaintenanceInfo, OperatingHour, out Result, out Messages);
                if (Printertype == PrinterType.Amy)
                    return mLimitation_Amy.TryPerformImminentHealthCheck(MaintenanceInfo, OperatingHour, out Result, out Messages);
                return false;
            }
            else if(Type == (int)HealthIssue.All)
            {
                return false;
            }

            // A Type value that matches no known issue counts as success while Result stays
            // NoError. HealthIssue.All returns false, so each check has to be run on its own.
            return true;
        }

        public byte[] ModifyBinaryExportData(PrinterType PrinterModel, byte[] InputArray)
        {
            List<byte> SummaryArray = new List<byte>();
            try
            {
                byte[] ModelNumber = null;
                if (PrinterModel == PrinterType.Clara)
                {
                    ModelNumber = Encoding.ASCII.GetBytes(mLimitation_Clara.GetModelNumber());
                }
                else if (PrinterModel == PrinterType.Amy)
                {
                    ModelNumber = Encoding.ASCII.GetBytes(mLimitation_Amy.GetModelNumber());
                }
                else
                    return null;

                var Assembly = System.Reflection.Assembly.GetExecutingAssembly();
                string AssemblyVersion = Assembly.GetName().Version.ToString();

                string[] AssemblyVersionSplited = AssemblyVersion.Split('.');
                AssemblyVersion = "V";
                int AssemblyVersionIndex = 0;
                foreach (string VersionNumber in AssemblyVersionSplited)
                {
                    AssemblyVersionIndex++;
                    // A part longer than three digits gets no padding, which makes the header
                    // longer and shifts every later offset, so the import offsets would no longer
                    // line up.
                    for (int i = 0, j = 3 - VersionNumber.Length; i < j; i++)
                    {
                        AssemblyVersion += "0";
                    }
                    // The fourth part gets no trailing dot. A version with more than four parts is
                    // not expected; Version.ToString() yields at most four.
                    if (AssemblyVersionIndex == 4)
                        AssemblyVersion += VersionNumber;
                    else
                        AssemblyVersion += VersionNumber + ".";
                }
                SummaryArray.AddRange(Encoding.ASCII.GetBytes(AssemblyVersion));
                SummaryArray.AddRange(ModelNumber);
                SummaryArray.AddRange(InputArray);

                // The check bytes are computed over the header and data together and appended
                // last, so that summing the finished array yields zero on import.
                byte[] ChkSum = CheckSumAnalyzer.CalculateCheckSumCheckBytes(SummaryArray.ToArray());
                SummaryArray.AddRange(ChkSum);
            }
            catch
            {
                return null;
            }
            return SummaryArray.ToArray();
        }

        /// <summary>
        /// Returns the message from the most recent create call. Not every failure path sets one,
        /// so an empty string can come back together with a null result.
        /// </summary>
        public string GetLastError()
        {
            return mLatestErrorMessage;
        }
    }
}
