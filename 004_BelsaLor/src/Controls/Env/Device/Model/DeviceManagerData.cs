/*
 * One device-list row: display strings, flags enabling the browse and re-authenticate buttons, and
 * the underlying device record.
 */
using BelsaLor.Api.Was.Model;

namespace BelsaLor.Controls.Env.Device.Model
{
    public class DeviceManagerData
    {
        public string DeviceType { get; set; }
        public string DeviceName { get; set; }
        public string DeviceRegDate { get; set; }
        public bool IsEnableBrowser { get; set; }
        public bool IsEnableReAuth { get; set; }
        public DeviceInfoData DeviceInfo { get; set; }
    }
}
