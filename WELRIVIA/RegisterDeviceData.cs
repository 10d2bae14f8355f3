namespace WELRIVIA
{
    /// <summary>
    /// The portal's registerStorage answer: Register is false when the device was registered before.
    /// </summary>
    public class RegisterDeviceData
    {
        public bool Success { get; set; }
        public bool CertValid { get; set; }
        public bool Register { get; set; }
    }
}
