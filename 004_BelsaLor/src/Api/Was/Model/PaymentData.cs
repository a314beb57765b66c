using Newtonsoft.Json;
using BelsaLor.Api.Was.PropertyConverter;
using BelsaLor.Enums;
using System;

namespace BelsaLor.Api.Was.Model
{
    /// <summary>
    /// 결제
    /// </summary>
    public class PaymentData
    {
        /// <summary>
        /// 결제 종류
        /// </summary>
        [JsonProperty("payment_type")]
        [JsonConverter(typeof(WasPaymentTypeConverter))]
        public PaymentType PaymentType { get; set; }

        /// <summary>
        /// 결제 바우처
        /// </summary>
        [JsonProperty("payment_key")]
        public string PaymentKey { get; set; }

        /// <summary>
        /// 생성 시간
        /// </summary>
        [JsonProperty("created_time")]
        [JsonConverter(typeof(WasTimeConverter))]
        public DateTime CreatedTime { get; set; }

        /// <summary>
        /// 사용기간
        /// </summary>
        [JsonProperty("term")]
        public int Term { get; set; }

        /// <summary>
        /// 상세 설명
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

    };
}
