/*
 * Handles the login screen. At construction it compares the installed version and build with the
 * newest app-detail record and offers an update. Login is gated on location being enabled,
 * automatic date and time, and connectivity. It then validates the fields and posts the
 * credentials. A successful login caches the user, catalogue categories, attendances and item
 * data, saves the settings and replaces the root page.
 */
using Acr.UserDialogs;
using WelvaNia.Custom;
using WelvaNia.Helpers;
using WelvaNia.Models;
using WelvaNia.Models.RestResponse;
using WelvaNia.Views;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.DeviceInfo;
using Plugin.Geolocator;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelvaNia.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Init is started here but not awaited, so the constructor returns before the version
        /// check finishes.
        /// </summary>
        public LoginViewModel()
        {
            Init();
        }
        public async Task Init()
        {
            try
            {
                // Ordering by BuildNumber and taking the last record picks the highest build. An
                // empty list yields null, the next comparison throws, and the catch ends Init
                // without a prompt.
                App.DB_AppDetail = (await manager.GetAppDetailAsync(true)).OrderBy((arg) => arg.BuildNumber).LastOrDefault();
                // Invariant culture makes "1.5" parse as 1.5 even where the device locale uses a
                // comma as the decimal separator.
                double _currentVersion = Convert.ToDouble(App.DeviceDetail.AppVersion, CultureInfo.InvariantCulture);
                double _currentBuildNo = Convert.ToDouble(App.DeviceDetail.AppBuild, CultureInfo.InvariantCulture);
                // Any difference triggers the prompt, whether the record is older or newer. For
                // example, installed 1.4 against a record of 1.5 shows "Latest version is 1.5".
                if (_currentVersion != App.DB_AppDetail.VersionNumber || _currentBuildNo != App.DB_AppDetail.BuildNumber)
                {
                    // OnAction runs when the alert is dismissed and opens the store listing for
                    // the app.
                    UserDialogs.Instance.Alert(new AlertConfig()
                    {
                        Message = $"Latest version is {App.DB_AppDetail.VersionNumber}, Please install latest version",
                        OnAction = () =>
                        {
                            Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.obvimex.WelvaNia"));
                        }
                    });
                }

            }
            catch (System.Exception)
            {
            }
        }

        string userId = string.Empty;
        string password = string.Empty;
        public string UserId
        {
            set
            {
                userId = value;
                OnPropertyChanged("UserId");
            }
            get
            {
                return userId;
            }
        }
        public string Password
        {
            set
            {
                password = value;
                OnPropertyChanged("Password");
            }
            get
            {
                return password;
            }
        }
        private List<AppDetail> _appDetailList;
        public List<AppDetail> AppDetailList
        {
            get { return _appDetailList; }
            set { SetProperty(ref _appDetailList, value); }
        }

        Command loginCommand;
        public Command LoginCommand
        {
            get
            {
                return loginCommand ?? (loginCommand = new Command(
                    () =>
                    {
                        ExecuteLoginCommand();
                    }));
            }
        }
        async void ExecuteLoginCommand()
        {
            // These gates run before the try block, so an early return here skips the finally and
            // its HideLoading. No loading indicator has been shown at this point.
            if (!CrossGeolocator.Current.IsGeolocationEnabled)
            {
                await UserDialogs.Instance.AlertAsync("App need Location Permission for Login.", "Need Permission", "Ok");
                Device.BeginInvokeOnMainThread(() => { DependencyService.Get<ISettingsService>().OpenSettings(); });
                return;
            }
            // The settings service reports whether automatic date and time is on. If it is off,
            // login stops here without any message from this method.
            var isAutomaticDateTime = await DependencyService.Get<ISettingsService>().OpenDateTimeSetting();
            if (!isAutomaticDateTime)
            {
                return;
            }
            if (!CrossConnectivity.Current.IsConnected)
            {
                await UserDialogs.Instance.AlertAsync("Internet not Available!");
                return;
            }
            try
            {
                // CheckValidation shows its own alert, so a false result needs no further handling
                // here.
                if (await this.CheckValidation())
                {
                    UserDialogs.Instance.ShowLoading();
                    Rest_Response responseModel = await WebService.PostData(new MfrPromoterMaster() { Promoter_ID = UserId, Password = Password },
                                                                            "api/User/UserLogin?ZUMO-API-VERSION=2.0.0");

                    if (responseModel != null)
                    {
                        if (responseModel.status_code == 200)
                        {
                            RootObjectMfrPromoterMaster rest = JsonConvert.DeserializeObject<RootObjectMfrPromoterMaster>(responseModel.response_body);
                            // Only "OK", "NotFound" and "NotAcceptable" are handled. Any other
                            // statusCode, or an HTTP status other than 200, ends silently.
                            if ((rest.statusCode) == "OK")
                            {
                                Analytics.TrackEvent("User Login", new Dictionary<string, string> { { "Login Time", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") }, { "Logout Time", "" }, { "Exit Time", "" } });
                                App.User_Model = rest.user_detail;
                                App.Cat_List = await manager.GetCatalogueCategoryAsync(true);
                                App.AttendanceList = await manager.GetAttendancesAsync(true);
                                // This load is awaited here, unlike in HomeViewModel, so item data
                                // is ready before the main page is shown.
                                await Task.Run(() => GetItemEBS_Data());
                                SettingModel _settingModel = new SettingModel
                                {
                                    CurrentUserModel = rest.user_detail
                                };
                                // The settings are saved as JSON and also set on App.settingModel.
                                // HomeViewModel checks App.settingModel before it starts its own
                                // loads.
                                Settings.GeneralSettings = JsonConvert.SerializeObject(_settingModel);
                                App.settingModel = _settingModel;
                                // Replacing MainPage instead of pushing a page leaves no back
                                // navigation to the login screen.
                                Application.Current.MainPage = new MasterPage();
                            }
                            else if ((rest.statusCode) == "NotFound")
                            {
                                UserDialogs.Instance.Alert(rest.responseMessage, null, "OK");
                                return;
                            }
                            else if ((rest.statusCode) == "NotAcceptable")
                            {
                                UserDialogs.Instance.Alert(rest.responseMessage, null, "OK");
                                return;
                            }
                        }

                    }
                    else
                    {
                        // Only a null response reports "Network Error".
                        UserDialogs.Instance.Alert("Network Error", null, "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is reported to Crashes together with a property that names this
                // method, and no message is shown to the user.
                System.Collections.Generic.Dictionary<string, string> _properties = new System.Collections.Generic.Dictionary<string, string>
                {
                 {"LoginViewModel", "ExecuteLoginCommand"},

                };
                Crashes.TrackError(ex, _properties);
            }
            finally
            {
                // Runs after every path inside the try, including the returns after the NotFound
                // and NotAcceptable alerts.
                UserDialogs.Instance.HideLoading();
            }


        }

        /// <summary>
        /// Only null and empty values are rejected, so an id or password of spaces passes. The
        /// Task.FromResult wrapping means no asynchronous work actually happens, and the alert is
        /// not awaited.
        /// </summary>
        private async Task<bool> CheckValidation()
        {
            if (string.IsNullOrEmpty(UserId))
            {
                UserDialogs.Instance.Alert("Please Enter UserId!");
                return await Task.FromResult(false);
            }
            else if (string.IsNullOrEmpty(Password))
            {
                UserDialogs.Instance.Alert("Please Enter Password!");
                return await Task.FromResult(false);
            }
            return await Task.FromResult(true);
        }
    }
}
