namespace Prirovo.Models
{
    /// <summary>
    /// A device's push handle as it is registered with the server.
    /// </summary>
    public class DeviceRegistration
    {
        public string Platform { get; set; }
        public string Handle { get; set; }
        public string RegisterationId { get; set; }
    }
}
