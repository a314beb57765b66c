/*
 * Holds one host's NAT and local endpoints, connection type and connection state.
 */
namespace BelsaLor.Model
{
    using System;

    using BelsaLor.Enums;

    public class HostInfoData : IComparable<HostInfoData>
    {
        public string HostKey { get; set; }

        public string HostNatIp { get; set; }

        public int HostNatPort { get; set; }

        public string HostLocalIp { get; set; }

        public int HostLocalPort { get; set; }

        public AgentConType ConType { get; set; }

        public bool IsConnect { get; set; }

        /// <summary>
        /// Orders hosts by the DeviceInfoData found under each HostKey in DeviceInfoDataMap, so
        /// both keys must already be in that map.
        /// </summary>
        public int CompareTo(HostInfoData other)
        {
            var deviceInfo = Env.SharedData.Instance.DeviceInfoDataMap[this.HostKey];
            var otherInfo = Env.SharedData.Instance.DeviceInfoDataMap[other.HostKey];
            return deviceInfo.CompareTo(otherInfo);
        }
    }
}
