/*
 * Describes one registered device as read from JSON: its keys, its kind, NAT and local endpoints
 * for both the host and the device, indexing status and creation time. Connect and ConType carry
 * no JsonProperty attribute. SortIndex sorts each DeviceKind into one of four groups. CompareTo
 * orders devices only by that group, so devices in the same group compare as equal.
 */
namespace BelsaLor.Api.Was.Model
{
    using System;

    using Newtonsoft.Json;

    using BelsaLor.Api.Was.PropertyConverter;
    using BelsaLor.Enums;

    public class DeviceInfoData : IComparable
    {
        [JsonProperty("host_key")]
        public string HostKey { get; set; }

        [JsonProperty("device_key")]
        public string DeviceKey { get; set; }

        [JsonProperty("device_name")]
        public string DeviceName { get; set; }

        [JsonProperty("device_kind")]
        [JsonConverter(typeof(WasDeviceKindConverter))]
        public DeviceKind DeviceKind { get; set; }

        [JsonProperty("auth_key")]
        public string AuthKey { get; set; }

        [JsonProperty("notification_id")]
        public string NotificationId { get; set; }

        [JsonProperty("users_idx")]
        public int UsersIdx { get; set; }

        [JsonProperty("host_nat_ip")]
        public string HostNatIp { get; set; }

        [JsonProperty("host_nat_port")]
        public int HostNatPort { get; set; }

        [JsonProperty("host_local_ip")]
        public string HostLocalIp { get; set; }

        [JsonProperty("host_local_port")]
        public int HostLocalPort { get; set; }

        [JsonProperty("device_nat_ip")]
        public string DeviceNatIp { get; set; }

        [JsonProperty("device_nat_port")]
        public int DeviceNatPort { get; set; }

        [JsonProperty("device_local_ip")]
        public string DeviceLocalIp { get; set; }

        [JsonProperty("device_local_port")]
        public int DeviceLocalPort { get; set; }

        [JsonProperty("indexing_status")]
        [JsonConverter(typeof(WasDeviceIndexingStatusConverter))]
        public DeviceIndexingStatus IndexingStatus { get; set; }

        [JsonProperty("created_time")]
        [JsonConverter(typeof(WasTimeConverter))]
        public DateTime CreateTime { get; set; }

        public bool Connect { get; set; }

        public AgentConType ConType { get; set; }

        /// <summary>
        /// Ranks devices by family: PCs first, then cloud storage, then email, then mobile. For
        /// example, a Mac and a Linux device both rank 0.
        /// </summary>
        public int SortIndex
        {
            get
            {
                DeviceKind type = this.DeviceKind;
                switch (type)
                {
                    case DeviceKind.Windows:
                    case DeviceKind.Mac:
                    case DeviceKind.Linux:
                        return 0;  // PC
                    case DeviceKind.Dropbox:
                    case DeviceKind.GoogleDrive:
                        return 1;  // Cloud
                    case DeviceKind.Imap:
                    case DeviceKind.Evernote:
                        return 2;  // Email
                    case DeviceKind.Android:
                    case DeviceKind.Iphone:
                        return 3;  // Mobile
                    // Any other kind ranks 100 and sorts after all four groups.
                    default:
                        return 100;  // 기타..
                }
            }
        }

        /// <summary>
        /// Compares only SortIndex values, so an Imap and an Evernote device give 0, while a
        /// Windows device sorts before an Android one (0 versus 3).
        /// </summary>
        public int CompareTo(object obj)
        {
            DeviceInfoData info = obj as DeviceInfoData;
            return this.SortIndex.CompareTo(info.SortIndex);
        }

        /// <summary>
        /// Returns DeviceName, so anything that shows the object as text shows the device name.
        /// </summary>
        public override string ToString() => this.DeviceName;
    }
}
