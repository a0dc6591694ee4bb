/*
 * A consumer lead recorded by a promoter: the consumer's details, a purchase date and remarks,
 * serialized as JSON for the backend.
 */
using System;
using Newtonsoft.Json;

namespace WelvaNia.Models
{
    public class MfrConsumerLead
    {
        /// <summary>
        /// Serialized as the JSON field "id".
        /// </summary>
        [JsonProperty("id")]
        public string ConsumerLeadId { get; set; }
        public string Consumer_Id { get; set; }
        public string MobileNo { get; set; }
        public string First_Name { get; set; }
        public string Last_Name { get; set; }
        public string Gender { get; set; }
        public string EmailId { get; set; }
        public string Consumer_Pincode { get; set; }
        public string Consumer_Area { get; set; }
        public string Device_Id { get; set; }
        public string LastUpdatedBy { get; set; }
        public string Source { get; set; }
        /// <summary>
        /// Not nullable, so JSON without this field leaves it at DateTime.MinValue.
        /// </summary>
        public DateTime Purchase_Date { get; set; }
        public string Promoter_Emp_Cd { get; set; }
        public string V5ID { get; set; }
        public string Promoter_Id { get; set; }
        public string Remarks { get; set; }
    }
}
