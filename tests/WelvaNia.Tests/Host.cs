using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Plugin.Connectivity;
using Plugin.Geolocator;
using Plugin.Media;
using WelvaNia.Phone;
using WelvaNia.Server;
using Xunit;
using ZXing.Mobile;

// Xamarin.Forms and the app keep their state in statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelvaNia.Tests
{
    /// <summary>The backend stand-in, started once on a free loopback port, and new starts of
    /// the app on the stand-in phone against it.</summary>
    static class Host
    {
        static WebApplication server;
        static readonly string folder = Path.Combine(Path.GetTempPath(), "welvania-tests-" + Environment.ProcessId);

        static WebApplication Server
        {
            get
            {
                if (server == null)
                {
                    server = Backend.Create("http://127.0.0.1:0");
                    server.StartAsync().GetAwaiter().GetResult();
                }
                return server;
            }
        }

        public static Store Data => Server.Services.GetRequiredService<Store>();

        /// <summary>A start of the app; unless keepData, logged out with an empty local store
        /// and the devices as they come.</summary>
        public static WelvaNia.Phone.Phone Start(bool keepData = false)
        {
            if (!keepData && App.User_Model != null)
                Run(() => App.manager.PurgeDataAsync());
            if (!keepData)
            {
                App.settingModel = null;
                App.ItemRateList = new List<Models.Mfr_Item_Rate>();
                Directory.CreateDirectory(folder);
                File.Delete(Path.Combine(folder, "settings.json"));
                CrossConnectivity.Current.IsConnected = true;
                CrossGeolocator.Current.IsGeolocationEnabled = true;
                CrossMedia.Current.IsCameraAvailable = true;
                MobileBarcodeScanner.ShownCode = null;
            }
            return new WelvaNia.Phone.Phone(Server.Urls.First(), folder);
        }

        public static WelvaNia.Phone.Phone LoggedIn(string id, string password)
        {
            var phone = Start();
            phone.Do("type UserId " + id);
            phone.Do("type Password " + password);
            Assert.Contains("=== Dashboard ===", phone.Do("tap Login"));
            return phone;
        }

        public static T Run<T>(Func<Task<T>> work) => Task.Run(work).GetAwaiter().GetResult();

        public static void Run(Func<Task> work) => Task.Run(work).GetAwaiter().GetResult();

        /// <summary>The server's rows of a table that match an OData filter.</summary>
        public static List<JsonNode> Rows(string table, string filter) => Data.Query(table, filter, false, 0, 1000);
    }
}
