using System;

namespace WELRIVIA
{
    /// <summary>
    /// The installer's portal login and the portal's checkInstaller answer; stored in installer mode.
    /// </summary>
    public class InstallerData
    {
        public string Email { get; set; }
        public string PortalPassword { get; set; }
        public string Partner { get; set; }
        public bool CertValid { get; set; }
        public DateTime CertValidUntil { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool Success { get; set; }
    }
}
