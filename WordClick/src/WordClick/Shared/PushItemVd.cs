/*
 * Data carried for push registration: the push endpoint, device id and user name, plus which
 * platform kind the endpoint belongs to.
 */
using Newtonsoft.Json;

namespace WordClick.Shared
{
    public class PushItemVd
    {
        public string pushUri { get; set; }
        public string deviceId { get; set; }
        public string userName { get; set; }
        public DeviceSettings.PushAddrType pushAddrType { get; set; }
    }

    public class DeviceSettings
    {
        public enum PushAddrType
        {
            WinPhone, Win8, Android, Iphone, Items
        }
    }
}
