/*
 * Covers the sale page: scanned or typed codes build an item list that is sent with its consumer,
 * no-sale days, and the view and month-to-date tabs. Codes are checked against the server's
 * catalogue. Submitting writes the consumer, a purchase linked to it, and one detail row per code.
 * A code sold once cannot be added to a later sale. The last test seeds P006's purchase detail
 * rows before logging in, so each tab's totals come from known numbers.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace WelvaNia.Tests
{
    public class SaleTests
    {
        /// <summary>
        /// Rate is typed after Get Detail, so the typed value is the one that gets added.
        /// </summary>
        static void Add(WelvaNia.Phone.Phone phone, string code, string rate)
        {
            phone.Do("type \"QR Code\" " + code);
            phone.Do("tap \"Get Detail\"");
            phone.Do("type Rate " + rate);
            phone.Do("tap Add");
        }

        [Fact]
        public void ASaleOfTwoCodesReachesTheServerWithItsConsumer()
        {
            var phone = Host.LoggedIn("P001", "pass123");
            // The sale page is reached only after moving through the menu, so it must work after
            // that navigation.
            foreach (var item in new[] { "Profile", "Home" })
            {
                phone.Do("menu");
                phone.Do("tap " + item);
            }
            phone.Do("tap \"My Sale\"");
            phone.Do("type \"Mobile No\" 9000000101");
            phone.Do("type \"First Name\" Neha");
            phone.Do("type \"Last Name\" Desai");
            phone.Do("type \"Email ID\" neha@example.com");
            phone.Do("type PinCode 400001");
            phone.Do("scan QR1001/5/X");
            // The scanned text is "QR1001/5/X", yet only QR1001 reaches the server rows checked
            // below.
            Assert.Contains("3499", phone.Do("tap Scan"));
            phone.Do("type Rate 3400");
            phone.Do("tap Add");
            // After the invalid code, the Add with rate 100 must not add a line; the server later
            // holds only two codes.
            phone.Do("type \"QR Code\" NOPE");
            Assert.Contains("!! Invalid QR Code NOPE", phone.Do("tap \"Get Detail\""));
            phone.Do("ok");
            phone.Do("type Rate 100");
            phone.Do("tap Add");
            Add(phone, "QR1003", "2700");
            var screen = phone.Screen();
            // Each line reads name (code) | quantity | rate | amount.
            Assert.Contains("Mixer Grinder 750W (MX750) | 1 | 3400 | 3400", screen);
            Assert.Contains("Juicer Mixer 500W (JM500) | 1 | 2700 | 2700", screen);
            Add(phone, "QR1003", "2700");
            // A code already in the list is refused.
            Assert.Contains("!! This Product is already added!", phone.Screen());
            phone.Do("ok");
            Assert.Contains("!! Sales transaction is successfully completed", phone.Do("tap Submit"));
            Assert.StartsWith("=== Dashboard ===", phone.Do("ok"));

            var consumer = Assert.Single(Host.Rows("MfrConsumerDetail", "(MobileNo eq '9000000101')"));
            var purchase = Assert.Single(Host.Rows("MfrConsumerPurchase", "(ConsumerId eq '" + consumer["id"] + "')"));
            // The purchase date begins with today's yyyy-MM-dd.
            Assert.StartsWith(DateTime.Today.ToString("yyyy-MM-dd"), (string)purchase["Purchase_Date"]);
            var details = Host.Rows("MfrConsumerPurchaseDetail", "(ConsumerPurchaseId eq '" + purchase["id"] + "')");
            Assert.Equal(new[] { "QR1001", "QR1003" }, details.Select(d => (string)d["MASTER_QR_ID"]).OrderBy(c => c));

            phone.Do("tap \"My Sale\"");
            Add(phone, "QR1001", "3400");
            // QR1001 was sold above, so a new sale refuses it too.
            Assert.Contains("!! This Product is already added!", phone.Screen());
        }

        [Fact]
        public void AKnownMobileNumberFillsTheConsumer()
        {
            var phone = Host.LoggedIn("P001", "pass123");
            phone.Do("tap \"My Sale\"");
            phone.Do("type \"Mobile No\" 9876543210");
            var screen = phone.Do("tap Validate");
            // Validate filled the form from the seeded consumer.
            Assert.Contains("First Name: Sunil_", screen);
            Assert.Contains("PinCode: 400028_", screen);
            phone.Do("type \"Mobile No\" 9000000199");
            Assert.Contains("!! User not Registered!", phone.Do("tap Validate"));
            // An unknown number clears the fields that were filled.
            Assert.Contains("First Name: _", phone.Do("ok"));

            // A sale for the new number leaves the consumer found before as it was.
            phone.Do("type \"First Name\" Meena");
            phone.Do("type \"Last Name\" Kale");
            phone.Do("type \"Email ID\" meena@example.com");
            phone.Do("type PinCode 411003");
            Add(phone, "QR1002", "3300");
            Assert.Contains("!! Sales transaction is successfully completed", phone.Do("tap Submit"));
            // The consumer found first, cons-1, keeps its own number.
            Assert.Equal("9876543210", (string)Assert.Single(Host.Rows("MfrConsumerDetail", "(id eq 'cons-1')"))["MobileNo"]);
            Assert.Single(Host.Rows("MfrConsumerDetail", "(MobileNo eq '9000000199')"));
        }

        [Fact]
        public void ANoSaleDayIsRecordedOnceAndBlocksASale()
        {
            var phone = Host.LoggedIn("P005", "pass555");
            // The no-sale day is set to yesterday.
            var day = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
            phone.Do("tap \"My Sale\"");
            phone.Do("date btnEntryDate " + day);
            phone.Do("toggle switchNoSale");
            Assert.Contains("!! Data Saved Successfully", phone.Do("tap Submit"));
            phone.Do("ok");
            var row = Assert.Single(Host.Rows("Mfr_No_Sale", "(Promoter_Id eq 'P005')"));
            // The server row holds that day, not the day of entry.
            Assert.StartsWith(day, (string)row["No_Sale_Date"]);

            phone.Do("tap \"My Sale\"");
            phone.Do("date btnEntryDate " + day);
            phone.Do("toggle switchNoSale");
            // A second no-sale for the same day is refused.
            Assert.Contains("!! Already No Sale Data Saved for", phone.Do("tap Submit"));
            phone.Do("ok");
            phone.Do("toggle switchNoSale");
            // Switching no-sale off still cannot record a sale for that day.
            Assert.Contains("Hence No Sales option will not Applicable!", phone.Do("tap Submit"));
        }

        [Fact]
        public void ViewSaleAndMonthToDateListTheItemsWithTheirTotal()
        {
            var today = DateTime.Today;
            // Seeds three sale rows for P006: two HB300 rows today at 1200 and 1300, and a JM500
            // row two months back at 2500.
            foreach (var (code, item, rate, date) in new[] {
                ("QR1004", "Hand Blender 300W", 1200, today), ("QR1006", "Hand Blender 300W", 1300, today),
                ("QR1005", "Juicer Mixer 500W", 2500, today.AddMonths(-2)) })
                Host.Data.Insert("MfrConsumerPurchaseDetail", new JsonObject
                {
                    ["MASTER_QR_ID"] = code, ["ITM_CD"] = code == "QR1005" ? "JM500" : "HB300", ["ITM_NM"] = item, ["QTY"] = 1, ["Rate"] = rate,
                    ["Purchase_Date"] = date.ToString("yyyy-MM-ddT10:00:00"), ["Promoter_Id"] = "P006",
                });
            var phone = Host.LoggedIn("P006", "pass666");
            phone.Do("tap \"My Sale\"");
            var view = phone.Do("tab View Sale");
            // The two HB300 rows are grouped: quantity 2, amount 1200 + 1300 = 2500; the default
            // range leaves out the older row.
            Assert.Contains("Hand Blender 300W (HB300) | 2 | 2500", view);
            Assert.DoesNotContain("JM500", view);
            view = phone.Do("date btnFromDate " + today.AddMonths(-3).ToString("yyyy-MM-dd"));
            Assert.Contains("Juicer Mixer 500W (JM500) | 1 | 2500", view);
            // A range starting three months back adds JM500, giving a total of 2500 + 2500 = 5000.
            Assert.Contains("5000", view);
            var month = phone.Do("tab MTD Sale");
            Assert.Contains("Hand Blender 300W (HB300) | 2 | 2500", month);
            // Month to date covers only the current month, so the row from two months back is left
            // out.
            Assert.DoesNotContain("JM500", month);
        }
    }
}
