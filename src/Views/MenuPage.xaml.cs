/*
 * Builds the slide-out menu for a MasterPage: a header bound to the signed-in user's name, ID and
 * app version, and a fixed list of twelve entries. A single ItemSelected handler either asks to
 * confirm logout or passes the chosen entry's MenuType, as an int, to the owning page's
 * NavigateAsync.
 */
namespace WelvaNia.Views
{
    using System;
    using System.Collections.Generic;
    using Acr.UserDialogs;
    using WelvaNia.Helpers;
    using WelvaNia.Models;
    using WelvaNia.ViewModels;
    using Microsoft.AppCenter.Analytics;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// The owning MasterPage, used by every selection except Logout to switch the detail page.
        /// </summary>
        MasterPage root;
        List<MasterMenuItem> menuItems;

        public MenuPage(MasterPage root)
        {
            this.root = root;
            InitializeComponent();

            // A plain BaseViewModel serves only as the header's data; it reads App.User_Model and
            // App.DeviceDetail, so both must be set before this page is built.
            BindingContext = new BaseViewModel
            {
                Title = App.User_Model.Promoter_NM,
                Subtitle = App.User_Model.Promoter_ID,
                AppVersion = "Version " + App.DeviceDetail.AppVersion,
                Icon = "slideout.png"
            };

            // Navigation uses each entry's MenuType, not its position, so reordering entries
            // changes only what is shown.
            ListViewMenu.ItemsSource = menuItems = new List<MasterMenuItem>
            {
                new MasterMenuItem { Title="Home", MenuType = MenuType.Home , Icon="icon_home1.png"},
                new MasterMenuItem { Title="My Attendance", MenuType = MenuType.MyAttendance, Icon="icon_attendance.png" },
                new MasterMenuItem { Title="My Sale", MenuType = MenuType.MySale,  Icon="icon_sale.png"},
                new MasterMenuItem { Title="Consumer Lead", MenuType = MenuType.ConsumerLead,  Icon="icon_profile.png"},
                new MasterMenuItem { Title="Product Info", MenuType = MenuType.ProductInfo,  Icon="icon_product.png"},
               new MasterMenuItem { Title="Assesment", MenuType = MenuType.Survey,  Icon="icons_survey.png"},
                new MasterMenuItem { Title="Rewards & Recognition", MenuType = MenuType.RewardsRecognition,  Icon="icon_rewards.png"},
                new MasterMenuItem { Title="Feedback", MenuType = MenuType.Feedback,  Icon="icon_feedback.png"},
                new MasterMenuItem { Title="Reports", MenuType = MenuType.Reports,  Icon="icon_report.png"},
                new MasterMenuItem { Title="Profile", MenuType = MenuType.Profile,  Icon="icon_profile.png"},
                 new MasterMenuItem { Title="Notification", MenuType = MenuType.Notification,  Icon="icon_notification.png"},
                new MasterMenuItem { Title="Logout", MenuType = MenuType.Logout,  Icon="icon_logout.png"}
            };

            // Home is preselected before the handler is attached, so this assignment triggers no
            // navigation.
            ListViewMenu.SelectedItem = menuItems[0];
            ListViewMenu.ItemSelected += async (sender, e) =>
            {
                // Setting SelectedItem to null in the No branch raises ItemSelected again with no
                // item; this guard ends that second call.
                if (ListViewMenu.SelectedItem == null)
                    return;
                if (((MasterMenuItem)e.SelectedItem).MenuType == MenuType.Logout)
                {
                    // DisplayAlert returns true for the "Yes" button and false for "No".
                    var action = await this.DisplayAlert("Logout", "All data will be deleted after Logout. Are you sure you want to Logout?", "Yes", "No");
                    if(action)
                    {
                        UserDialogs.Instance.ShowLoading("Please wait..");
                        Analytics.TrackEvent("User Login", new Dictionary<string, string> {
                        {"Login Time", "" },
                        {"Logout Time", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")},
                         {"Exit Time", ""}
                        });
                        // The purge is awaited before settings are cleared and MainPage is
                        // replaced with a fresh login page.
                        await App.manager.PurgeDataAsync();
                        Settings.GeneralSettings = null;
                        App.settingModel = null;
                        Application.Current.MainPage = new NavigationPage(new LoginPage());
                        UserDialogs.Instance.HideLoading();
                    }
                    else
                    {
                        // Clearing the selection lets Logout be picked again, because ItemSelected
                        // fires only when the selection changes.
                        ListViewMenu.SelectedItem = null;
                    }
                }
                else
                    await this.root.NavigateAsync((int)((MasterMenuItem)e.SelectedItem).MenuType);
            };
        }
    }
}
