namespace BelsaLor.Controls.Device.Model
{
    using BelsaLor.Api.Was.Model;

    /// <summary>
    /// A row of the device list: the name it shows and the device behind it.
    /// </summary>
    public class DeviceListItem
    {
        public string DeviceName { get; set; }

        public DeviceInfoData DeviceInfo { get; set; }
    }
}
