using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Text;
using BaseWindowSystem;
using EvveNex;
using JaldeRio.CUI;
using JaldeRio.FirmwareDownload;
using JaldeRio.ImageDownload;
using ValviRia;
using Xunit;

namespace PrinterUtilities.Tests
{
    public class JaldeRioTests
    {
        /// <summary>
        /// Shared by the tests that need a log but never check what it writes.
        /// </summary>
        private static readonly ZALDEFENLog gNoLog = new ZALDEFENLog(null, null, 0, Level.AllEnable);

        /// <summary>
        /// The header is the model/type letters, a 0x01 byte, "121426" and the version. Bytes 14
        /// and 15 are read back as CRC1 and CRC2; the rest of the size bytes stay zero.
        /// </summary>
        private static string FirmwareFile(string extension, int size, string modelAndType = "CM", string version = "01.23")
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
            byte[] data = new byte[size];
            Encoding.ASCII.GetBytes(modelAndType + "\u0001" + "121426" + version).CopyTo(data, 0);
            data[14] = 0xAB;
            data[15] = 0xCD;
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void FirmwareFilesAreInspectedByHeaderAndSize()
        {
            var files = new ObservableCollection<FirmwareInformation>();
            var limitation = new JaldeRio.FirmwareDownload.Limitation(gNoLog);

            // Only the first file is kept. The second is 65535 bytes, and the third has the .ipl
            // extension with this header.
            limitation.InspectFirmwareFile(new[] { FirmwareFile(".mfw", 65536), FirmwareFile(".mfw", 65535), FirmwareFile(".ipl", 65536) }, files);

            FirmwareInformation file = Assert.Single(files);
            // "CM" reads as target TRST-P1X and type MAIN, the version gets a V prefix, and 121426
            // reads as 12/14/2026.
            Assert.Equal(("TRST-P1X", "MAIN", "V01.23", "12/14/2026"), (file.Target, file.Type, file.Version, file.Date));
            Assert.Equal((1, 0xAB, 0xCD), (file.Sector, (int)file.CRC1, (int)file.CRC2));
        }

        /// <summary>
        /// PrinterInformation's constructors ask the printer and paint WPF brushes; the tests take
        /// one without them, a TRST-P1X on the stand-in's Ethernet ports.
        /// </summary>
        private static PrinterInformation StandInPrinter(ZALDEFENInterface zaldefenIf)
        {
            // GetUninitializedObject runs no constructor, so only the four members set here hold
            // values; anything else read from this object is its default.
            var printer = (PrinterInformation)RuntimeHelpers.GetUninitializedObject(typeof(PrinterInformation));
            printer.Interface = PrinterInterface.Ethernet;
            printer.Type = PrinterType.Clara;
            printer.EthernetInterface = new EthernetInterfaceInformation(zaldefenIf.GetEthernetDevice(StandIn.Address), StandIn.Printer.DataPort, StandIn.Printer.RealTimePort);
            return printer;
        }

        [Fact]
        public void FirmwareFilesDownloadOneAfterAnotherAcrossTheReboot()
        {
            var zaldefenIf = new ZALDEFENInterface();
            var printer = StandInPrinter(zaldefenIf);
            var files = new ObservableCollection<FirmwareInformation>();
            var limitation = new JaldeRio.FirmwareDownload.Limitation(gNoLog);
            limitation.InspectFirmwareFile(new[] { FirmwareFile(".mfw", 65536, "CM", "02.00"), FirmwareFile(".sfn", 65536, "CS", "03.00") }, files);

            foreach (FirmwareInformation file in files)
            {
                // The count is asked again before every step, so it has to stay the same while the
                // steps run, including across the reboot.
                for (int step = 0; step < limitation.GetOneTimeCount(true, file, printer); step++)
                    limitation.DownloadProcedure(true, file, printer, zaldefenIf, step);
            }

            // The main file lands in slot 1 and the .sfn file in slot 2, and the printer must have
            // finished rebooting.
            Assert.Equal(("02.00", "03.00"), (StandIn.Printer.FirmwareVersions[1], StandIn.Printer.FirmwareVersions[2]));
            Assert.False(StandIn.Printer.Rebooting);
        }

        /// <summary>A TRST-P1X define command of a 8-dot wide mono raster (fn 43 Flash, 53 RAM)</summary>
        private static byte[] Define(byte function, uint key1, uint key2, int rows)
        {
            // The size byte counts 11 header bytes plus one byte per row, so rows must stay at 244
            // or below to fit it: 11 + 244 = 255.
            int size = 11 + rows;
            return new byte[] { 0x1D, 0x38, 0x4C, (byte)size, 0, 0, 0, 0x30, function, 0x30, (byte)key1, (byte)key2, 0x01, 0x08, 0x00, (byte)rows, 0x00, 0x31 }
                .Concat(Enumerable.Repeat((byte)0xAA, rows)).ToArray();
        }

