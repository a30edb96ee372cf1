using BaseWindowSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using EvveNex;
using ValviRia;
using System.Text;
using CalriTec.ThermalHeadAnalyzer.Printer;


namespace CalriTec.ThermalHeadAnalyzer
{
    class Limitation
    {
        private ZALDEFENLog mLog = null;
        string mLatestErrorMessage = "";
        private ClaraLimitation mLimitation_Clara = null;
        private AmyLimitation mLimitation_Amy = null;

        private const int gModelNumberInImportDataIndex = 16;
        /// <summary>
        /// Reads 30 bytes, more than the 8-byte model number, so only the first 8 characters are
        /// compared when importing.
        /// </summary>
        private const int gModelNumberSize = 30;
        /// <summary>
        /// Dot data follows the 16-byte version header and the 8-byte model number: 16 + 8 = 24.
        /// </summary>
        private const int gThermalDotsDataStartIndex = 24;
        /// <summary>
        /// The 24-byte header plus the 2 trailing check bytes. The file length must equal the dot
        /// data size plus 26.
        /// </summary>
        private const int gAdditionalImportDataSize = 26;
        
        public Limitation(ZALDEFENLog Log)
        {
            mLimitation_Clara = new ClaraLimitation(Log);
            mLimitation_Amy = new AmyLimitation(Log);
            mLog = Log;
        }

