using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BaseWindowSystem;
using CalriTec;
using CalriTec.HistoricalErrorLog;
using CSVWriterReader;
using ValviRia;
using Xunit;
using MaintenanceGroup = CalriTec.Information.Limitation.MaintenanceGroup;
using MaintenanceItem = CalriTec.Information.Limitation.MaintenanceItem;

namespace PrinterUtilities.Tests
{
    public class CalriTecTests
    {
        /// <summary>The stand-in's answer to one of 006's requests.</summary>
        private static byte[] Read(byte[] command, int size)
        {
            var printer = StandIn.Printer;
            var zaldefenIf = new ZALDEFENInterface();
            var data = new List<byte>();
            byte[] piece = new byte[size];
            zaldefenIf.InitAsEthernet(StandIn.Address, printer.DataPort, printer.RealTimePort);
            zaldefenIf.OpenPort(1000);
            zaldefenIf.SendPort(command, (uint)command.Length, 1000);
            int received;
            // The answer can arrive in several pieces, so reading goes on until size bytes are in
            // or a receive returns nothing within a second. If the printer stops early, the array
            // is shorter than size.
            while (data.Count < size && (received = zaldefenIf.ReceivePort(ref piece, 1000)) > 0)
                data.AddRange(piece.Take(received));
            zaldefenIf.Fini();
            return data.ToArray();
        }

        /// <summary>
        /// Builds a group holding one item whose Data is size bytes of data starting at index; the
        /// two last arguments pass straight through as DataType and ConversionType.
        /// </summary>
        private static MaintenanceGroup Group(string name, byte[] data, int index, int size, int dataType, int conversion) =>
            new MaintenanceGroup { Name = name, MaintenanceItems = new List<MaintenanceItem> { new MaintenanceItem { Content = name, Data = data.Skip(index).Take(size).ToArray(), DataType = dataType, ConversionType = conversion } } };

        [Fact]
        public void MaintenanceDataBecomesInformationAndErrorLogItems()
        {
            var limitation = new CalriTec.Information.Limitation(null);
            byte[] data = Read(PrinterLimitation.MaintenanceDataCommand, 588);
            byte[] qr1 = null, qr2 = null;

            // Both offsets are passed as given; the two payloads come back through the ref
            // arguments.
            limitation.SeparateQRData(data, 104, 484, ref qr1, ref qr2);
            // The nulls keep each group at the list position the converter reads it from, and the
            // converter has to pass over null entries.
            var groups = new List<MaintenanceGroup> { Group("PrinterInformation", qr1, 34, 22, 0, 0), null, null, Group("TallyInformation", qr1, 70, 8, 1, 1), null, null, null, Group("OtherSensorStatus", qr1, 102, 2, 0, 2) };
            PrinterMaintenanceInformation information = limitation.ConvertMaintenanceInformation(PrinterType.Clara, groups);
            // Two records are expected from qr2, as asserted below, and the error log fields are
            // read from the second one.
            List<byte[]> logs = limitation.GetListOfErrorLogData(qr2, 24);
            MaintenanceErrorLog log = limitation.ConvertErrorLogInformation(PrinterType.Clara, new List<MaintenanceGroup> { Group("ErrorIDNumber", logs[1], 0, 4, 1, 1), Group("ErrorCodeInformation", logs[1], 4, 4, 1, 0), null, Group("HoursONTally", logs[1], 16, 8, 1, 1) });

            Assert.Equal("TRST-P1X", limitation.GetModelNumber(qr1).Trim());
            Assert.Equal(StandIn.Printer.SerialNumber, information.ModelInformation["PrinterInformation"]);
            Assert.Equal("12", information.TallyInformation["TallyInformation"]);
            // The sensor group with conversion 2 gives one empty string here, not an empty array.
            Assert.Equal(new[] { "" }, information.PrinterStatus);
            Assert.Equal(2, logs.Count);
            // Comparing a tuple checks all three fields in one assertion, so a failure shows every
            // value.
            Assert.Equal((31, "E004", 150L), (log.ErrorID, log.ErrorCode, log.HoursON));
        }

        [Fact]
        public void HealthChecksRateWearAgainstLife()
        {
            var limitation = new CalriTec.PrinterHealthPrediction.Limitation(null);
            var information = new PrinterMaintenanceInformation();
            // Tallies are held as strings, the way the conversion above produces them.
            information.TallyInformation["Head Distance (km)"] = "85";
            information.TallyInformation["Cut Count"] = "1000000";
            information.ErrorLogs.Add(new MaintenanceErrorLog { ErrorID = 4, HoursON = 10 });
            information.ErrorLogs.Add(new MaintenanceErrorLog { ErrorID = 7, HoursON = 500 });

            // The last argument picks which check runs; 100 is passed the same way to each.
            Assert.True(limitation.TryPerformHealthCheck(information, PrinterType.Clara, out ErrorType head, out string _, 100, (int)HealthIssue.ThermalHead));
            Assert.True(limitation.TryPerformHealthCheck(information, PrinterType.Clara, out ErrorType cutter, out string _, 100, (int)HealthIssue.Cutter));
            Assert.True(limitation.TryPerformHealthCheck(information, PrinterType.Clara, out ErrorType imminent, out string messages, 100, (int)HealthIssue.Imminent));
            // No sensor data was set, so the sensor check reports nothing.
            Assert.False(limitation.TryPerformHealthCheck(information, PrinterType.Clara, out ErrorType _, out string _, 100, (int)HealthIssue.Sensor));

            Assert.Equal((ErrorType.Alert, ErrorType.Error, ErrorType.Alert), (head, cutter, imminent));
            // Error 7 is reported and error 4 is not.
            Assert.Contains("Error 7", messages);
            Assert.DoesNotContain("Error 4", messages);
        }

