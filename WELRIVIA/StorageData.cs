using System;

namespace WELRIVIA
{
    /// <summary>
    /// A storage login as the portal's getVPN answer gives it; saved as JSON in a file named by Id.
    /// </summary>
    public class StorageData
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; }
        public string PlantName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Vpn { get; set; }
        public string StorageSerial { get; set; }
        public bool Success { get; set; }
    }
}
