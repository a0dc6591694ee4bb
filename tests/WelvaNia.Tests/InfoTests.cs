/*
 * Checks the read-only info pages of a logged-in promoter against the seeded server data. The
 * notification test edits the server's Notification_Msg table through Host.Data, then has the
 * phone refresh. The server is started once and shared, so its finally block undoes both edits for
 * the tests that follow.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace WelvaNia.Tests
{
    public class InfoTests
    {
        [Fact]
        public void ProductInfoListsTheCatalogueCategories()
        {
            var phone = Host.LoggedIn("P001", "pass123");
            var screen = phone.Do("tap \"Product Info\"");
            Assert.Contains("Mixer Grinders | 750W and 1000W mixers with three jars", screen);
            Assert.Contains("Hand Blenders", screen);
        }

        [Fact]
        public void ProfileShowsTheLoggedInPromoter()
        {
            var phone = Host.LoggedIn("P002", "pass456");
            phone.Do("menu");
            var screen = phone.Do("tap Profile");
            // Each value comes from P002's seeded promoter record, including the joining date.
            foreach (var text in new[] { "Ravi Kumar", "V5002", "P002", "9820000002", "Home Needs, Andheri", "Andheri East, Mumbai", "15 Jun 2025" })
                Assert.Contains(text, screen);
        }

        [Fact]
        public void NotificationsMirrorTheServerAfterARefresh()
        {
            var phone = Host.LoggedIn("P001", "pass123");
            phone.Do("menu");
            var screen = phone.Do("tap Notification");
            Assert.Contains("Diwali scheme", screen);
            screen = phone.Do("tap \"Training on Friday\"");
            Assert.Contains("Product training at the branch office, 11 am.", screen);
            Assert.Contains("[image training.png]", screen);
            // Rows are hidden by setting deleted to true rather than removed, so the refresh must
            // drop note-1.
            Host.Data.Insert("Notification_Msg", new JsonObject { ["id"] = "note-new", ["Title"] = "New price list", ["Description"] = "Prices change on Monday." });
            Host.Data.Update("Notification_Msg", "note-1", new JsonObject { ["deleted"] = true }, "");
            try
            {
                // The refresh pulls the changed table so the list matches the server.
                screen = phone.Do("refresh 1");
                Assert.Contains("New price list", screen);
                Assert.DoesNotContain("Diwali scheme", screen);
                Assert.Contains("Prices change on Monday.", phone.Do("tap \"New price list\""));
            }
            finally
            {
                // The new note is hidden and note-1 is shown again, putting the shared server back
                // as it was.
                Host.Data.Update("Notification_Msg", "note-new", new JsonObject { ["deleted"] = true }, "");
                Host.Data.Update("Notification_Msg", "note-1", new JsonObject { ["deleted"] = false }, "");
            }
        }
    }
}
