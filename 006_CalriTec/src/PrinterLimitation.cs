using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using BaseWindowSystem;
using EvveNex;
using ValviRia;

namespace CalriTec
{
    /// <summary>
    /// What the maintenance screens ask of one printer model: its layout, the maintenance data,
    /// historical log and dot resistances read from it, their conversion into text and the health
    /// checks. The per-screen ClaraLimitation and AmyLimitation classes pick the model and layout.
    /// </summary>
    public class PrinterLimitation
    {
        // Requests to the printer, each answered on the data port (real-time port for the paper
        // status) with the data the layout sizes.
        public static readonly byte[] MaintenanceDataCommand = { 0x1D, 0x49, 0x40, 0x4D };
        public static readonly byte[] HistoricalLogCommand = { 0x1D, 0x49, 0x40, 0x48 };
        public static readonly byte[] ThermalDotsCommand = { 0x1D, 0x49, 0x40, 0x44 };
        public static readonly byte[] ModelNameCommand = { 0x1D, 0x49, 0x42 };
        public static readonly byte[] SerialNumberCommand = { 0x1D, 0x49, 0x40, 0x23 };
        public static readonly byte[] PaperStatusCommand = { 0x10, 0x04, 0x04 };
        public static readonly byte[] MacAddressCommand = { 0x10, 0x19, 0xF3 };

        /// <summary>Paper status bits 2 and 3: roll paper near its end</summary>
        private const byte gPaperNearEnd = 0x0C;
        /// <summary>Model name in the maintenance data: 15 characters, as hex text</summary>
        private const int gModelNameLength = 15;
        private const int gSerialNumberLength = 11;

        /// <summary>Texts of the status byte bits (conversion type 2), bit 0 first</summary>
        private static readonly string[] gStatusBits = { "Paper Near End", "Paper End", "Cover Open", "Head Overheat", "Cutter Error", "Drawer Open", "Offline", "Recoverable Error" };

        private readonly PrinterType mType;
        private readonly string mLayout;
        protected ZALDEFENLog mLog;

        public string[] SupportedQR1GroupNames = { "PrinterInformation", "FirmwareRevision", "PrinterConfiguration", "TallyInformation", "CurrentSensorValues", "SensorCalibrationValues", "CutCycleTime", "OtherSensorStatus" };
        public string[] SupportedQR2GroupNames = { "ErrorIDNumber", "ErrorCodeInformation", "PrinterStatus", "HoursONTally" };
        public string[] SupportedGroupNames = { "errorIDNumber", "powerOnTime", "commandNumberInformation", "cutCycleTime", "tallyInformation", "dotHeadFailure", "errorCodeInformation", "sensorAndKeyStatus", "analogSensor", "printerStatus" };

        /// <summary>Receipt length inside one historical log record (ASCII digits)</summary>
        public int ReceiptLengthIndex = 20;
        public int ReceiptLengthSize = 4;

        /// <summary>Dot resistances: range of a good dot in ohm, the printing dots, 4 hex digits a dot</summary>
        public int MinResistance = 500;
        public int MaxResistance = 900;
        public int FirstDotIndex;
        public int LastDotIndex;
        public int DotFailuresDataReceivedSize;

        /// <summary>Life of the thermal head (km) and of the cutter (cuts)</summary>
        private readonly long mHeadLife;
        private readonly long mCutterLife;

        /// <param name="Layout">Name of the screen's layout file, before the model</param>
        public PrinterLimitation(ZALDEFENLog Log, PrinterType Type, string Layout)
        {
            mLog = Log;
            mType = Type;
            mLayout = Layout;
            int dots = (Type == PrinterType.Clara) ? 576 : 640;
            FirstDotIndex = 8;
            LastDotIndex = dots - 9;
            DotFailuresDataReceivedSize = dots * 4;
            mHeadLife = (Type == PrinterType.Clara) ? 100 : 150;
            mCutterLife = (Type == PrinterType.Clara) ? 1000000 : 1500000;
        }

        public string GetModelNumber()
        {
            return (mType == PrinterType.Clara) ? "TRST-P1X" : "TRST-P2X";
        }

        public string GetXMLPath()
        {
            return "/Resource/" + mLayout + "_" + GetModelNumber() + ".xml";
        }

        public string GetIconName()
        {
            return GetModelNumber() + ".png";
        }

        #region Printer communication

