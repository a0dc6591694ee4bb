/*
 * A consumer purchase with its date, promoter and recording device.
 */
using System;
using Newtonsoft.Json;

namespace WelvaNia.Models
{
    public class MfrConsumerPurchase
    {
        /// <summary>
        /// Serialized as the JSON field "id".
        /// </summary>
        [JsonProperty("id")]
        public string ConsumerPurchaseId { get; set; }
        public string ConsumerId { get; set; }
        public DateTime Purchase_Date { get; set; }
        public string DeviceId { get; set; }
        public string LastUpdatedBy { get; set; }
        public string Promoter_emp_cd { get; set; }
        public string Source { get; set; }
        public string V5ID { get; set; }
        public string Promoter_Id { get; set; }
    }
}