        [Fact]
        public void LogosInThePrinterAreListedSetAndLeftAloneByPrinting()
        {
            var zaldefenIf = new ZALDEFENInterface();
            var printer = StandInPrinter(zaldefenIf);
            var limitation = new JaldeRio.ImageDownload.Limitation(gNoLog);
            void Send(byte[] command)
            {
                for (int step = 0; step < limitation.GetPredictedSendingCount(printer, command); step++)
                    limitation.SendProcedure(printer, zaldefenIf, step, command);
            }
            // Two Flash logos of 100 and 50 rows, and one RAM logo of 10 rows.
            Send(Define(0x43, 0x41, 0x42, 100));
            Send(Define(0x43, 0x43, 0x44, 50));
            Send(Define(0x53, 0x20, 0x20, 10));
            // a top logo setting on the second logo, as the screen sends it
            var top = new TopLogoSettingParameter { Key1 = 0x43, Key2 = 0x44, IsEnable = true };
            Send(limitation.GetOutputCommand(MethodType.TopLogoSetting, PrinterType.Clara, null, new ParameterOption { TopLogoSettingParameters = top }));
            // printing an image goes through the print buffer
            int printed = StandIn.Printer.PrintedImages;
            // The image is defined in RAM under the option's keys and sent through the print
            // buffer. The RAM figure below counts only the 10-row logo, so printing must not leave
            // the image behind.
            Send(JaldeRio.ImageDownload.Printer.PrintImage.GetCommand(new ParameterOption(), option =>
                Define(0x53, option.DownloadLogoParameters.Key1, option.DownloadLogoParameters.Key2, 10)));

            // Printing finishes after sending returns, so this waits up to 5 seconds for the count
            // to rise. A timeout shows up in the assertion on PrintedImages.
            SpinWait.SpinUntil(() => StandIn.Printer.PrintedImages > printed, 5000);

            // the list's queries (ImageInformation, the list's rows, holds WPF images)
            var clara = new JaldeRio.ImageDownload.Printer.ClaraLimitation(gNoLog);
            byte[] enabled = new byte[1];
            // These queries use the port directly, so the interface is set up and opened here and
            // closed after the last read.
            printer.InitAsXXXX(zaldefenIf);
            zaldefenIf.OpenPort(1000);
            var flash = clara.RetrieveLogoData(printer, zaldefenIf, new byte[] { 0x1D, 0x28, 0x4C, 0x04, 0x00, 0x30, 0x40, 0x4B, 0x43 });
            var ram = clara.RetrieveLogoData(printer, zaldefenIf, new byte[] { 0x1D, 0x28, 0x4C, 0x04, 0x00, 0x30, 0x50, 0x4B, 0x43 });
            var topLogo = clara.RetrieveLogoData(printer, zaldefenIf, new byte[] { 0x1C, 0x28, 0x45, 0x03, 0x00, 0x3D, 0x02, 0x30 });
            zaldefenIf.SendPort(new byte[] { 0x1F, 0x12, 0xA8 }, 3, 1000);
            zaldefenIf.ReceivePort(ref enabled, 1000);
            zaldefenIf.Fini();

            // The key list sits between 3 leading bytes and 1 trailing byte, with both Flash
            // logos' keys in the order they were sent.
            Assert.Equal(new byte[] { 0x41, 0x42, 0x43, 0x44 }, flash.Skip(3).Take(flash.Count - 4));
            Assert.Equal(new byte[] { 0x20, 0x20 }, ram.Skip(3).Take(ram.Count - 4));
            Assert.Equal(new byte[] { 0x43, 0x44 }, topLogo.Skip(5).Take(2));
            Assert.Equal(0x01, enabled[0]);
            Assert.Equal(printed + 1, StandIn.Printer.PrintedImages);
            Assert.Equal(262144, limitation.RetrieveMemoryCapacity(printer, zaldefenIf));
            // Each logo takes its row count plus one: 262144 - 101 - 51 = 261992 for Flash, and
            // 262144 - 11 = 262133 for RAM.
            Assert.Equal(262144 - 101 - 51, limitation.RetrieveRemainingMemorySize(printer, zaldefenIf, MemoryDestination.FlashMemory));
            Assert.Equal(262144 - 11, limitation.RetrieveRemainingMemorySize(printer, zaldefenIf, MemoryDestination.RAM));
        }

