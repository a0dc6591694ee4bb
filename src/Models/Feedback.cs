/*
 * A promoter's feedback entry with its chosen date, type and remarks, tagged with the device and
 * source that recorded it.
 */
using System;

namespace WelvaNia.Models
{
    public class Feedback
    {
        public string ID { get; set; }
        public DateTime SelectedDate { get; set; }
        public string SelectedType { get; set; }
        public string Remarks { get; set; }
        public string Device_Id { get; set; }
        public string LastUpdatedBy { get; set; }
        public string Source { get; set; }
        public string Promoter_Id { get; set; }
    }
}