        /// <summary>
        /// Sends Command on the data port and reads Data.Length bytes back, in as many pieces as
        /// they come
        /// </summary>
        /// <returns>bytes received; 0 or less on failure</returns>
        protected int Query(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, byte[] Command, ref byte[] Data)
        {
            int received = 0;
            if ((PrinterInfo.InitAsXXXX(ZaldefenIf) >= 0) && (ZaldefenIf.OpenPort(1000) >= 0) && (ZaldefenIf.SendPort(Command, (uint)Command.Length, 1000) >= 0))
            {
                byte[] piece = new byte[Data.Length];
                while (received < Data.Length)
                {
                    int size = ZaldefenIf.ReceivePort(ref piece, 3000);
                    if (size <= 0)
                        break;
                    size = Math.Min(size, Data.Length - received);
                    Array.Copy(piece, 0, Data, received, size);
                    received += size;
                }
            }
            ZaldefenIf.Fini();
            if (received < Data.Length)
            {
                mLog?.GenErr(0, Sign.SignGenError, "Received " + received + " of " + Data.Length + " bytes");
                return -1;
            }
            return received;
        }

        public int GetMaintenanceData(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, uint ReceiveSize, ref byte[] Data)
        {
            Data = new byte[ReceiveSize];
            return Query(PrinterInfo, ZaldefenIf, MaintenanceDataCommand, ref Data);
        }

        public int GetHistoricalLog(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, uint ReceiveSize, ref byte[] Data)
        {
            Data = new byte[ReceiveSize];
            return Query(PrinterInfo, ZaldefenIf, HistoricalLogCommand, ref Data);
        }

        public int GetThermalDotsInformation(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, uint ReceiveSize, ref byte[] Data)
        {
            Data = new byte[ReceiveSize];
            return Query(PrinterInfo, ZaldefenIf, ThermalDotsCommand, ref Data);
        }

        /// <summary>
        /// The model name, "_" name NUL from the printer, as the hex text the maintenance data holds
        /// </summary>
        public int GetModelNumber(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, ref byte[] ReturnedBytes)
        {
            byte[] reply = new byte[gModelNameLength + 2];
            if (Query(PrinterInfo, ZaldefenIf, ModelNameCommand, ref reply) <= 0)
                return 0;
            ReturnedBytes = ToHexText(reply.Skip(1).Take(gModelNameLength).Select(b => (b == 0) ? (byte)' ' : b).ToArray());
            return ReturnedBytes.Length;
        }

        /// <summary>
        /// The serial number, 11 characters between two bytes, as the hex text the maintenance
        /// data holds
        /// </summary>
        public int GetSerialNumber(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, ref byte[] ReturnedBytes)
        {
            byte[] reply = new byte[gSerialNumberLength + 2];
            if (Query(PrinterInfo, ZaldefenIf, SerialNumberCommand, ref reply) <= 0)
                return 0;
            ReturnedBytes = ToHexText(reply.Skip(1).Take(gSerialNumberLength).ToArray());
            return ReturnedBytes.Length;
        }

        /// <summary>
        /// Paper status through the real-time command; null when the printer does not answer
        /// </summary>
        public bool? IsPrinterInNearEndCondition(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, ref byte[] ReturnedBytes)
        {
            ReturnedBytes = new byte[1];
            int size = -1;
            if ((PrinterInfo.InitAsXXXX(ZaldefenIf) >= 0) && (ZaldefenIf.OpenPort(1000) >= 0))
                size = ZaldefenIf.RealTimeCommandPort(PaperStatusCommand, (uint)PaperStatusCommand.Length, ref ReturnedBytes, 1000);
            ZaldefenIf.Fini();
            if (size <= 0)
                return null;
            return (ReturnedBytes[0] & gPaperNearEnd) != 0;
        }

        /// <summary>
        /// MAC address, "xx.xx.xx.xx.xx.xx" between two bytes; empty when it can't be read
        /// </summary>
        public string GetEthernetMacAddress(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            byte[] reply = new byte[19];
            if (Query(PrinterInfo, ZaldefenIf, MacAddressCommand, ref reply) <= 0)
                return "";
            return Encoding.ASCII.GetString(reply, 1, 17);
        }

        /// <summary>
        /// Sends the TCP port password (1D 54 05 password 00)
        /// </summary>
        /// <returns>bytes sent; 0 or less on failure</returns>
        public int TCPAuthentification(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, string AuthPassword)
        {
            return PrinterInfo.SendTcpAuthentication(ZaldefenIf, AuthPassword);
        }

        /// <summary>
        /// Opens the TCP port with the password of the signed-in user; the printer is taken as
        /// connected when it then answers the serial number query
        /// </summary>
        public int TCPAuthentification(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, string UserName, string Password, ref bool IsVerificationSuccessfull)
        {
            int sent = TCPAuthentification(PrinterInfo, ZaldefenIf, Password);
            byte[] reply = new byte[gSerialNumberLength + 2];
            IsVerificationSuccessfull = (sent > 0) && (Query(PrinterInfo, ZaldefenIf, SerialNumberCommand, ref reply) > 0);
            return sent;
        }

        #endregion

        #region Conversion

        private static byte[] ToHexText(byte[] Data)
        {
            return Encoding.ASCII.GetBytes(string.Concat(Data.Select(b => b.ToString("X2"))));
        }

