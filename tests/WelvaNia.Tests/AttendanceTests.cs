using Plugin.Media;
using Xunit;

namespace WelvaNia.Tests
{
    public class AttendanceTests
    {
        [Fact]
        public void AttendanceWithAPhotoReachesTheServerOnceADay()
        {
            var phone = Host.LoggedIn("P002", "pass456");
            phone.Do("gps 18.52,73.85");
            phone.Do("menu");
            Assert.Contains("Please mark your attendance", phone.Do("tap \"My Attendance\""));
            // Submit stays disabled until an option is picked and a photo is attached.
            Assert.Contains("<Submit> (disabled)", phone.Screen());
            phone.Do("pick pickerOption Present");
            Assert.Contains("[image picture]", phone.Do("tap \"Attach Image\""));
            Assert.Contains("!! Attendance marked successfully", phone.Do("tap Submit"));
            // Reopening after the success dialog shows the day's type and today's date written as
            // dd-MMM-yyyy.
            Assert.Contains("Attendance already marked (Present) for " + DateTime.Today.ToString("dd-MMM-yyyy"), phone.Do("ok"));
            Assert.Contains("<Submit> (disabled)", phone.Screen());
            // Picking another option after marking must not enable Submit again.
            phone.Do("pick pickerOption Absent");
            Assert.Contains("<Submit> (disabled)", phone.Screen());

            // Assert.Single fails if the submit wrote more than one row for P002.
            var row = Assert.Single(Host.Rows("MfrPromoterAttendance", "(Promoter_Id eq 'P002')"));
            Assert.Equal("Present", (string)row["Attendance_Type"]);
            Assert.False(string.IsNullOrEmpty((string)row["Image"]));
            // The latitude is the one set by the gps command at the start.
            Assert.Equal(18.52, (double)row["Latitude"]);
        }

        [Fact]
        public void AttendanceNeedsLocationAndTheCamera()
        {
            var phone = Host.LoggedIn("P002", "pass456");
            phone.Do("gps off");
            Assert.Contains("App need Location Permission for marking attendance.", phone.Do("tap \"My Attendance\""));
            Assert.Contains("* phone: opens the location settings", phone.Do("ok"));
            // Dismissing the location prompt leaves the app on the Dashboard rather than opening
            // attendance.
            Assert.StartsWith("=== Dashboard ===", phone.Screen());
            phone.Do("gps on");
            phone.Do("tap \"My Attendance\"");
            phone.Do("pick pickerOption Present");
            phone.Do("camera off");
            Assert.Contains("!! No Camera: No camera avaialble.", phone.Do("tap \"Attach Image\""));
            phone.Do("ok");
            phone.Do("camera on");
            // A photo that can't be read leaves no loading on the page.
            var picture = CrossMedia.Current.Picture;
            // A null picture makes the picker return nothing readable.
            CrossMedia.Current.Picture = null;
            try
            {
                Assert.DoesNotContain("(Loading...)", phone.Do("tap \"Attach Image\""));
            }
            finally
            {
                CrossMedia.Current.Picture = picture;
            }
        }
    }
}
