using System;

namespace SoldaTix.LanSetup
{
    /// <summary>
    /// Details of one printer found during discovery.
    /// </summary>
    public class PrinterData
    {
        public Uri PictureFilePath { get; set; }
        public string IP_Address { get; set; }
        public string MAC_Address { get; set; }
        public string Model { get; set; }
        public string Serial_Number { get; set; }
    }
}
