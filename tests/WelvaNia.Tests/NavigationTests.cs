using System.Text.Json.Nodes;
using Xunit;

namespace WelvaNia.Tests
{
    public class NavigationTests
    {
        [Fact]
        public void EachTileAndMenuItemOpensItsSectionAndTheMenuKeepsIt()
        {
            var phone = Host.LoggedIn("P001", "pass123");
            // Each pair is a tile's text and the title of the page it opens; they differ, as "My
            // Sale" opens "Enter Sale".
            foreach (var (tile, title) in new[] { ("My Attendance", "Mark Attendance"), ("My Sale", "Enter Sale"), ("Consumer Lead", "Consumer Lead"),
                ("Product Info", "Product Info"), ("Assesment", "Assesment"), ("Feedback", "Feedback") })
            {
                Assert.StartsWith("=== " + title + " ===", phone.Do("tap \"" + tile + "\""));
                Assert.StartsWith("=== Dashboard ===", phone.Do("back"));
            }
            foreach (var (item, title) in new[] { ("Rewards & Recognition", "Rewards and Recognition"), ("Reports", "Reports"), ("My Sale", "Enter Sale"),
                ("Profile", "Profile"), ("Notification", "Notification"), ("Consumer Lead", "Consumer Lead") })
            {
                // The menu must be opened before each item can be tapped.
                phone.Do("menu");
                Assert.StartsWith("=== " + title + " ===", phone.Do("tap \"" + item + "\""));
            }
            // Text typed on the lead page must still be there after going Home and coming back
            // through the menu.
            phone.Do("type Remarks kept");
            phone.Do("menu");
            Assert.StartsWith("=== Dashboard ===", phone.Do("tap Home"));
            phone.Do("menu");
            Assert.Contains("Remarks: kept_", phone.Do("tap \"Consumer Lead\""));
        }

        [Fact]
        public void FeedbackIsSavedAndSyncedWithTypeAndRemarks()
        {
            var phone = Host.LoggedIn("P002", "pass456");
            // Feedback is opened after a trip to Profile and back, so it runs after menu
            // navigation.
            phone.Do("menu");
            phone.Do("tap Profile");
            phone.Do("back");
            phone.Do("tap Feedback");
            // The type is checked before the remarks.
            Assert.Contains("!! Please Select Type!", phone.Do("tap Submit"));
            phone.Do("ok");
            phone.Do("pick pickerOption Stock");
            Assert.Contains("!! Please Enter Remarks!", phone.Do("tap Submit"));
            phone.Do("ok");
            phone.Do("type \"Enter Remarks\" \"Low stock of MX750\"");
            Assert.Contains("!! Data Saved Successfully", phone.Do("tap Submit"));
            Assert.StartsWith("=== Dashboard ===", phone.Do("ok"));
            var row = Assert.Single(Host.Rows("Feedback", "(Promoter_Id eq 'P002')"));
            Assert.Equal("Stock", (string)row["SelectedType"]);
            Assert.Equal("Low stock of MX750", (string)row["Remarks"]);
        }

        [Fact]
        public void LogoutAsksThenPurgesTheDataAndForgetsThePromoter()
        {
            // Two attendance rows, from three and two days ago, are written in the sortable "s"
            // format.
            foreach (var days in new[] { 3, 2 })
                Host.Data.Insert("MfrPromoterAttendance", new JsonObject { ["Promoter_Id"] = "P001", ["Attendance_Date"] = DateTime.Today.AddDays(-days).ToString("s") });
            var phone = Host.LoggedIn("P001", "pass123");
            phone.Do("menu");
            Assert.Contains("!! Logout: All data will be deleted after Logout.", phone.Do("tap Logout"));
            // Declining keeps the menu open, titled with the promoter's name, and the settings
            // untouched.
            Assert.StartsWith("=== Asha Patil ===", phone.Do("no"));
            Assert.NotEmpty(Helpers.Settings.GeneralSettings);
            phone.Do("tap Logout");
            Assert.StartsWith("=== Login ===", phone.Do("yes"));
            // Confirming clears the settings and the local catalogue.
            Assert.Empty(Helpers.Settings.GeneralSettings);
            Assert.Empty(Host.Run(() => App.manager.GetCatalogueCategoryAsync(false)));
            var again = Host.Start(keepData: true);
            // Even with local data kept, the forgotten promoter means the app starts at Login.
            Assert.StartsWith("=== Login ===", again.Screen());
            again.Do("type UserId P001");
            again.Do("type Password pass123");
            Assert.StartsWith("=== Dashboard ===", again.Do("tap Login"));
            // The seeded server attendance returns after the new login.
            Assert.Contains(App.AttendanceList, a => a.Attendance_Date == DateTime.Today.AddDays(-3));
        }

        [Fact]
        public void BackPopsThenGoesToTheDashboardThenAsksToExit()
        {
            var phone = Host.LoggedIn("P001", "pass123");
            phone.Do("tap Assesment");
            phone.Do("tap \"Know about Obritia Mixers\"");
            // Back first leaves the sub-page for its parent.
            Assert.StartsWith("=== Assesment ===", phone.Do("back"));
            Assert.StartsWith("=== Dashboard ===", phone.Do("back"));
            phone.Do("menu");
            phone.Do("tap Profile");
            // Back from a page opened through the menu goes to the Dashboard.
            Assert.StartsWith("=== Dashboard ===", phone.Do("back"));
            // Back on the Dashboard asks before closing; "no" stays and "yes" closes the phone.
            Assert.Contains("!! Obritia Saarthi: Are you sure you want to exit the application?", phone.Do("back"));
            Assert.StartsWith("=== Dashboard ===", phone.Do("no"));
            phone.Do("back");
            phone.Do("yes");
            Assert.True(phone.Closed);

            var login = Host.Start();
            // The Login page asks the same question.
            Assert.Contains("Are you sure you want to exit the application?", login.Do("back"));
            login.Do("yes");
            Assert.True(login.Closed);
        }
    }
}