        [Fact]
        public void ConsoleJobExitCodes()
        {
            string badJob = Path.GetTempFileName();
            File.WriteAllText(badJob, "<Application name='ImageUpload' model='TRST-P1X'><Interfaces/></Application>");

            // The exit code is 1 when the job file does not exist and 2 when it exists but lists
            // no interface.
            Assert.Equal(1, new ConsoleMode(new[] { badJob + ".missing" }, gNoLog, new ZALDEFENInterface()).Execute());
            Assert.Equal(2, new ConsoleMode(new[] { badJob }, gNoLog, new ZALDEFENInterface()).Execute());
        }

        private static ParameterOption Logo(MemoryDestination memory)
        {
            var option = new ParameterOption();
            option.PrintDownloadedLogoParameters.Memory = memory;
            option.PrintDownloadedLogoParameters.Key1 = 0x41;
            option.PrintDownloadedLogoParameters.Key2 = 0x42;
            option.PrintDownloadedLogoParameters.IsDoubleWidth = true;
            option.DeleteDownloadedLogoParameters.Memory = memory;
            option.DeleteDownloadedLogoParameters.Key1 = 0x41;
            option.DeleteDownloadedLogoParameters.Key2 = 0x42;
            return option;
        }

        /// <summary>
        /// All three models must produce the same bytes.
        /// </summary>
        [Theory]
        [InlineData(PrinterType.Clara)]
        [InlineData(PrinterType.Amy)]
        [InlineData(PrinterType.Vegas)]
        public void PrintAndDeleteLogoCommandsTakeTheLogoParameters(PrinterType model)
        {
            var limitation = new JaldeRio.ImageDownload.Limitation(null);

            Assert.Equal(new byte[] { 0x1D, 0x28, 0x4C, 0x06, 0x00, 0x30, 0x55, 0x41, 0x42, 0x02, 0x01 }, limitation.GetOutputCommand(MethodType.PrintLogo, model, null, Logo(MemoryDestination.RAM)));
            Assert.Equal(new byte[] { 0x1D, 0x28, 0x4C, 0x04, 0x00, 0x30, 0x42, 0x41, 0x42 }, limitation.GetOutputCommand(MethodType.DeleteLogo, model, null, Logo(MemoryDestination.FlashMemory)));
            // PrintBuffer has no print-logo command, so the result is null.
            Assert.Null(limitation.GetOutputCommand(MethodType.PrintLogo, model, null, Logo(MemoryDestination.PrintBuffer)));
        }

        [Fact]
        public void LogoSettingCommandsFollowTheSettings()
        {
            var limitation = new JaldeRio.ImageDownload.Limitation(null);
            var option = new ParameterOption();
            option.WatermarkSettingParameters.IsEnable = true;
            option.WatermarkSettingParameters.Key1 = 0x30;
            option.WatermarkSettingParameters.Key2 = 0x31;
            option.WatermarkSettingParameters.Alignment = PrintAlignment.Right;
            option.WatermarkSettingParameters.Offset = 300;
            option.BottomLogoSettingParameters.IsEnable = true;
            option.BottomLogoSettingParameters.Key1 = 0x32;
            option.BottomLogoSettingParameters.Key2 = 0x33;
            option.BottomLogoSettingParameters.Alignment = PrintAlignment.Center;

            // Offset 300 appears low byte first as 0x2C, 0x01 (300 = 0x012C).
            Assert.Equal(new byte[] { 0x1D, 0x28, 0x4C, 0x09, 0x00, 0x30, 0x63, 0x30, 0x31, 0x01, 0x01, 0x02, 0x2C, 0x01 },
                limitation.GetOutputCommand(MethodType.WatermarkOption, PrinterType.Clara, null, option));
            // The bottom-logo bytes come after another command, and both are returned as one
            // array.
            Assert.Equal(new byte[] { 0x1C, 0x28, 0x45, 0x04, 0x00, 0x41, 0x02, 0x31, 0x30, 0x1C, 0x28, 0x45, 0x05, 0x00, 0x3F, 0x02, 0x32, 0x33, 0x31 },
                limitation.GetOutputCommand(MethodType.BottomLogoSetting, PrinterType.Clara, null, option));
            Assert.Equal(new byte[] { 0x1C, 0x28, 0x45, 0x04, 0x00, 0x41, 0x02, 0x30, 0x31, 0x1C, 0x28, 0x45, 0x06, 0x00, 0x3C, 0x02, 0x30, 0x43, 0x4C, 0x52 },
                limitation.GetOutputCommand(MethodType.TopLogoSetting, PrinterType.Amy, null, option));
        }
    }
}
