namespace ValviRia
{
    /// <summary>
    /// Holds one printer found on the network, either by the broadcast search or by a direct IP
    /// lookup.
    /// </summary>
    public class EthernetDeviceInformation
    {
        public string SystemDescription { get; set; }
        public string SystemObjectId { get; set; }
        public string IPAddress { get; set; }
    }
}
