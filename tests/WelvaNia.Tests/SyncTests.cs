/*
 * Builds two sync conflicts against the test server data and checks how LocalDbManager resolves
 * them. The first is an update the phone queued after the server changed the same row. The second
 * is an insert whose id the server already holds under another promoter. Both must be refused in
 * one sync, and a second sync must then succeed.
 */
using System.Text.Json.Nodes;
using WelvaNia.Models;
using Xunit;

namespace WelvaNia.Tests
{
    /// <summary>LocalDbManager's conflict rule: a refused update takes the server's copy, any
    /// other refused operation is dropped.</summary>
    public class SyncTests
    {
        [Fact]
        public void ARefusedUpdateTakesTheServersCopyAndARefusedInsertIsDropped()
        {
            Host.LoggedIn("P001", "pass123");
            Host.Data.Insert("MfrConsumerDetail", new JsonObject { ["id"] = "cons-sync", ["MobileNo"] = "9000000301", ["FirstName"] = "Old", ["Promoter_Id"] = "P001" });
            var manager = App.manager;
            // Passing true is what brings in the row seeded only on the server.
            var mine = Host.Run(() => manager.GetConsumerAsync(true)).Single(c => c.ConsumerId == "cons-sync");
            // The server changes the row after the phone fetched it, so the phone's later update
            // conflicts.
            Host.Data.Update("MfrConsumerDetail", "cons-sync", new JsonObject { ["FirstName"] = "Server" }, "");
            mine.FirstName = "Phone";
            Assert.True(Host.Run(() => manager.SaveConsumerDetailAsync(mine)));
            var copy = new MfrConsumerDetail { MobileNo = "9000000302", FirstName = "Twin", Promoter_Id = "P001" };
            Assert.True(Host.Run(() => manager.SaveConsumerDetailAsync(copy)));
            // A server row with the new record's id makes the pending insert a refused one.
            Host.Data.Insert("MfrConsumerDetail", new JsonObject { ["id"] = copy.ConsumerId, ["MobileNo"] = "9000000303", ["Promoter_Id"] = "P002" });

            // False reports that at least one queued operation was refused.
            Assert.False(Host.Run(() => manager.SyncConsumerDetailAsync()));
            var local = Host.Run(() => manager.GetConsumerAsync(false));
            Assert.Equal("Server", local.Single(c => c.ConsumerId == "cons-sync").FirstName);
            Assert.DoesNotContain(local, c => c.ConsumerId == copy.ConsumerId);
            // The refused operations were resolved by the first sync, so nothing conflicting is
            // left to send.
            Assert.True(Host.Run(() => manager.SyncConsumerDetailAsync()));
        }
    }
}