        [Fact]
        public void HistoricalLogRecordsAreReadUpToTheFirstEmptyOne()
        {
            var limitation = new CalriTec.HistoricalErrorLog.Limitation(null);
            byte[] raw = Read(PrinterLimitation.HistoricalLogCommand, 800);

            // The three values are passed as given. Reading stops at the first empty record, so
            // only one record comes back from the 800 bytes.
            List<byte[]> records = limitation.GetErrorBytes(raw, PrinterType.Clara, new CalriTec.HistoricalErrorLog.Limitation.HistoricalData { ErrorID = 20, Size = 800, ErrorIDSize = 40 });
            // powerOnTime reads bytes 4 to 11 of the first record with conversion 1, which gives
            // "100".
            var group = new CalriTec.HistoricalErrorLog.Limitation.ErrorGroup { Name = "powerOnTime", ErrorItems = new List<CalriTec.HistoricalErrorLog.Limitation.ErrorItem> { new CalriTec.HistoricalErrorLog.Limitation.ErrorItem { Data = records[0].Skip(4).Take(8).ToArray(), ConversionType = 1 } } };
            // The null first entry stands where a group this test does not check would go.
            ErrorLogInformation.ErrorLog log = limitation.ConvertHistoricalLogInformation(PrinterType.Clara, new List<CalriTec.HistoricalErrorLog.Limitation.ErrorGroup> { null, group });

            Assert.Single(records);
            Assert.Equal(123, limitation.GetReceiptLengthTally(PrinterType.Clara, records[0]));
            Assert.Equal("100", log.TimeAfterPowerON);
        }

        [Fact]
        public void DotResistancesSurviveTheBinExportAndImport()
        {
            var limitation = new CalriTec.ThermalHeadAnalyzer.Limitation(null);
            // 576 dots of four bytes each is 2304 bytes.
            byte[] raw = Read(PrinterLimitation.ThermalDotsCommand, 576 * 4);
            PrinterType type = PrinterType.UnknownPrinter;

            // The export adds the printer type and a checksum to the raw dot data. Importing it
            // gives back the type, 576 resistances, the failure count and the raw bytes unchanged.
            byte[] file = limitation.ModifyBinaryExportData(PrinterType.Clara, raw);
            ThermalHeadData dots = limitation.GetThermalHeadDotInformationFromBinFile(file, ref type);

            Assert.Equal(PrinterType.Clara, type);
            Assert.Equal(576, dots.DotResistances.Length);
            Assert.Equal((1000, 700), (dots.DotResistances[100], dots.DotResistances[101]));
            Assert.Equal(1, dots.DotFailures);
            Assert.Equal(raw, dots.RawData);

            // Flipping one bit of byte 30 breaks the checksum. The import then returns null and
            // keeps the reason for GetLastError.
            file[30] ^= 0x01;
            Assert.Null(limitation.GetThermalHeadDotInformationFromBinFile(file, ref type));
            Assert.Contains("Checksum is mismatched", limitation.GetLastError());
        }

        [Fact]
        public void CsvExportHasAHeadingAndOneRowALog()
        {
            var logs = new List<ErrorLogInformation.ErrorLog>
            {
                new ErrorLogInformation.ErrorLog { ErrorID = "7", ErrorCodeInformation = "Cover Open", ReceiptLength = 12, TimeAfterPowerON = "100" },
                new ErrorLogInformation.ErrorLog { ErrorID = "123", ErrorCodeInformation = "Paper End, Cutter Jam", ReceiptLength = 40, TimeAfterPowerON = "9" },
            };
            string path = Path.GetTempFileName();

            // Disposing the writer flushes the rows before the file is read back.
            using (var writer = new CsvFileWriter(path))
                foreach (CsvRow row in new InformationMessage().CreateHistoricalLogMessageAsCSVStringBuilder(logs))
                    writer.WriteRow(row);

            // IDs are zero-padded to three digits (7 becomes 007), lengths get " meter", and a
            // description holding a comma is quoted.
            Assert.Equal(new[]
            {
                "Error ID#,Error Description,Print Length Reached,Time After Power ON",
                "007,Cover Open,12 meter,100",
                "123,\"Paper End, Cutter Jam\",40 meter,9",
            }, File.ReadAllLines(path));
        }
    }
}
