/*
 * The promoter account that login stores in SettingModel and App.User_Model. Its Promoter_ID and
 * V5ID are copied onto each attendance record.
 */
using System;

namespace WelvaNia.Models
{
    public class MfrPromoterMaster
    {
        public string Promoter_ID { get; set; }
        public string Password { get; set; }
        public string Promoter_NM { get; set; }
        public string V5ID { get; set; }
        public string Promoter_Mobile { get; set; }
        public string Store_nm { get; set; }
        public string Location { get; set; }
        public DateTime Joining_dt { get; set; }
    }
}
