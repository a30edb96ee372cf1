using System;
using System.IO;
using System.IO.Ports;

using EvveNex;
using BaseWindowSystem;

namespace JaldeRio.FirmwareDownload
{
    public class FirmwareInformation
    {
        /// <summary>
        /// Index order must match FirmwareFileType, because Type indexes this array with the enum
        /// value.
        /// </summary>
        private static string[] gFileTypeList = { "IPL", "MAIN", "SBCS", "DBCS", "Table", "Config" };
        /// <summary>
        /// Index order must match PrinterType; entry 0 is for files whose header printer code was
        /// not recognised.
        /// </summary>
        private static string[] gPrinterTypeList = { "Unknown", "TRST-P1X", "TRST-P2X", "LOP-3X", "KOP-3X" };

        public CurrentProgress Progress { get; set; }
        public string Name { get { return Path.GetFileName(FilePath); } }
        public string FilePath { get; set; }
        public string Version { get; set; }
        public FirmwareFileType FirmwareType { get; set; }
        public string Type { get { return gFileTypeList[(int)FirmwareType]; } }
        public PrinterType TargetType { get; set; }
        public string Target { get { return gPrinterTypeList[(int)TargetType]; } }
        public string Date { get; set; }
        public int Sector { get; set; }
        public byte CRC1 { get; set; }
        public byte CRC2 { get; set; }
        public bool IsOnlineDownload { get; set; }
        public bool IsForceSameFWDownload { get; set; }
        public bool IsPrintDownloadMessage { get; set; }
        public bool IsSilentMode { get; set; }
        public string TCPAuthentificationPassword { get; set; }

        public FirmwareInformation(string FilePath, string Version, FirmwareFileType FirmwareType, PrinterType TargetType, string Date, int Sector, byte CRC1, byte CRC2)
        {
            Progress = CurrentProgress.None;
            this.FilePath = FilePath;
            this.Version = Version;
            this.FirmwareType = FirmwareType;
            this.TargetType = TargetType;
            this.Date = Date;
            this.Sector = Sector;
            this.CRC1 = CRC1;
            this.CRC2 = CRC2;
        }
    }
}
