using System.Collections.ObjectModel;
using System.IO;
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
        private static readonly ZALDEFENLog gNoLog = new ZALDEFENLog(null, null, 0, Level.AllEnable);

        private static string FirmwareFile(string extension, int size)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
            byte[] data = new byte[size];
            Encoding.ASCII.GetBytes("CM\u0001" + "121426" + "01.23").CopyTo(data, 0);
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

            limitation.InspectFirmwareFile(new[] { FirmwareFile(".mfw", 65536), FirmwareFile(".mfw", 65535), FirmwareFile(".ipl", 65536) }, files);

            FirmwareInformation file = Assert.Single(files);
            Assert.Equal(("TRST-P1X", "MAIN", "V01.23", "12/14/2026"), (file.Target, file.Type, file.Version, file.Date));
            Assert.Equal((1, 0xAB, 0xCD), (file.Sector, (int)file.CRC1, (int)file.CRC2));
        }

        [Fact]
        public void ConsoleJobExitCodes()
        {
            string badJob = Path.GetTempFileName();
            File.WriteAllText(badJob, "<Application name='ImageUpload' model='TRST-P1X'><Interfaces/></Application>");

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

        [Theory]
        [InlineData(PrinterType.Clara)]
        [InlineData(PrinterType.Amy)]
        [InlineData(PrinterType.Vegas)]
        public void PrintAndDeleteLogoCommandsTakeTheLogoParameters(PrinterType model)
        {
            var limitation = new JaldeRio.ImageDownload.Limitation(null);

            Assert.Equal(new byte[] { 0x1D, 0x28, 0x4C, 0x06, 0x00, 0x30, 0x55, 0x41, 0x42, 0x02, 0x01 }, limitation.GetOutputCommand(MethodType.PrintLogo, model, null, Logo(MemoryDestination.RAM)));
            Assert.Equal(new byte[] { 0x1D, 0x28, 0x4C, 0x04, 0x00, 0x30, 0x42, 0x41, 0x42 }, limitation.GetOutputCommand(MethodType.DeleteLogo, model, null, Logo(MemoryDestination.FlashMemory)));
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

            Assert.Equal(new byte[] { 0x1D, 0x28, 0x4C, 0x09, 0x00, 0x30, 0x63, 0x30, 0x31, 0x01, 0x01, 0x02, 0x2C, 0x01 },
                limitation.GetOutputCommand(MethodType.WatermarkOption, PrinterType.Clara, null, option));
            Assert.Equal(new byte[] { 0x1C, 0x28, 0x45, 0x04, 0x00, 0x41, 0x02, 0x31, 0x30, 0x1C, 0x28, 0x45, 0x05, 0x00, 0x3F, 0x02, 0x32, 0x33, 0x31 },
                limitation.GetOutputCommand(MethodType.BottomLogoSetting, PrinterType.Clara, null, option));
            Assert.Equal(new byte[] { 0x1C, 0x28, 0x45, 0x04, 0x00, 0x41, 0x02, 0x30, 0x31, 0x1C, 0x28, 0x45, 0x06, 0x00, 0x3C, 0x02, 0x30, 0x43, 0x4C, 0x52 },
                limitation.GetOutputCommand(MethodType.TopLogoSetting, PrinterType.Amy, null, option));
        }
    }
}