        public string GetIconName(PrinterType Printertype)
        {
            if (Printertype == PrinterType.Amy)
            {
                return mLimitation_Amy.GetIconName();
            }
            else if (Printertype == PrinterType.Clara)
            {
                return mLimitation_Clara.GetIconName();
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string when the data is null or too short to hold all 30 bytes. Callers
        /// treat empty as an invalid file.
        /// </summary>
        public string GetModelNumberFromImportData(byte[] Data)
        {
            string modelName = "";
            if (Data == null) return string.Empty;

            byte[] data = new byte[gModelNumberSize];
            if (Data.Length < gModelNumberInImportDataIndex + gModelNumberSize)
            {
                return string.Empty;
            }

            for (int idx = 0; idx < gModelNumberSize; idx++)
            {
                data[idx] = Data[gModelNumberInImportDataIndex + idx];
            }
            try
            {
                modelName = Encoding.ASCII.GetString(data);
            }
            catch
            {
                return string.Empty;
            }
            return modelName;
        }

        /// <summary>
        /// Returns null on any failure. A failed read or analysis leaves a message for
        /// GetLastError, but an unknown printer type leaves it empty.
        /// </summary>
        public ThermalHeadData GetThermalHeadDotInformation(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            byte[] rawData = null;
            ThermalHeadData data = new ThermalHeadData();
            mLatestErrorMessage = string.Empty;
            
            int totalDotFailureCount = 0;

            int[] buffer = null;
            
            if (PrinterInfo.Type == PrinterType.Clara)
            {
                data.MaxResistance = mLimitation_Clara.MaxResistance;
                data.MinResistance = mLimitation_Clara.MinResistance;
                data.FirstDotIndex = mLimitation_Clara.FirstDotIndex;
                data.LastDotIndex = mLimitation_Clara.LastDotIndex;

                // Getting data from the printer
                if (mLimitation_Clara.GetThermalDotsInformation(PrinterInfo, ZaldefenIf, (uint)mLimitation_Clara.DotFailuresDataReceivedSize, ref rawData) <= 0)
                {
                    mLatestErrorMessage = "Failed to get data from printer. Please make sure the correct printer is connected to the PC";
                    return null;
                }
                data.RawData = rawData;
            
                // The data is received. Analyzing...
                // Dot resistances values will be returned.
                buffer = mLimitation_Clara.GetDotResistanceValues(rawData, out totalDotFailureCount);
            }
            else if(PrinterInfo.Type == PrinterType.Amy)
            {
                data.MaxResistance = mLimitation_Amy.MaxResistance;
                data.MinResistance = mLimitation_Amy.MinResistance;
                data.FirstDotIndex = mLimitation_Amy.FirstDotIndex;
                data.LastDotIndex = mLimitation_Amy.LastDotIndex;

                // Getting data from the printer
                if (mLimitation_Amy.GetThermalDotsInformation(PrinterInfo, ZaldefenIf, (uint)mLimitation_Amy.DotFailuresDataReceivedSize, ref rawData) <= 0)
                {
                    mLatestErrorMessage = "Failed to get data from printer. Please make sure the correct printer is connected to the PC";
                    return null;
                }
                data.RawData = rawData;

                // The data is received. Analyzing...
                // Dot resistances values will be returned.
                buffer = mLimitation_Amy.GetDotResistanceValues(rawData, out totalDotFailureCount);
            }
            else
            {
                // Error
                return null;
            }

            // If data cannot be analyzed successfully
            if (buffer == null)
            {
                mLatestErrorMessage = "Failed to calculate the dot resistances value.";
                return null;
            }

            data.DotResistances = buffer;
            data.DotFailures = totalDotFailureCount;
            
            return data;
        }

        /// <summary>
        /// Checks run in this order: checksum, then model number, then exact length. Only after all
        /// three pass are the dot data copied out and analyzed. Printertype is set to Unknown
        /// before the model comparison, so on a model mismatch the caller sees Unknown.
        /// </summary>
        public ThermalHeadData GetThermalHeadDotInformationFromBinFile(byte[] ImportFileData, ref PrinterType Printertype)
        {
            ThermalHeadData data = new ThermalHeadData();
            mLatestErrorMessage = string.Empty;

            // Checks the checksum of the imported file.
            byte[] src = CheckSum.CheckSumAnalyzer.CalculateCheckSum(ImportFileData);
            
            // An intact file gives zero in both of the first two result bytes. Any other value
            // rejects the file.
            if (src[0] != 0x00 || src[1] != 0x00)
            {
                mLatestErrorMessage = "Fail to analyze dot resistances data. \r\nChecksum is mismatched. \r\nPlease make sure the file has not been corrupted.";
                return null;
            }

            if (GetModelNumberFromImportData(ImportFileData) == string.Empty) return null;

            // ASCII decoding of 30 bytes always gives 30 characters, so taking the first 8 cannot
            // throw here.
            string modelNum = GetModelNumberFromImportData(ImportFileData).Substring(0, 8);
            Printertype = PrinterType.UnknownPrinter;
            
            // Checks if Model information is right.
            if (modelNum == mLimitation_Clara.GetModelNumber())
            {
                Printertype = PrinterType.Clara;
            }
            else if (modelNum == mLimitation_Amy.GetModelNumber())
            {
                Printertype = PrinterType.Amy;
            }
            else
            {
                mLatestErrorMessage = "Fail to analyze dot resistances data. \r\nPlease make sure if the file size is correct or Printer Model Number information is registered";
                return null;
            }

            int totalFailureCount = 0;
            int dotResistanceDataSize = 0;

            if (Printertype == PrinterType.Clara)
            {
                data.MaxResistance = mLimitation_Clara.MaxResistance;
                data.MinResistance = mLimitation_Clara.MinResistance;
                data.FirstDotIndex = mLimitation_Clara.FirstDotIndex;
                data.LastDotIndex = mLimitation_Clara.LastDotIndex;
                
                dotResistanceDataSize = mLimitation_Clara.DotFailuresDataReceivedSize;
            }
            else if (Printertype == PrinterType.Amy)
            {
                data.MaxResistance = mLimitation_Amy.MaxResistance;
                data.MinResistance = mLimitation_Amy.MinResistance;
                data.FirstDotIndex = mLimitation_Amy.FirstDotIndex;
                data.LastDotIndex = mLimitation_Amy.LastDotIndex;

                dotResistanceDataSize = mLimitation_Amy.DotFailuresDataReceivedSize;
            }
            else
            {
                return null;
            }

            // This exact length check guarantees the copy below stays inside the array.
            if (ImportFileData.Length != dotResistanceDataSize + gAdditionalImportDataSize) return null;

            byte[] rawThermalDotsData = RetrieveRawThermalDotsDataFromImportData(ImportFileData, gThermalDotsDataStartIndex, dotResistanceDataSize);

            int[] buffer = null;
            if (Printertype == PrinterType.Clara)
            {
                buffer = mLimitation_Clara.GetDotResistanceValues(rawThermalDotsData, out totalFailureCount);
            }
            else if (Printertype == PrinterType.Amy)
            {
                buffer = mLimitation_Amy.GetDotResistanceValues(rawThermalDotsData, out totalFailureCount);
            }
            if (buffer == null) return null;

            data.DotResistances = buffer;
            data.DotFailures = totalFailureCount;
            data.RawData = rawThermalDotsData;
            
            return data;
        }

        /// <summary>
        /// The output layout is the version header, then the model number, then InputArray, then
        /// the check bytes. The import offsets above depend on this layout. Returns null for an
        /// unknown model or on any exception.
        /// </summary>
        public byte[] ModifyBinaryExportData(PrinterType PrinterModel, byte[] InputArray)
        {
            List<byte> OutputArray = new List<byte>();
            
            try
            {
                byte[] preparedModelInformationInByteArray = null;

                // save Thermal head number
                // 8 ascii + Model name
                if (PrinterModel == PrinterType.Clara)
                {
                    preparedModelInformationInByteArray = Encoding.ASCII.GetBytes(mLimitation_Clara.GetModelNumber());
                }
                else if (PrinterModel == PrinterType.Amy)
                {
                    preparedModelInformationInByteArray = Encoding.ASCII.GetBytes(mLimitation_Amy.GetModelNumber());
                }
                else return null;

                // Get the current version number of PosPrinter SM
                string versionInfo = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                string[] versions = versionInfo.Split('.');
                versionInfo = "V";
                int index = 0;
                foreach (string version in versions)
                {
                    index++;
                    for (int num1Length = 3 - version.Length, idx = 0; idx < num1Length; idx++)
                    {
                        versionInfo = versionInfo + "0";
                    }
                    // No dot is added after the fourth part, so the header does not end with a
                    // dot.
                    versionInfo = index == 4 ? versionInfo + version : versionInfo + version + ".";
                }
                OutputArray.AddRange(Encoding.ASCII.GetBytes(versionInfo));
                OutputArray.AddRange(preparedModelInformationInByteArray);
                OutputArray.AddRange(InputArray);
                // The check bytes are computed over everything before them, so they must be
                // appended last.
                byte[] checkBytes = CheckSum.CheckSumAnalyzer.CalculateCheckSumCheckBytes(OutputArray.ToArray());
                OutputArray.AddRange(checkBytes);
            }
            catch
            {
                return null;
            }
            return OutputArray.ToArray();
        }

        /// <summary>
        /// Returns null instead of throwing when StartIndex + Size runs past the end of ImportData.
        /// </summary>
        public byte[] RetrieveRawThermalDotsDataFromImportData(byte[] ImportData, int StartIndex, int Size)
        {
            byte[] rawThermalDotsData = new byte[Size];
            try
            {
                for (int idx = 0; idx < Size; idx++)
                {
                    rawThermalDotsData[idx] = ImportData[StartIndex + idx];
                }
            }
            catch
            {
                return null;
            }
            return rawThermalDotsData;
        }

        public string GetLastError()
        {
            return mLatestErrorMessage;
        }
    }
}
