namespace ValviRia
{
    /// <summary>
    /// Holds the identifying values of one USB device.
    /// </summary>
    public class UsbDeviceInformation
    {
        public int VendorId { get; set; }
        public int ProductId { get; set; }
        /// <summary>
        /// Stored as given, with no format enforced.
        /// </summary>
        public string FullAddress { get; set; }
    }
}
