/*
 * An attendance record as AttendanceViewModel builds it: type, date, an optional photo as base64
 * text, and the position, which is 0, 0 when no location was found.
 */
using System;

namespace WelvaNia.Models
{
    public class MfrPromoterAttendance
    {
        public string ID { get; set; }
        public string Promoter_Id { get; set; }
        public string V5ID { get; set; }
        public DateTime Attendance_Date { get; set; }
        public string Attendance_Type { get; set; }
        public string Image { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string DeviceId { get; set; }
        public string LastUpdatedBy { get; set; }
        public string Source { get; set; }
    }
}
