/*
 * Covers starting the app, logging in, resetting a password and the version check against the
 * shared server. Host.Start wipes local data unless keepData is set, so a start with keepData
 * shows whether the logged-in promoter was kept. Each failing step is followed by "ok" to close
 * its dialog before the next input. The version test changes the current culture and the AppDetail
 * table, and restores each one in a finally block.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using Xunit;

namespace WelvaNia.Tests
{
    public class LoginTests
    {
        [Fact]
        public void StartShowsLoginWithoutASavedPromoterAndTheDashboardWithOne()
        {
            var phone = Host.Start();
            Assert.StartsWith("=== Login ===", phone.Screen());
            Host.LoggedIn("P001", "pass123");
            // A restart that keeps local data goes straight to the Dashboard, because the promoter
            // is saved.
            Assert.StartsWith("=== Dashboard ===", Host.Start(keepData: true).Screen());
        }

        [Fact]
        public void LoginChecksThePasswordWithTheServerAndShowsThePromoterInTheMenu()
        {
            var phone = Host.Start();
            // The checks run in order: UserId, then password, then the credentials on the server.
            Assert.Contains("!! Please Enter UserId!", phone.Do("tap Login"));
            phone.Do("ok");
            phone.Do("type UserId P001");
            Assert.Contains("!! Please Enter Password!", phone.Do("tap Login"));
            phone.Do("ok");
            phone.Do("type Password wrong");
            Assert.Contains("!! Invalid UserId or Password!", phone.Do("tap Login"));
            phone.Do("ok");
            phone.Do("type Password pass123");
            Assert.StartsWith("=== Dashboard ===", phone.Do("tap Login"));
            var menu = phone.Do("menu");
            Assert.Contains("Asha Patil", menu);
            Assert.Contains("P001", menu);
            Assert.Contains("Version 1.0", menu);
        }

        [Fact]
        public void LoginNeedsLocationNetworkAndAnActiveAccount()
        {
            var phone = Host.Start();
            phone.Do("type UserId P003");
            phone.Do("type Password pass789");
            phone.Do("gps off");
            // Location is checked before the network, so the gps failure shows while the net is
            // still on.
            Assert.Contains("App need Location Permission for Login.", phone.Do("tap Login"));
            Assert.Contains("* phone: opens the location settings", phone.Do("ok"));
            phone.Do("gps on");
            phone.Do("net off");
            Assert.Contains("!! Internet not Available!", phone.Do("tap Login"));
            phone.Do("ok");
            phone.Do("net on");
            // The seeded account P003 logs in correctly but is inactive.
            Assert.Contains("!! Your account is not active", phone.Do("tap Login"));
        }

        [Fact]
        public void ForgotPasswordChangesThePasswordWithTheServersOtp()
        {
            var phone = Host.Start();
            Assert.StartsWith("=== Forgot Password ===", phone.Do("tap \"Forgot Password\""));
            // The OTP field stays hidden until an OTP has been generated.
            Assert.DoesNotContain("Enter OTP", phone.Screen());
            phone.Do("type UserId P004");
            Assert.Contains("successfully sent", phone.Do("tap \"Generate OTP\""));
            phone.Do("ok");
            // The OTP is the last word of the latest SMS the server logged for P004's number.
            var otp = Host.Data.Messages.Last(m => m.StartsWith("SMS to 9820000004")).Split(' ').Last();
            // A wrong OTP is built to differ from the real one: if the real one is 123456 the test
            // types 654321, otherwise 123456.
            phone.Do("type \"Enter OTP\" " + (otp == "123456" ? "654321" : "123456"));
            phone.Do("type \"Enter New Password\" fresh1");
            phone.Do("type \"Confirm New Password\" fresh2");
            // The password match is checked before the OTP, so the wrong OTP only fails on the
            // next try.
            Assert.Contains("!! Password and Confirm Password didn't Match!", phone.Do("tap \"Change Password\""));
            phone.Do("ok");
            phone.Do("type \"Confirm New Password\" fresh1");
            Assert.Contains("!! OTP didn't Match", phone.Do("tap \"Change Password\""));
            phone.Do("ok");
            phone.Do("type \"Enter OTP\" " + otp);
            Assert.Contains("=== Login ===", phone.Do("tap \"Change Password\""));
            phone.Do("ok");
            phone.Do("type UserId P004");
            phone.Do("type Password pass000");
            // The old password no longer works after the change.
            Assert.Contains("!! Invalid UserId or Password!", phone.Do("tap Login"));
            phone.Do("ok");
            phone.Do("type Password fresh1");
            Assert.StartsWith("=== Dashboard ===", phone.Do("tap Login"));
        }

        [Fact]
        public void ANewerVersionOnTheServerIsOfferedAndOkOpensTheStore()
        {
            // The same version on a phone whose language writes 1,0 is not offered an update.
            var culture = CultureInfo.CurrentCulture;
            // German formatting writes 1.0 as "1,0", and the check must still treat it as the same
            // version.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.DoesNotContain("Latest version", Host.Start().Screen());
                Assert.DoesNotContain("Latest version", Host.LoggedIn("P001", "pass123").Screen());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // A newer row, version 1.1 build 2, makes any start offer the update.
            Host.Data.Insert("AppDetail", new JsonObject { ["id"] = "app-1-1-2", ["VersionNumber"] = 1.1, ["BuildNumber"] = 2 });
            try
            {
                var phone = Host.Start();
                Assert.Contains("!! Latest version is 1.1, Please install latest version", phone.Screen());
                Assert.Contains("* phone: opens https://play.google.com/store/apps/details?id=", phone.Do("ok"));
            }
            finally
            {
                // The row is hidden with the deleted flag, so later starts are not offered the
                // update.
                Host.Data.Update("AppDetail", "app-1-1-2", new JsonObject { ["deleted"] = true }, "");
            }
        }
    }
}
