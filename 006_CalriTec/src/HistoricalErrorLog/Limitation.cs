using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using BaseWindowSystem;
using CalriTec.HistoricalErrorLog.Printer;
using ValviRia;
using EvveNex;

namespace CalriTec.HistoricalErrorLog
{
    class Limitation
    {                
        /// <summary>
        /// The values follow the order of gSupportedPrinterGroupNames. The switch in
        /// ConvertHistoricalLogInformation selects a field by a group's position in that list, so
        /// both must be reordered together.
        /// </summary>
        private enum gCase
        {
            errorIDNumber,
            timeAfterPowerON,
            commandNumberInformation,
            cutCycleTime,
            tallyInformation,
            dotHeadFailure,
            errorCodeInformation,
            sensorAndKeyStatus,
            analogSensor,
            printerStatus
        }

        public byte[] RawHistoricalLogData;
        public string IconName = "";
        public List<string> AnalogSensorItems = new List<string>();
        public List<string> TallyItems = new List<string>();        
        public List<string> CutCycleTime = new List<string>();
        public List<byte[]> AnalogSensorItemsBytes = new List<byte[]>();
        public List<byte[]> TallyItemsBytes = new List<byte[]>();
        public List<byte[]> ErrorCodeBytes = new List<byte[]>();
        public List<byte[]> PrinterStatusItemsBytes = new List<byte[]>();
        public List<byte[]> SensornKeyItemsBytes = new List<byte[]>();
                
        private ClaraLimitation mLimitation_Clara;
        private AmyLimitation mLimitation_Amy;        
        private string mLatestErrorMessage = "";
        private ZALDEFENLog mLog;
        
        /// <summary>
        /// The model number starts at byte 16, right after the 16-byte "Vxxx.xxx.xxx.xxx" version
        /// header written by ModifyBinaryExportData.
        /// </summary>
        private const int gModelNumberInImportDataIndex = 16;  //word 8 of the data is model number info
        private const int gModelNumberSize = 30;
        /// <summary>
        /// Historical data starts at byte 24, which is after the 16-byte version header and the
        /// 8-character model prefix.
        /// </summary>
        private const int gHistoricalDataStartIndex = 24;        
        /// <summary>
        /// This is the number of bytes an import file holds beyond the historical data itself,
        /// checked against the file length on import.
        /// </summary>
        private const int gAdditionalImportDataSize = 26;//5(FileHeader+PrinterModelInformaiton) + 1(LanguageInformation) + 20(TallyInformation) = 26byte
        /// <summary>
        /// The order here sets the order of the list returned by ListHistoricalLogInformation and
        /// must match gCase. The strings must match the "name" attributes in the XML layout.
        /// </summary>
        private static string[] gSupportedPrinterGroupNames = new string[] { "errorIDNumber", "powerOnTime", "commandNumberInformation", 
                                                                            "cutCycleTime", "tallyInformation", "dotHeadFailure", 
                                                                            "errorCodeInformation", "sensorAndKeyStatus", "analogSensor", 
                                                                            "printerStatus" };

        /// <summary>
        /// This holds the record layout from the XML root: total log size, error ID, and size in
        /// bytes of one error record.
        /// </summary>
        public struct HistoricalData
        {
            //filling order is the same with Historical Log setting text file     
            public int ErrorID { get; set;}
            public int Size { get; set; }
            public int ErrorIDSize { get; set; }
        }

        /// <summary>
        /// Name is the group name from gSupportedPrinterGroupNames. The items follow the layout
        /// order.
        /// </summary>
        public class ErrorGroup
        {
            public string Name { get; set; }
            public List<ErrorItem> ErrorItems { get; set; }
        }

        /// <summary>
        /// Data is the slice of the record described by one layout entry. ConversionType is passed
        /// to the model helper when the value is converted.
        /// </summary>
        public class ErrorItem
        {
            //filling order is the same with Historical Log setting text file     
            public string Content { get; set; }
            public byte[] Data { get; set; }
            public int ConversionType { get; set; }
        }
        
        public Limitation(ZALDEFENLog Log)
        {            
            mLimitation_Clara = new ClaraLimitation(Log);
            mLimitation_Amy = new AmyLimitation(Log);           
            mLog = Log;
        }

