/*
 * A consumer's contact and address details as they travel to and from the backend as JSON, with
 * the promoter and device that recorded them.
 */
using System;
using Newtonsoft.Json;

namespace WelvaNia.Models
{
    public class MfrConsumerDetail
    {
        /// <summary>
        /// Serialized as the JSON field "id".
        /// </summary>
        [JsonProperty("id")]
        public string ConsumerId { get; set; }
        public string MobileNo { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Gender { get; set; }
        public DateTime DOB { get; set; }
        public string EmailId { get; set; }
        public string ConsumerPincode { get; set; }
        public string ConsumerArea { get; set; }
        public string DeviceId { get; set; }
        public string LastUpdatedBy { get; set; }
        public string Source { get; set; }
        public string V5ID { get; set; }
        public string Promoter_Id { get; set; }
        /// <summary>
        /// Nullable, so JSON where createdAt is missing or null leaves it null.
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTimeOffset? CreatedAt { get; set; }
    }
}
