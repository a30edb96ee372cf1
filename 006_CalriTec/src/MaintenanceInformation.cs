using System;
using System.Collections.Generic;
using System.Linq;
using BaseWindowSystem;

namespace CalriTec
{
    /// <summary>
    /// Result of a health check, from best to worst; Unknown when no check ran
    /// </summary>
    public enum ErrorType
    {
        NoError,
        Information,
        Alert,
        Error,
        Unknown
    }

    /// <summary>
    /// Health check categories; the values are the check numbers the screens pass
    /// </summary>
    public enum HealthIssue
    {
        ThermalHead = 0,
        Cutter = 1,
        Sensor = 2,
        Imminent = 3,
        All = 4
    }

    /// <summary>
    /// Maintenance data of one printer, converted group by group (content name to text)
    /// </summary>
    public class PrinterMaintenanceInformation
    {
        public PrinterType Printer { get; set; }
        public Dictionary<string, string> ModelInformation { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> FirmwareRevision { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> PrinterConfiguration { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> TallyInformation { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> CurrentSensorValue { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> SensorCalibrationValue { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> CutCycleTime { get; set; } = new Dictionary<string, string>();
        public List<string> PrinterStatus { get; set; } = new List<string>();
        public List<MaintenanceErrorLog> ErrorLogs { get; set; } = new List<MaintenanceErrorLog>();
    }

    /// <summary>
    /// One error log of the maintenance data
    /// </summary>
    public class MaintenanceErrorLog
    {
        public int ErrorID { get; set; }
        public string ErrorCode { get; set; } = "";
        public string PrinterStatus { get; set; } = "";
        public long HoursON { get; set; }
    }

    /// <summary>
    /// Dot resistances of the thermal head, in ohm, with the range a good dot lies in
    /// </summary>
    public class ThermalHeadData
    {
        public int MaxResistance { get; set; }
        public int MinResistance { get; set; }
        public int FirstDotIndex { get; set; }
        public int LastDotIndex { get; set; }
        public byte[] RawData { get; set; }
        public int[] DotResistances { get; set; }
        public int DotFailures { get; set; }

        private IEnumerable<int> PrintingDots
        {
            get { return DotResistances.Skip(FirstDotIndex).Take(LastDotIndex - FirstDotIndex + 1); }
        }

        public int ActualMaxResistance
        {
            get { return PrintingDots.Max(); }
        }

        public int ActualMinResistance
        {
            get { return PrintingDots.Min(); }
        }

        /// <summary>
        /// Share of printing dots whose resistance is in range, in whole percent
        /// </summary>
        public int Percentage
        {
            get { return PrintingDots.Count(r => r >= MinResistance && r <= MaxResistance) * 100 / PrintingDots.Count(); }
        }
    }
}

namespace CheckSum
{
    /// <summary>
    /// Two check sums over a byte array (Fletcher-16: a running sum and the sum of the running
    /// sums, both modulo 255). The check bytes appended to data make both sums 0.
    /// </summary>
    public static class CheckSumAnalyzer
    {
        public static byte[] CalculateCheckSum(byte[] Data)
        {
            int sum1 = 0, sum2 = 0;
            foreach (byte b in Data)
            {
                sum1 = (sum1 + b) % 255;
                sum2 = (sum2 + sum1) % 255;
            }
            return new byte[] { (byte)sum1, (byte)sum2 };
        }

        public static byte[] CalculateCheckSumCheckBytes(byte[] Data)
        {
            byte[] sums = CalculateCheckSum(Data);
            int check1 = 255 - ((sums[0] + sums[1]) % 255);
            int check2 = 255 - ((sums[0] + check1) % 255);
            return new byte[] { (byte)check1, (byte)check2 };
        }
    }
}

namespace CSVWriterReader
{
    /// <summary>
    /// One row of a CSV file
    /// </summary>
    public class CsvRow : List<string>
    {
    }

    /// <summary>
    /// Writes rows as comma separated values; a value holding a comma, quote or line break is
    /// quoted, with its quotes doubled
    /// </summary>
    public class CsvFileWriter : System.IO.StreamWriter
    {
        public CsvFileWriter(string FileName) : base(FileName)
        {
        }

        public void WriteRow(CsvRow Row)
        {
            WriteLine(string.Join(",", Row.Select(value =>
                (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0) ? "\"" + value.Replace("\"", "\"\"") + "\"" : value)));
        }
    }
}