        private static byte[] FromHexText(byte[] Data)
        {
            byte[] result = new byte[Data.Length / 2];
            for (int i = 0; i < result.Length; i++)
                result[i] = Convert.ToByte(Encoding.ASCII.GetString(Data, i * 2, 2), 16);
            return result;
        }

        /// <summary>
        /// ASCII digits as a number without leading zeros, e.g. "0012" gives "12"
        /// </summary>
        public string BytesToString(byte[] Data)
        {
            string digits = Encoding.ASCII.GetString(Data).Trim('\0', ' ').TrimStart('0');
            return (digits == "") ? "0" : digits;
        }

        private static string StatusTexts(byte Status, string[] Texts)
        {
            return string.Concat(Enumerable.Range(0, 8).Where(bit => (Status & (1 << bit)) != 0).Select(bit => Texts[bit] + "\r\n"));
        }

        /// <summary>
        /// One maintenance data item as text. DataType 0: the item is hex text of bytes; 1: plain
        /// ASCII. ConversionType 0: text; 1: number (bytes big-endian, or ASCII digits); 2: the
        /// status bits of the first byte, one text a line.
        /// </summary>
        public string StartMaintenanceDataConversion(string Content, int DataType, int ConversionType, byte[] Data, string GroupName, string QRCode)
        {
            byte[] value = (DataType == 0) ? FromHexText(Data) : Data;
            switch (ConversionType)
            {
                case 1:
                    return (DataType == 0) ? value.Aggregate(0L, (number, b) => (number << 8) | b).ToString() : BytesToString(value);
                case 2:
                    return StatusTexts(value[0], gStatusBits);
                default:
                    return Encoding.ASCII.GetString(value).Trim('\0', ' ');
            }
        }

        /// <summary>
        /// One historical log item (ASCII) as text. ConversionType 0: text; 1: number; 2: error
        /// code bits (two hex digits), each set bit's "on" text from the layout, one a line.
        /// </summary>
        public string StartConversion(string Content, int ConversionType, byte[] Data, string GroupName)
        {
            switch (ConversionType)
            {
                case 1:
                    return BytesToString(Data);
                case 2:
                    return StatusTexts(FromHexText(Data)[0], ErrorCodeTexts(Content));
                default:
                    return Encoding.ASCII.GetString(Data).Trim('\0', ' ');
            }
        }

        /// <summary>
        /// The "on" texts of an error code item's bits in the layout, bit 0 first
        /// </summary>
        private string[] ErrorCodeTexts(string Content)
        {
            string[] texts = Enumerable.Range(0, 8).Select(bit => "Error bit " + bit).ToArray();
            Stream stream = System.Windows.Application.GetResourceStream(new Uri(GetXMLPath(), UriKind.RelativeOrAbsolute)).Stream;
            XElement item = XDocument.Load(stream).Descendants().FirstOrDefault(e => (string)e.Attribute("content") == Content);
            if (item != null)
            {
                foreach (XElement bit in item.Descendants().Where(e => e.Attribute("bit") != null))
                    texts[(int)bit.Attribute("bit")] = (string)bit.Attribute("on");
            }
            return texts;
        }

        /// <summary>
        /// Records in the historical log, up to the first empty one (all 'F') and at most
        /// MaxCount
        /// </summary>
        public int GetErrorLogCount(byte[] RawData, int MaxCount, int RecordSize)
        {
            int count = 0;
            while (count < MaxCount && (count + 1) * RecordSize <= RawData.Length
                && RawData.Skip(count * RecordSize).Take(RecordSize).Any(b => b != 'F'))
                count++;
            return count;
        }

        /// <summary>
        /// Resistance of every dot (4 hex digits a dot); a printing dot outside the good range is
        /// a failure
        /// </summary>
        public int[] GetDotResistanceValues(byte[] RawData, out int TotalFailureCount)
        {
            TotalFailureCount = 0;
            if (RawData == null || RawData.Length != DotFailuresDataReceivedSize)
                return null;
            int[] values = new int[RawData.Length / 4];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = Convert.ToInt32(Encoding.ASCII.GetString(RawData, i * 4, 4), 16);
                if (i >= FirstDotIndex && i <= LastDotIndex && (values[i] < MinResistance || values[i] > MaxResistance))
                    TotalFailureCount++;
            }
            return values;
        }

        #endregion

        #region Health checks

        private static long Number(Dictionary<string, string> Values, string Content)
        {
            string text;
            long number;
            return (Values.TryGetValue(Content, out text) && long.TryParse(text, out number)) ? number : -1;
        }

