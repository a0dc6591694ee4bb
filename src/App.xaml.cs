/*
 * Holds app-wide state as static fields that pages and view models read and write: the backend
 * addresses, the logged-in promoter, cached lists and the last known position. At start-up the
 * constructor picks the first page from the login saved in Settings. GetLocation refreshes
 * Location from the geolocator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.DeviceInfo;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using WelvaNia.Control;
using WelvaNia.Helpers;
using WelvaNia.Models;
using WelvaNia.Services;
using WelvaNia.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace WelvaNia
{
    public partial class App : Application
    {
        /// <summary>
        /// The backend; the platform may point it elsewhere before the first sync.
        /// </summary>
        public static string AzureMobileAppUrl = "http://127.0.0.1:5080/";
        public static string CRMBaseUrl = "http://127.0.0.1:5080/crm";

        /// <summary>
        /// View models call PopToRootAsync on its Navigation when they finish, so it must be set
        /// before they run.
        /// </summary>
        public static MasterNavigationPage temp_masterPage;
        public static MfrPromoterMaster User_Model;
        public static SettingModel settingModel;
        /// <summary>
        /// Its Id is stored as DeviceId on the records the app saves.
        /// </summary>
        public static IDeviceInfo DeviceDetail = CrossDeviceInfo.Current;
        public static AppDetail DB_AppDetail;
        public static ObservableCollection<Catalogue_Category> Cat_List;
        public static ObservableCollection<MfrPromoterAttendance> AttendanceList;
        /// <summary>
        /// Starts empty, so readers never meet null; GetItemRate replaces it only when a download
        /// succeeds.
        /// </summary>
        public static List<Mfr_Item_Rate> ItemRateList = new List<Mfr_Item_Rate>();
        public static int ReviewQstn_Count;
        /// <summary>
        /// The last position that GetLocation found.
        /// </summary>
        public static Position Location;

        public static LocalDbManager manager => LocalDbManager.DefaultManager;

        /// <summary>
        /// Read anew on each access; pages pass it to the manager's load calls.
        /// </summary>
        public static bool IsConnected => CrossConnectivity.Current.IsConnected;

        public App()
        {
            InitializeComponent();
            // A promoter saved at login stays logged in until Logout clears the setting.
            if (!string.IsNullOrEmpty(Settings.GeneralSettings))
            {
                settingModel = JsonConvert.DeserializeObject<SettingModel>(Settings.GeneralSettings);
                User_Model = settingModel.CurrentUserModel;
                MainPage = new MasterPage();
            }
            else
            {
                // The NavigationPage gives the login page a stack to push further pages onto.
                MainPage = new NavigationPage(new LoginPage());
            }
        }

        /// <summary>
        /// Null when location is off and no position was found before.
        /// </summary>
        public static async Task<Position> GetLocation()
        {
            try
            {
                // If the call throws, the error is dropped and Location keeps its previous value,
                // which may still be null.
                Location = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(10));
            }
            catch (Exception)
            {
            }
            return Location;
        }
    }
}
