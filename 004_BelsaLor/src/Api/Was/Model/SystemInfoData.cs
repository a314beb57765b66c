using Newtonsoft.Json;
using BelsaLor.Api.Was.PropertyConverter;
using BelsaLor.Enums;
using System;

namespace BelsaLor.Api.Was.Model
{
    /// <summary>
    /// 시스템 정보
    /// </summary>
    public class SystemInfoData
    {
        /// <summary>
        /// 최신 버전
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// 업데이트 URL
        /// </summary>
        [JsonProperty("update_url")]
        public string UpdateUrl { get; set; }

        /// <summary>
        /// 다운로드 URL
        /// </summary>
        [JsonProperty("setup_url")]
        public string SetupUrl { get; set; }

        /// <summary>
        /// 점검중 여부
        /// </summary>
        [JsonProperty("maintenance")]
        public bool Maintenance { get; set; }

        /// <summary>
        /// 시스템 공지
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// 현재 업데이트 상태
        /// </summary>
        public UpdateStatus UpdateStatus { get; set; }

        /// <summary>
        /// 장치 존재 여부
        /// </summary>
        public bool ExistDevice { get; set; }

        /// <summary>
        /// 최신 공지 시간
        /// </summary>
        [JsonProperty("last_announce_time")]
        [JsonConverter(typeof(WasTimeConverter))]
        public DateTime LastAnnounceTime { get; set; }
    }
}
