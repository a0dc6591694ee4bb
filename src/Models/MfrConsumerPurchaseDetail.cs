/*
 * One item line of a consumer purchase: item code and name, QR ids, quantity and rate, plus two
 * computed values that JSON leaves out.
 */
using System;
using Newtonsoft.Json;

namespace WelvaNia.Models
{
    public class MfrConsumerPurchaseDetail
    {
        [JsonProperty("id")]
        public string ConsumerPurchaseDetailId { get; set; }
        public string ConsumerPurchaseId { get; set; }
        public string ITM_CD { get; set; }
        public string ITM_NM { get; set; }
        public string MASTER_QR_ID { get; set; }
        public string UNIT_QR_ID { get; set; }
        public int QTY { get; set; }
        public double Rate { get; set; }
        public DateTime Purchase_Date { get; set; }
        public string LastUpdatedBy { get; set; }
        public string V5ID { get; set; }
        public string Promoter_Id { get; set; }

        /// <summary>
        /// Shown in the list of items being sold; not stored.
        /// </summary>
        [JsonIgnore]
        public string Full_ITM_NM => ITM_NM + " (" + ITM_CD + ")";

        /// <summary>
        /// Worked from the line itself: QTY 3 at Rate 249.5 gives 748.5. It is never serialized, so
        /// the backend never receives it.
        /// </summary>
        [JsonIgnore]
        public double Value => QTY * Rate;
    }
}
