/*
 * Checks that each consumer lead is linked to the right consumer record on the server and in the
 * phone's local store. A new mobile number creates its own MfrConsumerDetail row, whose id the
 * lead stores as Consumer_Id. A number found by Validate reuses the existing consumer. When the
 * network is off the submit reports a failure, yet both records stay linked locally. Host.Run
 * blocks on the app manager's async queries so the test can read that local store.
 */
using Xunit;

namespace WelvaNia.Tests
{
    public class LeadTests
    {
        [Fact]
        public void ALeadForANewNumberCarriesItsOwnConsumerOnlineAndOffline()
        {
            var phone = Host.LoggedIn("P001", "pass123");
            phone.Do("tap \"Consumer Lead\"");
            phone.Do("type \"Mobile No\" 9000000201");
            phone.Do("type \"First Name\" Raj");
            phone.Do("type \"Last Name\" Mehta");
            phone.Do("type PinCode 411001");
            // Remarks are checked before the email, so the partial address is only reached on the
            // next submit.
            Assert.Contains("!! Please Enter Remarks!", phone.Do("tap Submit"));
            phone.Do("ok");
            phone.Do("type Remarks \"wants a mixer\"");
            // An address with nothing after the @ is rejected.
            phone.Do("type \"Email ID\" raj@");
            Assert.Contains("!! Please enter valid Email ID!", phone.Do("tap Submit"));
            phone.Do("ok");
            phone.Do("type \"Email ID\" raj@example.com");
            Assert.Contains("!! Data Saved Successfully", phone.Do("tap Submit"));
            Assert.StartsWith("=== Dashboard ===", phone.Do("ok"));
            var consumer = Assert.Single(Host.Rows("MfrConsumerDetail", "(MobileNo eq '9000000201')"));
            var lead = Assert.Single(Host.Rows("MfrConsumerLead", "(MobileNo eq '9000000201')"));
            // The lead points at the consumer row created by the same submit.
            Assert.Equal((string)consumer["id"], (string)lead["Consumer_Id"]);
            Assert.Equal("wants a mixer", (string)lead["Remarks"]);

            phone.Do("tap \"Consumer Lead\"");
            phone.Do("net off");
            phone.Do("type \"Mobile No\" 9000000202");
            phone.Do("type \"First Name\" Om");
            phone.Do("type \"Last Name\" Puri");
            phone.Do("type PinCode 411002");
            phone.Do("type Remarks offline");
            // With the network off nothing reaches the server, which the next assert confirms.
            Assert.Contains("!! Consumer lead data not saved, Please Try Again!", phone.Do("tap Submit"));
            Assert.Empty(Host.Rows("MfrConsumerLead", "(MobileNo eq '9000000202')"));
            var mine = Host.Run(() => App.manager.GetConsumerAsync(false)).Single(c => c.MobileNo == "9000000202");
            var local = Host.Run(() => App.manager.GetConsumerLeadAsync(false));
            // Offline, the local lead still carries the id of the local consumer made for the same
            // number.
            Assert.Equal(mine.ConsumerId, local.Single(l => l.MobileNo == "9000000202").Consumer_Id);
        }

        [Fact]
        public void AKnownNumberFillsTheLeadWhichCarriesThatConsumer()
        {
            var phone = Host.LoggedIn("P001", "pass123");
            phone.Do("tap \"Consumer Lead\"");
            phone.Do("type \"Mobile No\" 9876543210");
            // Validate found the seeded consumer and filled the last name.
            Assert.Contains("Last Name: Joshi_", phone.Do("tap Validate"));
            phone.Do("type Remarks \"second visit\"");
            Assert.Contains("!! Data Saved Successfully", phone.Do("tap Submit"));
            var lead = Assert.Single(Host.Rows("MfrConsumerLead", "(Remarks eq 'second visit')"));
            // A lead for a looked-up number reuses that consumer, cons-1.
            Assert.Equal("cons-1", (string)lead["Consumer_Id"]);

            // A number changed after the lookup gets a consumer of its own.
            phone.Do("ok");
            phone.Do("tap \"Consumer Lead\"");
            phone.Do("type \"Mobile No\" 9876543210");
            phone.Do("tap Validate");
            // Editing the number after Validate must not keep the looked-up consumer.
            phone.Do("type \"Mobile No\" 9000000203");
            phone.Do("type Remarks \"new number\"");
            Assert.Contains("!! Data Saved Successfully", phone.Do("tap Submit"));
            var consumer = Assert.Single(Host.Rows("MfrConsumerDetail", "(MobileNo eq '9000000203')"));
            lead = Assert.Single(Host.Rows("MfrConsumerLead", "(Remarks eq 'new number')"));
            // The edited number got its own consumer, and the lead points at it.
            Assert.Equal((string)consumer["id"], (string)lead["Consumer_Id"]);
        }
    }
}