        /// <summary>
        /// Wear against life: from 80 % an alert, from 100 % an error
        /// </summary>
        private static bool CheckWear(long Used, long Life, string Part, out List<ErrorType> Results, out List<string> Messages)
        {
            Results = new List<ErrorType>();
            Messages = new List<string>();
            if (Used < 0)
                return false;
            long percent = Used * 100 / Life;
            Results.Add((percent >= 100) ? ErrorType.Error : (percent >= 80) ? ErrorType.Alert : ErrorType.NoError);
            Messages.Add(Part + " has used " + percent + "% of its life (" + Used + " of " + Life + ").");
            return true;
        }

        public bool TryPerformThermalHeadHealthCheck(PrinterMaintenanceInformation MaintenanceInfo, out List<ErrorType> Results, out List<string> Messages)
        {
            return CheckWear(Number(MaintenanceInfo.TallyInformation, "Head Distance (km)"), mHeadLife, "Thermal head", out Results, out Messages);
        }

        public bool TryPerformCutterHealthCheck(PrinterMaintenanceInformation MaintenanceInfo, out List<ErrorType> Results, out List<string> Messages)
        {
            return CheckWear(Number(MaintenanceInfo.TallyInformation, "Cut Count"), mCutterLife, "Cutter", out Results, out Messages);
        }

        /// <summary>
        /// The paper sensor reads below its calibrated threshold: an alert (the sensor needs
        /// cleaning)
        /// </summary>
        public bool TryPerformSensorHealthCheck(PrinterMaintenanceInformation MaintenanceInfo, out List<ErrorType> Results, out List<string> Messages)
        {
            Results = new List<ErrorType>();
            Messages = new List<string>();
            long value = Number(MaintenanceInfo.CurrentSensorValue, "Paper Sensor");
            long threshold = Number(MaintenanceInfo.SensorCalibrationValue, "Paper Sensor Threshold");
            if (value < 0 || threshold < 0)
                return false;
            bool low = value < threshold;
            Results.Add(low ? ErrorType.Alert : ErrorType.NoError);
            Messages.Add(low ? "Paper sensor reads " + value + ", below its threshold " + threshold + ": clean the sensor." : "Paper sensor is in good condition.");
            return true;
        }

        /// <summary>
        /// Errors logged in the last OperatingHour hours of power-on time, each an alert
        /// </summary>
        public bool TryPerformImminentHealthCheck(PrinterMaintenanceInformation MaintenanceInfo, int OperatingHour, out List<ErrorType> Results, out List<string> Messages)
        {
            Results = new List<ErrorType>();
            Messages = new List<string>();
            List<MaintenanceErrorLog> logs = MaintenanceInfo.ErrorLogs.Where(l => l != null).ToList();
            long latest = logs.Count == 0 ? 0 : logs.Max(l => l.HoursON);
            foreach (MaintenanceErrorLog log in logs.Where(l => l.HoursON > latest - OperatingHour))
            {
                Results.Add(ErrorType.Alert);
                Messages.Add("Error " + log.ErrorID + " (" + log.ErrorCode + ") at " + log.HoursON + " h");
            }
            if (Results.Count == 0)
            {
                Results.Add(ErrorType.NoError);
                Messages.Add("No error in the last " + OperatingHour + " hours.");
            }
            return true;
        }

        private static bool Worst(bool Done, List<ErrorType> Results, List<string> Messages, out ErrorType Result, out string Message)
        {
            Result = Results.Count == 0 ? ErrorType.Unknown : Results.Max();
            Message = string.Join("\n", Messages);
            return Done;
        }

        public bool TryPerformThermalHeadHealthCheck(PrinterMaintenanceInformation MaintenanceInfo, out ErrorType Result, out string Messages)
        {
            List<ErrorType> results;
            List<string> messages;
            return Worst(TryPerformThermalHeadHealthCheck(MaintenanceInfo, out results, out messages), results, messages, out Result, out Messages);
        }

        public bool TryPerformCutterHealthCheck(PrinterMaintenanceInformation MaintenanceInfo, out ErrorType Result, out string Messages)
        {
            List<ErrorType> results;
            List<string> messages;
            return Worst(TryPerformCutterHealthCheck(MaintenanceInfo, out results, out messages), results, messages, out Result, out Messages);
        }

        public bool TryPerformSensorHealthCheck(PrinterMaintenanceInformation MaintenanceInfo, out ErrorType Result, out string Messages)
        {
            List<ErrorType> results;
            List<string> messages;
            return Worst(TryPerformSensorHealthCheck(MaintenanceInfo, out results, out messages), results, messages, out Result, out Messages);
        }

        public bool TryPerformImminentHealthCheck(PrinterMaintenanceInformation MaintenanceInfo, int OperatingHour, out ErrorType Result, out string Messages)
        {
            List<ErrorType> results;
            List<string> messages;
            return Worst(TryPerformImminentHealthCheck(MaintenanceInfo, OperatingHour, out results, out messages), results, messages, out Result, out Messages);
        }

        #endregion
    }
}