        /// <summary>
        /// An empty string means the printer type has no layout. Callers check for it before
        /// loading.
        /// </summary>
        public string GetXMLPath(PrinterType PrinterInfo)
        {
            if (PrinterInfo == PrinterType.Clara)
            {
                return mLimitation_Clara.GetXMLPath();
            }
            if (PrinterInfo == PrinterType.Amy)
            {
                return mLimitation_Amy.GetXMLPath();
            }            
            return string.Empty;
        }

        /// <summary>
        /// This returns "" when the resource or the root element cannot be loaded.
        /// CreateHistoricalErrorLogInformation treats "" as a failure.
        /// </summary>
        public string GetIconName(string XMLPath)
        {
            Stream stream = null;
            try
            {
                stream = System.Windows.Application.GetResourceStream(new Uri(XMLPath, UriKind.RelativeOrAbsolute)).Stream;
            }
            catch
            {
                return "";
            }

            string returnValue = "";

            XDocument xdoc = new XDocument();
            try
            {
                xdoc = XDocument.Load(stream);
            }
            catch(Exception)
            {
                return returnValue;
            }

            XElement historicalLogElem = xdoc.Element("HistoricalLog");
            if (historicalLogElem == null)
            {
                return returnValue;
            }

            if (historicalLogElem.Attribute("icon").Value == null)
            {
                return returnValue;
            }

            returnValue = historicalLogElem.Attribute("icon").Value;
            return returnValue;
        }

        /// <summary>
        /// A default struct, with every value 0, is returned on any failure. Callers test for zeros
        /// instead of catching exceptions.
        /// </summary>
        public HistoricalData GetHistoricalErrorDataSize(string XMLPath)
        {
            Stream stream = null;
            HistoricalData returnValue = new HistoricalData();
            try
            {
                stream = System.Windows.Application.GetResourceStream(new Uri(XMLPath, UriKind.RelativeOrAbsolute)).Stream;
            }
            catch          
            {
                return returnValue;
            }            

            XDocument xdoc = new XDocument();
            try
            {
                xdoc = XDocument.Load(stream);
            }
            catch (Exception)
            {
                return returnValue;
            }

            XElement historicalLogElem = xdoc.Element("HistoricalLog");
            if (historicalLogElem == null)
            {
                return returnValue;
            }

            if (historicalLogElem.Attribute("size").Value == null ||
                historicalLogElem.Attribute("errorID").Value == null ||
                historicalLogElem.Attribute("errorIDsize").Value == null)
            {
                return returnValue;
            }                        

            returnValue.Size = Convert.ToInt32(historicalLogElem.Attribute("size").Value);
            returnValue.ErrorID = Convert.ToInt32(historicalLogElem.Attribute("errorID").Value);
            returnValue.ErrorIDSize = Convert.ToInt32(historicalLogElem.Attribute("errorIDsize").Value);
            return returnValue;
        }
                               
        public string GetModelNumberFromImportData(byte[] Data)
        {
            string value="";
            if (Data == null)
            {
                return string.Empty;
            }
            
            byte[] tempArray = new byte[gModelNumberSize];

            // This needs 16 header bytes plus 30 model bytes, which is 46. A shorter array would
            // run past the end in the copy below.
            if (Data.Length < 46)
            {
                return string.Empty;
            }

            for (int i = 0; i < gModelNumberSize; i++)
            {
                tempArray[i] = Data[gModelNumberInImportDataIndex + i];
            }

            try
            {
                value = System.Text.Encoding.ASCII.GetString(tempArray);
            }
            catch
            {
                return string.Empty;
            }

            return value;
        }

        /// <summary>
        /// The buffer size comes from the XML "size" attribute. A helper result of zero or less is
        /// treated as a failed read, and null is returned.
        /// </summary>
        public byte[] GetHistoricalLog(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, HistoricalData HistData)
        {
            byte[] tempArray = new byte[HistData.Size];

            if (PrinterInfo.Type == PrinterType.Clara)
            {                
                if (mLimitation_Clara.GetHistoricalLog(PrinterInfo, ZaldefenIf, (uint)HistData.Size, ref tempArray) <= 0)
                {
                    return null;
                }
            }
            else if (PrinterInfo.Type == PrinterType.Amy)
            {
                if (mLimitation_Amy.GetHistoricalLog(PrinterInfo, ZaldefenIf, (uint)HistData.Size, ref tempArray) <= 0)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }            

            return tempArray;
        }

