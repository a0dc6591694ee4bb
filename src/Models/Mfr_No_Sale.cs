/*
 * A record that a promoter had no sale on a date, with the device that recorded it.
 */
using System;

namespace WelvaNia.Models
{
    public class Mfr_No_Sale
    {
        public string ID { get; set; }
        public string Promoter_Id { get; set; }
        public DateTime No_Sale_Date { get; set; }
        public string DeviceId { get; set; }
        public string LAST_UPD_BY { get; set; }
        public string V5ID { get; set; }
    }
}
