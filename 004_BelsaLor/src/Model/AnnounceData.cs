/*
 * One announcement as read from JSON: index, category, platform, language, title, content, url,
 * and creation and update times. The platform and the times are turned into typed values by the
 * custom converters named on each property.
 */
namespace BelsaLor.Model
{
    using System;

    using Newtonsoft.Json;

    using BelsaLor.Api.Was.PropertyConverter;
    using BelsaLor.Enums;

    public class AnnounceData
    {
        [JsonProperty("announce_idx")]
        public int AnnounceIdx { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        /// <summary>
        /// The platform string is mapped to the enum by WasAnnouncePlatformConverter.
        /// </summary>
        [JsonProperty("platform")]
        [JsonConverter(typeof(WasAnnouncePlatformConverter))]
        public AnnouncePlatform Platform { get; set; }

        [JsonProperty("lang")]
        public string Lang { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// Both timestamps go through WasTimeConverter, the same converter the account and device
        /// models use.
        /// </summary>
        [JsonProperty("created_time")]
        [JsonConverter(typeof(WasTimeConverter))]
        public DateTime CreatedTime { get; set; }

        [JsonProperty("updated_time")]
        [JsonConverter(typeof(WasTimeConverter))]
        public DateTime UpdatedTime { get; set; }
    }
}