        public List<ErrorGroup> ListHistoricalLogInformation(string XMLPath, PrinterType PrinterInfo, byte[] ErrorIDData)
        {
            Stream stream = null;
            try
            {
                stream = System.Windows.Application.GetResourceStream(new Uri(XMLPath, UriKind.RelativeOrAbsolute)).Stream;
            }
            catch
            {
                return null;
            }
                                    
            List<ErrorGroup> returnValue = new List<ErrorGroup>();

            XDocument xdoc = new XDocument();
            try
            {
                xdoc = XDocument.Load(stream);
            }
            catch (Exception)
            {
                return null;
            }

            XElement historicalLogElem = xdoc.Element("HistoricalLog");
            XElement historicalErrorDataNameElem = null;

            if (historicalLogElem == null)
            {
                return null;
            }
            
            string[] printerGroupName = null;

            if (PrinterInfo == PrinterType.Clara)
            {
                printerGroupName = mLimitation_Clara.SupportedGroupNames;
            }
            else if (PrinterInfo == PrinterType.Amy)
            {
                printerGroupName = mLimitation_Amy.SupportedGroupNames;
            }
            else
            {
                return null;
            }

            foreach (var supportedGroupName in gSupportedPrinterGroupNames)
            {
                ErrorGroup group = new ErrorGroup();

                // A null is added rather than the group being skipped, so that every later group
                // keeps its position. ConvertHistoricalLogInformation depends on these positions.
                if (!printerGroupName.Contains(supportedGroupName))
                {
                    //현재 프린터에 해당 Group이 없으면 Null을 넣어줌.
                    returnValue.Add(null);
                    continue;
                }

                foreach (var element in historicalLogElem.Elements("HistoricalErrorData").Elements())
                {
                    if (element.Attribute("name").Value == supportedGroupName)
                    {
                        historicalErrorDataNameElem = element;
                        break;
                    }
                }

                if (historicalErrorDataNameElem == null)
                {
                    return null;
                }

                group.ErrorItems = new List<ErrorItem>();

                foreach (var element in historicalErrorDataNameElem.Elements())
                {
                    ErrorItem item = new ErrorItem();

                    if (element.Attribute("type").Value == null ||
                        element.Attribute("index").Value == null ||
                        element.Attribute("size").Value == null)
                    {
                        return null;
                    }

                    item.Content = element.Attribute("content") == null ? null : element.Attribute("content").Value;
                    item.ConversionType = element.Attribute("type") == null ? 0 : Convert.ToInt32(element.Attribute("type").Value);
                    // "index" and "size" are byte offsets into a single error record. For example,
                    // index 10 with size 4 copies record bytes 10 to 13.
                    Int32 index = Convert.ToInt32(element.Attribute("index").Value);
                    Int32 size = Convert.ToInt32(element.Attribute("size").Value);
                    item.Data = new byte[size];

                    // A layout entry that reaches past the end of the record rejects the whole
                    // record.
                    if (ErrorIDData == null || ErrorIDData.Length < size + index)
                    {
                        return null;
                    }

                    for (int i = 0; i < size; i++)
                    {
                        item.Data[i] = ErrorIDData[i + index];
                    }

                    group.ErrorItems.Add(item);
                    // The name is set only when the group has at least one item. An empty group
                    // keeps a null Name.
                    group.Name = supportedGroupName;
                }

                returnValue.Add(group);                
            }

            return returnValue;
        }

