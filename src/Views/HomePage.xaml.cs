/*
 * Home screen that turns each menu tile into a tap target opening its feature page, and checks on
 * every appearance whether the installed app matches the newest version record from the manager.
 * The constructor attaches one TapGestureRecognizer per tile, and most handlers push a new page
 * onto the navigation stack. OnAppearing fetches version records, keeps the one with the highest
 * build number in App.DB_AppDetail, and shows an update alert when version or build differ.
 */
using System;
using WelvaNia.Custom;
using WelvaNia.ViewModels;
using WelvaNia.Models;
using System.Globalization;
using System.Linq;
using Acr.UserDialogs;
using Plugin.Geolocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace WelvaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        
        /// <summary>
        /// Read from BindingContext on every access; the as-cast gives null when the context is not
        /// a HomeViewModel, so the call in OnAppearing then throws and is swallowed by its catch.
        /// </summary>
        HomeViewModel m_viewModel
        {
            get { return this.BindingContext as HomeViewModel; }
        }

        /// <summary>
        /// Each recognizer is created, attached to its tile and subscribed in the constructor, so
        /// the tiles respond only after InitializeComponent has created the named controls.
        /// </summary>
        TapGestureRecognizer btnMarkAttendanceTapped, btnSaleTapped, btnConsumerTapped, btnProductInfoTapped, btnSurveyTapped,
            btnRewardsTapped, btnFeedbackTapped, btnReportsTapped;
        public HomePage()
        {
            InitializeComponent();

            #region btnMarkAttendanceTapped

            btnMarkAttendanceTapped = new TapGestureRecognizer();
            btnMarkAttendance.GestureRecognizers.Add(btnMarkAttendanceTapped);
            // Opening attendance requires geolocation to be enabled; otherwise the user is sent to
            // settings and must tap again after enabling it, since no navigation follows.
            btnMarkAttendanceTapped.Tapped += (a, b) =>
            {
                // Check if location is enabled if No then open setting to manually turn ON
                if (!CrossGeolocator.Current.IsGeolocationEnabled)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The alert is awaited so the settings screen opens only after the user
                        // dismisses it.
                        await UserDialogs.Instance.AlertAsync("App need Location Permission for marking attendance.", "Need Permission", "Ok");
                        DependencyService.Get<ISettingsService>().OpenSettings();

                    });    
                    return;

                }
                else
                {                    
                    // PushAsync is not awaited, so the handler returns before the page transition
                    // completes.
                    Navigation.PushAsync(new MarkAttendancePage());
                    return;
                }
                                 
            };
            #endregion

            #region btnSaleTapped
            btnSaleTapped = new TapGestureRecognizer();
            btnMySale.GestureRecognizers.Add(btnSaleTapped);
            btnSaleTapped.Tapped += (a, b) =>
            {
                Navigation.PushAsync(new SalePage());
            };
            #endregion


            #region btnConsumerTapped
            btnConsumerTapped = new TapGestureRecognizer();
            btnConsumerLead.GestureRecognizers.Add(btnConsumerTapped);
            btnConsumerTapped.Tapped += (a, b) =>
            {
                Navigation.PushAsync(new ConsumerLeadPage());
            };
            #endregion

            #region btnProductInfoTapped
            btnProductInfoTapped = new TapGestureRecognizer();
            btnProductInfo.GestureRecognizers.Add(btnProductInfoTapped);
            btnProductInfoTapped.Tapped += BtnProductInfoTapped_Tapped;
            #endregion

            #region btnSurveyTapped
            btnSurveyTapped = new TapGestureRecognizer();
            btnSurvey.GestureRecognizers.Add(btnSurveyTapped);
            btnSurveyTapped.Tapped += (a, b) =>
            {
                Navigation.PushAsync(new SurveyPage());
            };
            #endregion

            #region btnRewardsTapped
            btnRewardsTapped = new TapGestureRecognizer();
            btnRewards.GestureRecognizers.Add(btnRewardsTapped);
            btnRewardsTapped.Tapped += (a, b) =>
            {
            };
            #endregion

            #region btnFeedbackTapped
            btnFeedbackTapped = new TapGestureRecognizer();
            btnFeedback.GestureRecognizers.Add(btnFeedbackTapped);
            btnFeedbackTapped.Tapped += (a, b) =>
            {
                Navigation.PushAsync(new FeedbackPage());
            };
            #endregion

            #region btnReportsTapped
            btnReportsTapped = new TapGestureRecognizer();
            btnReports.GestureRecognizers.Add(btnReportsTapped);
            btnReportsTapped.Tapped += (a, b) =>
            {
            };
            #endregion
        }

        private void BtnProductInfoTapped_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new CatalogueListPage());
        }

        /// <summary>
        /// Returning false leaves the press unhandled, so the platform's default back behaviour
        /// still runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        /// <summary>
        /// Runs on each return to this page, so the version check and its alert repeat every time.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Any failure, such as a fetch error, an unparsable installed version or no records,
            // ends the check silently with no alert.
            try
            {
                
                var m_AppDetail = await m_viewModel.manager.GetAppDetailAsync(true);
                if (m_AppDetail != null)
                {
                    // Keeps the record with the highest BuildNumber, for example 7 from builds 5,
                    // 7 and 6; an empty list gives null, and the VersionNumber access below then
                    // throws.
                    App.DB_AppDetail = m_AppDetail.OrderBy(x => x.BuildNumber).LastOrDefault();
                    // Both installed values are parsed as double, with '.' as the decimal point
                    // in any language, so AppVersion and AppBuild must be numeric strings; a
                    // value like "1.2.3" throws and the whole check is silently skipped by the
                    // catch below.
                    double m_versionCode = Convert.ToDouble(App.DeviceDetail.AppVersion, CultureInfo.InvariantCulture);
                    double m_BuildCode = Convert.ToDouble(App.DeviceDetail.AppBuild, CultureInfo.InvariantCulture);
                    // Any difference prompts, including an installed build newer than the record:
                    // installed 2.0 build 12 against 2.0 build 11 still shows the alert.
                    if (m_versionCode != App.DB_AppDetail.VersionNumber || m_BuildCode != App.DB_AppDetail.BuildNumber)
                    {
                        // Not awaited; OnAction runs when the user dismisses the alert and opens
                        // the store listing.
                        UserDialogs.Instance.Alert(new AlertConfig()
                        {
                            Message = "Latest version is " + App.DB_AppDetail.VersionNumber + ", Please install latest version",
                            OnAction = () =>
                            {
                                Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.bajajelectricals.WelvaNia"));
                            }
                        });
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
