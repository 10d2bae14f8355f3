namespace WELRIVIA
{
    /// <summary>
    /// A device found on the local network by mDNS.
    /// </summary>
    public class LocalStorageData
    {
        public string Name { get; set; }
        public string IP { get; set; }
        public string VPN { get; set; }
        public string Serial { get; set; }
        public string ArtNo { get; set; }
    }
}