        public ErrorLogInformation.ErrorLog ConvertHistoricalLogInformation(PrinterType PrinterInfo, List<ErrorGroup> errorGroups)
        {            
            ErrorLogInformation.ErrorLog returnValue = new ErrorLogInformation.ErrorLog();
            int groupCount = 0;

            if (errorGroups == null)
            {
                return null;
            }

            foreach (var group in errorGroups)
            {
                // A null group still advances the position, so the following group maps to the
                // correct gCase entry.
                if(group == null)
                {
                    groupCount++;
                    continue;
                }

                foreach (var item in group.ErrorItems)
                {
                    // The case is chosen by position in the list, not by group.Name. Positions 6
                    // and 7 appear out of order below but still map to their own enum values.
                    switch (groupCount)
                    {
                        #region errorIDNumber
                        case (int)gCase.errorIDNumber:
                            {
                                if (PrinterInfo == PrinterType.Clara)
                                {                            
                                    returnValue.ErrorID += mLimitation_Clara.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else if (PrinterInfo == PrinterType.Amy)
                                {
                                    returnValue.ErrorID += mLimitation_Amy.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else
                                {
                                    return null;
                                }

                                break;
                            }
                        #endregion
                        #region timeAfterPowerON
                        case 1:
                            {
                                if (PrinterInfo == PrinterType.Clara)
                                {
                                    returnValue.TimeAfterPowerON += mLimitation_Clara.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else if (PrinterInfo == PrinterType.Amy)
                                {
                                    returnValue.TimeAfterPowerON += mLimitation_Amy.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else
                                {
                                    return null;
                                }

                                break;
                            }
                        #endregion
                        #region commandNumberInformation
                        case 2:
                            {
                                if (PrinterInfo == PrinterType.Clara)
                                {
                                    returnValue.CommandNumber += mLimitation_Clara.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else if (PrinterInfo == PrinterType.Amy)
                                {
                                    returnValue.CommandNumber += mLimitation_Amy.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else
                                {
                                    return null;
                                }
                                break;
                            }
                        #endregion
                        #region cutCycleTime
                        case 3:
                            {
                                if (PrinterInfo == PrinterType.Clara)
                                {
                                    returnValue.CutCycleTime += mLimitation_Clara.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else if (PrinterInfo == PrinterType.Amy)
                                {
                                    returnValue.CutCycleTime += mLimitation_Amy.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else
                                {
                                    return null;
                                }

                                break;
                            }
                        #endregion
                        #region tallyInformation
                        case 4:
                            {
                                if (PrinterInfo == PrinterType.Clara)
                                {
                                    returnValue.TallyInformation += mLimitation_Clara.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else if (PrinterInfo == PrinterType.Amy)
                                {
                                    returnValue.TallyInformation += mLimitation_Amy.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else
                                {
                                    return null;
                                }
                                break;
                            }
                        #endregion
                        #region dotHeadFailure
                        case 5:
                            {
                                if (PrinterInfo == PrinterType.Clara)
                                {
                                    returnValue.DotHeadFailure += mLimitation_Clara.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else if (PrinterInfo == PrinterType.Amy)
                                {
                                    returnValue.DotHeadFailure += mLimitation_Amy.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else
                                {
                                    return null;
                                }                               

                                break;
                            }
                        #endregion
                        #region sensorAndKeyStatus
                        case 7:
                            {
                                if (PrinterInfo == PrinterType.Clara)
                                {
                                    returnValue.SensorandKeyInformation += mLimitation_Clara.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else if (PrinterInfo == PrinterType.Amy)
                                {
                                    returnValue.SensorandKeyInformation += mLimitation_Amy.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else
                                {
                                    return null;
                                }

                                break;                                
                            }
                        #endregion
                        #region errorCodeInformation
                        case 6:
                            {
                                if (PrinterInfo == PrinterType.Clara)
                                {
                                    returnValue.ErrorCodeInformation += mLimitation_Clara.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else if (PrinterInfo == PrinterType.Amy)
                                {
                                    returnValue.ErrorCodeInformation += mLimitation_Amy.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else
                                {
                                    return null;
                                }

                                break;
                            }
                        #endregion
                        #region analogSensor
                        case 8:
                            {
                                if (PrinterInfo == PrinterType.Clara)
                                {
                                    returnValue.AnalogSensorInformation += mLimitation_Clara.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else if (PrinterInfo == PrinterType.Amy)
                                {
                                    returnValue.AnalogSensorInformation += mLimitation_Amy.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else
                                {
                                    return null;
                                }

                                break;
                            }
                        #endregion
                        #region printerStatus
                        case 9:
                            {
                                if (PrinterInfo == PrinterType.Clara)
                                {
                                    returnValue.PrinterStatus += mLimitation_Clara.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else if (PrinterInfo == PrinterType.Amy)
                                {
                                    returnValue.PrinterStatus += mLimitation_Amy.StartConversion(item.Content, item.ConversionType, item.Data, group.Name);
                                }
                                else
                                {
                                    return null;
                                }

                                break;
                            }     
                        #endregion
                        default:
                            break;
                    }
                }
                groupCount++;
            }

            return returnValue;
        }

        /// <summary>
        /// The tally is read from a model-specific offset and passed through the helper's string
        /// conversion before being parsed as a 64-bit number. An unknown model, or a record that is
        /// too short, gives 0.
        /// </summary>
        public long GetReceiptLengthTally(PrinterType PrinterInfo, byte[] ErrorIDData)
        {
            var size = PrinterInfo == PrinterType.Amy ? mLimitation_Amy.ReceiptLengthSize : PrinterInfo == PrinterType.Clara ? mLimitation_Clara.ReceiptLengthSize : 0;
            var index = PrinterInfo == PrinterType.Amy ? mLimitation_Amy.ReceiptLengthIndex : PrinterInfo == PrinterType.Clara ? mLimitation_Clara.ReceiptLengthIndex : 0;
            // The buffer is fixed at 4 bytes, so the model's ReceiptLengthSize must be 4 or less.
            byte[] bytes = new byte[4];

            if (ErrorIDData == null || ErrorIDData.Length < size + index)
            {
                return 0;
            }

            for (int i = 0; i < size; i++)
            {
                bytes[i] = ErrorIDData[i + index];
            }

            switch (PrinterInfo)
            {
                case PrinterType.Amy:
                    return Convert.ToInt64(mLimitation_Amy.BytesToString(bytes));
                case PrinterType.Clara:
                    return Convert.ToInt64(mLimitation_Clara.BytesToString(bytes));
                default:
                    return 0;
            }
        }

        /// <summary>
        /// This cuts the raw log into consecutive fixed-size records, starting at byte 0. With
        /// ErrorIDSize 64, record 2 is bytes 128 to 191. The record count comes from the
        /// model-specific helper.
        /// </summary>
        public List<byte[]> GetErrorBytes(byte[] RawHistoricalLogData, PrinterType PrinterInfo, HistoricalData HistData)
        {
            int errorLogCount = 0;
            List<byte[]> totalErrorLog = new List<byte[]>();
            
            // Empty or null input gives an empty list, never null.
            if (RawHistoricalLogData == null || RawHistoricalLogData.Length == 0)
            {
                return totalErrorLog;
            }
            
            if (PrinterInfo == PrinterType.Clara)
            {
                errorLogCount = mLimitation_Clara.GetErrorLogCount(RawHistoricalLogData, HistData.ErrorID, HistData.ErrorIDSize);
            }
            else if (PrinterInfo == PrinterType.Amy)
            {
                errorLogCount = mLimitation_Amy.GetErrorLogCount(RawHistoricalLogData, HistData.ErrorID, HistData.ErrorIDSize);
            }
            else
            {
                errorLogCount = 0;
            }

            for (int i = 0; i < errorLogCount; i++)
            {
                byte[] tempArray = new byte[HistData.ErrorIDSize];
                for (int j = 0; j < HistData.ErrorIDSize; j++)
                {
                    tempArray[j] = RawHistoricalLogData[i * HistData.ErrorIDSize + j];
                }              
                totalErrorLog.Add(tempArray);
            }            

            return totalErrorLog;
        }

        public List<ErrorLogInformation.ErrorLog> CreateHistoricalErrorLogInformation(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            List<ErrorLogInformation.ErrorLog> totalErrorLog = new List<ErrorLogInformation.ErrorLog>();
            
            // The message is cleared at the start so that GetLastError reports only this run.
            // Several failure paths below return null and leave it empty.
            mLatestErrorMessage = string.Empty;
            string xmlPath = GetXMLPath(PrinterInfo.Type);
            // An empty path means the printer type has no layout, so the run stops before any
            // printer I/O takes place.
            if (xmlPath == string.Empty)
            {
                return null;
            }
            IconName = GetIconName(xmlPath);
            if (IconName == string.Empty)
            {
                return null;
            }


            HistoricalData histData = GetHistoricalErrorDataSize(xmlPath);
            // Zero in any field means the layout could not be read, because
            // GetHistoricalErrorDataSize returns a default struct on every failure.
            if (histData.ErrorID == 0 || histData.ErrorIDSize == 0 || histData.Size == 0)
            {
                return null;
            }

            byte[] rawHistoricalLogData = GetHistoricalLog(PrinterInfo, ZaldefenIf, histData);
            if (rawHistoricalLogData == null)
            {                
                mLatestErrorMessage = "Failed to get data from printer. Please make sure the correct printer is connected to the PC";
                return null;
            }

            List<byte[]> errorLogRawData = GetErrorBytes(rawHistoricalLogData, PrinterInfo.Type, histData);
            if (errorLogRawData == null)
            {
                return null;
            }
            
            foreach (var currentData in errorLogRawData)
            {                
                List<ErrorGroup> errorGroups = ListHistoricalLogInformation(xmlPath, PrinterInfo.Type, currentData);
                ErrorLogInformation.ErrorLog tempLog = ConvertHistoricalLogInformation(PrinterInfo.Type, errorGroups);
                if (tempLog == null)
                {
                    continue;
                }
                tempLog.ReceiptLength = GetReceiptLengthTally(PrinterInfo.Type, currentData);
                // The raw buffer is stored only inside the loop, so it is not updated when the log
                // holds no records.
                RawHistoricalLogData = rawHistoricalLogData;
                totalErrorLog.Add(tempLog);
            }
                                                
            return totalErrorLog;
        }

        public List<ErrorLogInformation.ErrorLog> CreateHistoricalErrorLogInformationFromLog(byte[] ImportFileData, ref PrinterType Printertype)
        {
            List<ErrorLogInformation.ErrorLog> totalErrorLog = new List<ErrorLogInformation.ErrorLog>();
            mLatestErrorMessage = string.Empty;

            // A file is accepted only when the checksum over every byte, including the appended
            // check bytes, comes out as two zero bytes. Any other result means the file was
            // changed after export.
            byte[] checksumCheckBytes = CheckSum.CheckSumAnalyzer.CalculateCheckSum(ImportFileData);
            if (checksumCheckBytes[0] != 0x00 || checksumCheckBytes[1] != 0x00)
            {
                mLatestErrorMessage = "Failed to create Historical Error Log information. \r\nChecksum is mismatched. \r\nPlease make sure the file has not been corrupted.";
                return null;
            }

            if (GetModelNumberFromImportData(ImportFileData) == string.Empty)
            {
                return null;
            }

            // Only the first 8 characters are compared with the registered model number. The
            // remaining bytes of the 30-byte window belong to the data that follows.
            string currentModelInfo = GetModelNumberFromImportData(ImportFileData).Substring(0, 8);

            // The ref parameter is reset first, so the caller sees Unknown whenever the model is
            // not recognised.
            Printertype = PrinterType.UnknownPrinter;

            if (currentModelInfo == mLimitation_Clara.GetModelNumber())
            {
                Printertype = PrinterType.Clara;
            }
            else if (currentModelInfo == mLimitation_Amy.GetModelNumber())
            {
                Printertype = PrinterType.Amy;
            }
            else
            {
                mLatestErrorMessage = "Failed to create Historical Error Log information. \r\nPlease make sure if the file size is correct or Printer Model Number information is registered";
                return null;
            }

            string xmlPath = GetXMLPath(Printertype);
            IconName = GetIconName(xmlPath);
            HistoricalData histData = GetHistoricalErrorDataSize(xmlPath);
            if (histData.ErrorID == 0 || histData.ErrorIDSize == 0 || histData.Size == 0)
            {
                return null;
            }

            // An import file must be exactly the XML log size plus the 26 extra bytes. For
            // example, a size of 1000 in the XML requires a 1026-byte file. Any other length is
            // rejected before slicing.
            if (ImportFileData.Length != histData.Size + gAdditionalImportDataSize)
            {
                return null;
            }
            
            byte[] rawHistoricalLogData = RetrieveRawHistoricalDataFromImportData(ImportFileData, gHistoricalDataStartIndex, histData.Size);            
            if (rawHistoricalLogData == null || rawHistoricalLogData.Length != histData.Size)
            {
                return null;
            }

            List<byte[]> errorLogRawData = GetErrorBytes(rawHistoricalLogData, Printertype, histData);
            if (errorLogRawData == null)
            {
                return null;
            }

            foreach (var currentData in errorLogRawData)
            {
                List<ErrorGroup> errorGroups = ListHistoricalLogInformation(xmlPath, Printertype, currentData);
                ErrorLogInformation.ErrorLog tempLog = ConvertHistoricalLogInformation(Printertype, errorGroups);
                if (tempLog == null)
                {
                    continue;
                }
                tempLog.ReceiptLength = GetReceiptLengthTally(Printertype, currentData);
                RawHistoricalLogData = rawHistoricalLogData;
                // Only the import path stamps the printer type on each entry. The live-printer
                // path leaves it unset.
                tempLog.Printer = Printertype;
                totalErrorLog.Add(tempLog);
            }
                        
            return totalErrorLog;
        }

        /// <summary>
        /// Any out-of-range index is caught and turned into null, so a short import gives null
        /// instead of an exception.
        /// </summary>
        public byte[] RetrieveRawHistoricalDataFromImportData(byte[] ImportData, int StartIndex, int Size)
        {
            byte[] returnValue = new byte[Size];

            try
            {
                for (int i = 0; i < Size; i++)
                {
                    returnValue[i] = ImportData[StartIndex + i];
                }
            }
            catch            
            {
                return null;
            }

            return returnValue;            
        }

        /// <summary>
        /// A code matches when it equals either the trimmed "on" text or the trimmed "off" text of
        /// an entry. The first match wins.
        /// </summary>
        public string GetErrorCategory(PrinterType Printertype, string ErrorInformation)
        {
            string returnValue = "";

            if (ErrorInformation == string.Empty)
            {
                return string.Empty;
            }

            string xmlPath = GetXMLPath(Printertype);

            Stream stream = null;
            try
            {
                stream = System.Windows.Application.GetResourceStream(new Uri(xmlPath, UriKind.RelativeOrAbsolute)).Stream;
            }
            catch
            {
                return "";
            }

            XDocument xdoc = new XDocument();
            try
            {
                xdoc = XDocument.Load(stream);
            }
            catch (Exception)
            {
                return string.Empty;
            }

            XElement historicalLogElem = xdoc.Element("HistoricalLog");
            XElement errorCodeElem = null;

            if (historicalLogElem == null)
            {
                // Unlike the other failures in this method, this one returns a message instead of
                // "". Callers that test for an empty string will take it as a category.
                return "HistoricalLog parent element is not found";
            }

            foreach (var element in historicalLogElem.Elements("HistoricalErrorData").Elements())
            {
                if (element.Attribute("name").Value == "errorCodeInformation")
                {
                    errorCodeElem = element;
                    break;
                }
            }

            if (errorCodeElem == null)
            {                
                // An empty result here is not an error, because the model may simply have no
                // errorCodeInformation group.
                return ""; //모델을 못찾은것이 아님! errorCodeInformation이 안쓰이는 모델일뿐.
            }

            // Entries are expected three levels below the errorCodeInformation element. Entries at
            // any other depth are not searched.
            foreach (var element in errorCodeElem.Elements())
            {
                foreach (var categoryElement in element.Elements())
                {
                        foreach (var subElement in categoryElement.Elements())
                        {                            
                            string off = subElement.Attribute("off") == null ? string.Empty : subElement.Attribute("off").Value.Trim();
                            string on = subElement.Attribute("on") == null ? string.Empty : subElement.Attribute("on").Value.Trim();

                            if (ErrorInformation == off || ErrorInformation == on)
                            {
                                returnValue = subElement.Attribute("category") == null ? string.Empty : subElement.Attribute("category").Value.Trim();
                                return returnValue;
                            }
                        }
                }
            }

            return returnValue;
        }      

        //이 함수는 Historical Error Monitoring List의 콤보박스를 채우기 위한 것이다.
        public List<string> ListAllErrorCategory(PrinterType Printertype)   
        {
            List<string> returnValue = new List<string>();            
            string tempvalue = "";
            string xmlPath = GetXMLPath(Printertype);

            Stream stream = null;
            try
            {
                stream = System.Windows.Application.GetResourceStream(new Uri(xmlPath, UriKind.RelativeOrAbsolute)).Stream;
            }
            catch 
            {
                return null;
            }

            XDocument xdoc = new XDocument();
            try
            {
                xdoc = XDocument.Load(stream);
            }
            catch (Exception)
            {
                return null;
            }

            XElement historicalLogElem = xdoc.Element("HistoricalLog");
            XElement errorCodeElem = null;

            if (historicalLogElem == null)
            {
                return null;
            }

            foreach (var element in historicalLogElem.Elements("HistoricalErrorData").Elements())
            {
                if (element.Attribute("name").Value == "errorCodeInformation")
                {
                    errorCodeElem = element;
                    break;
                }
            }

            if (errorCodeElem == null)
            {
                return null;
            }

            foreach (var element in errorCodeElem.Elements())
            {
                foreach (var categoryElement in element.Elements())
                {
                    foreach (var subElement in categoryElement.Elements())
                    {                        
                        tempvalue = subElement.Attribute("category") == null ? string.Empty : subElement.Attribute("category").Value.Trim();

                        // Empty categories are dropped, and duplicates are kept only once in
                        // first-seen order. This gives a stable list for the combo box.
                        if(tempvalue != string.Empty && !returnValue.Contains(tempvalue))
                        {
                            returnValue.Add(tempvalue);
                        }
                    }
                }
            }            

            return returnValue;
        }

        /// <summary>
        /// Only "on" texts are collected. Entries with no "on" attribute, or an empty one, are left
        /// out even when their category matches.
        /// </summary>
        public List<string> ListAllMembersOfErrorCategory(PrinterType Printertype, string ErrorCategory)
        {
            List<string> returnValue = new List<string>();

            // An empty category gives an empty list. A layout that cannot be loaded gives null
            // instead.
            if(ErrorCategory == string.Empty)
            {
                return returnValue;
            }

            string xmlPath = GetXMLPath(Printertype);

            Stream stream = null;
            try
            {
                stream = System.Windows.Application.GetResourceStream(new Uri(xmlPath, UriKind.RelativeOrAbsolute)).Stream;
            }
            catch
            {
                return null;
            }

            XDocument xdoc = new XDocument();
            try
            {
                xdoc = XDocument.Load(stream);
            }
            catch (Exception)
            {
                return null;
            }

            XElement historicalLogElem = xdoc.Element("HistoricalLog");
            XElement errorCodeElem = null;
            
            if (historicalLogElem == null)
            {
                return null;
            }

            foreach (var element in historicalLogElem.Elements("HistoricalErrorData").Elements())
            {
                if (element.Attribute("name").Value == "errorCodeInformation")
                {
                    errorCodeElem = element;
                    break;
                }
            }
            
            if (errorCodeElem == null)
            {
                return null;
            }

            foreach (var element in errorCodeElem.Elements())
            {
                foreach (var categoryElement in element.Elements())
                {
                    foreach (var subElement in categoryElement.Elements())
                    {
                        string errorTag = subElement.Attribute("category") == null ? string.Empty : subElement.Attribute("category").Value.Trim();

                        if (ErrorCategory == errorTag)
                        {
                            string tempvalue = subElement.Attribute("on") == null ? string.Empty : subElement.Attribute("on").Value.Trim();

                            if (tempvalue != string.Empty)
                            {                                
                                returnValue.Add(tempvalue);
                            }                            
                        }
                    }
                }
            }

            return returnValue;
        }

        public byte[] ModifyBinaryExportData(PrinterType PrinterModel, byte[] InputArray)
        {
            List<byte> tempData = new List<byte>();            
            try
            {              
                byte[] modelInformation = null;

                if (PrinterModel == PrinterType.Clara)
                {
                    modelInformation = System.Text.Encoding.ASCII.GetBytes(mLimitation_Clara.GetModelNumber());
                }
                else if (PrinterModel == PrinterType.Amy)
                {
                    modelInformation = System.Text.Encoding.ASCII.GetBytes(mLimitation_Amy.GetModelNumber());
                }
                else
                {
                    // An unknown model returns null before any version or checksum work is done.
                    return null;
                }                

                string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                string[] splitedVersion = version.Split(new char[] { '.' });
                version = "V"; //앞에 머리를 000으로 채운다.
                int index = 0;
                foreach (string tempVersion in splitedVersion)
                {
                    index++;
                    int zeroCount = 3 - tempVersion.Length;
                    for (int i = 0; i < zeroCount; i++)
                    {
                        version += "0";
                    }
                    // Only the fourth part is written without a trailing dot, so a four-part
                    // version gives four groups and three dots.
                    version += (index == 4) ? tempVersion : tempVersion + ".";
                }                
                byte[] versionArray = System.Text.Encoding.ASCII.GetBytes(version);                
                tempData.AddRange(versionArray);
                // The layout is version, then model number, then the printer data. The check bytes
                // are computed over all three and appended last. This is the layout that
                // CreateHistoricalErrorLogInformationFromLog checks on import.
                tempData.AddRange(modelInformation);
                tempData.AddRange(InputArray);                                
                byte[] data = tempData.ToArray();                
                // The check bytes are computed over the whole header plus the data. Any change to
                // the header format has to keep this call last, or an imported file will fail the
                // checksum test.
                byte[] checksumCheckBytes = CheckSum.CheckSumAnalyzer.CalculateCheckSumCheckBytes(data);                
                tempData.AddRange(checksumCheckBytes);
            }
            catch
            {
                return null;
            }

            return tempData.ToArray();
        }

        /// <summary>
        /// This holds the message from the last Create call, or is empty when that call set none.
        /// </summary>
        public string GetLastError()
        {
            return mLatestErrorMessage;
        }
    }
}
