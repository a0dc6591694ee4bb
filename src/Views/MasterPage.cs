/*
 * Shows a menu page as the master and swaps the detail area between navigation pages chosen by
 * integer menu ids. Each detail page is built on first request and cached by id, so returning to a
 * section keeps its navigation stack. Whenever the detail changes, the shared App.temp_masterPage
 * field is set to the detail cast to MasterNavigationPage. That cast gives null for the plain
 * NavigationPage used for logout. The back handler pops within the current section, sends other
 * root pages to Home, and on the dashboard asks before closing the app through a platform service.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using WelvaNia.Control;
using System;
using WelvaNia.ViewModels;
using WelvaNia.Custom;
using WelvaNia.Models;
using Microsoft.AppCenter.Analytics;

namespace WelvaNia.Views
{
    public class MasterPage : MasterDetailPage
    {



        /// <summary>
        /// Static, so it can be set before the page is constructed; the constructor reads it once
        /// to pick popover menu behaviour.
        /// </summary>
        public static bool IsUWPDesktop { get; set; }

        /// <summary>
        /// Cache of detail pages keyed by menu id cast to int; entries are never removed, so each
        /// section is built at most once per MasterPage instance.
        /// </summary>
        Dictionary<int, NavigationPage> Pages { get; set; }

        public MasterPage()
        {

            if (IsUWPDesktop)
            {
                MasterBehavior = MasterBehavior.Popover;
            }

            Pages = new Dictionary<int, NavigationPage>();
            Master = new MenuPage(this);

            BindingContext = new BaseViewModel()
            {
                Title = "Harper",
                Icon = "slideout.png"
            };

            // Home is built up front, because the back handler switches to its page without
            // checking for it.
            Pages.Add((int)MenuType.Home, new MasterNavigationPage(new HomePage()));
            Detail = Pages[(int)MenuType.Home];
            // Keeps the shared field in step with Detail; OnBackButtonPressed also resets it from
            // Detail before reading it.
            App.temp_masterPage = Detail as MasterNavigationPage;
            InvalidateMeasure();
          
        }

        /// <summary>
        /// Switches the detail area to the section with the given id, building and caching its page
        /// on first use.
        /// </summary>
        public async Task NavigateAsync(int id)
        {

            if (Detail != null)
            {
                // On UWP desktop, or any non-desktop idiom, the menu is closed after a choice; on
                // other desktop idioms its state is left alone.
                if (IsUWPDesktop || Device.Idiom != TargetIdiom.Desktop)
                {
                    IsPresented = false;
                }

                // On Android the 300 ms pause comes after the menu is told to close and before the
                // detail is replaced.
                if (Device.RuntimePlatform == Device.Android)
                    await Task.Delay(300);
            }

            if (!Pages.ContainsKey(id))
            {
                switch (id)
                {
                    case (int)MenuType.Home:
                        Pages.Add(id, new MasterNavigationPage(new HomePage()));
                        break;
                    case (int)MenuType.MyAttendance:
                        Pages.Add(id, new MasterNavigationPage(new MarkAttendancePage()));
                        break;
                    case (int)MenuType.MySale:
                        Pages.Add(id, new MasterNavigationPage(new SalePage()));
                        break;
                    case (int)MenuType.ConsumerLead:
                        Pages.Add(id, new MasterNavigationPage(new ConsumerLeadPage()));
                        break;
                    case (int)MenuType.ProductInfo:
                        Pages.Add(id, new MasterNavigationPage(new CatalogueListPage()));
                        break;
                    case (int)MenuType.Survey:
                        Pages.Add(id, new MasterNavigationPage(new SurveyPage()));
                        break;
                    case (int)MenuType.RewardsRecognition:
                        Pages.Add(id, new MasterNavigationPage(new RewardsRecognitionPage()));
                        break;
                    case (int)MenuType.Feedback:
                        Pages.Add(id, new MasterNavigationPage(new FeedbackPage()));
                        break;
                    case (int)MenuType.Reports:
                        Pages.Add(id, new MasterNavigationPage(new ReportsPage()));
                        break;
                    case (int)MenuType.Profile:
                        Pages.Add(id, new MasterNavigationPage(new ProfilePage()));

                        break;

                    case (int)MenuType.Notification:
                        Pages.Add(id, new MasterNavigationPage(new NotificationListView()));
                        break;
                    case (int)MenuType.Logout:
                        // Logout uses a plain NavigationPage, so after switching here
                        // App.temp_masterPage becomes null and the back handler returns false.
                        Pages.Add(id, new NavigationPage(new LoginPage()));
                        break;
                    default:
                        break;

                }
            }

            var newPage = Pages[id];

            if (newPage == null)
                return;

            // Only on WinPhone is the outgoing section popped to its root before the swap;
            // elsewhere the cached page keeps its pushed pages.
            if (Detail != null && Device.RuntimePlatform == "WinPhone")
            {
                await this.Detail.Navigation.PopToRootAsync();
            }
            Detail = newPage;
            App.temp_masterPage = Detail as MasterNavigationPage;
        }

        /// <summary>
        /// True consumes the back press, false leaves it to the platform. Example: a section with
        /// three pages on its stack defers to the base handler, which pops one; a section at its
        /// root goes to Home unless that root is titled Dashboard.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            App.temp_masterPage = Detail as MasterNavigationPage;

            if (App.temp_masterPage == null)
            {
                return false;
            }

            if (App.temp_masterPage.Navigation.NavigationStack.Count > 1)
            {
                return base.OnBackButtonPressed();
            }
            else if (App.temp_masterPage.Navigation.NavigationStack.Count == 1)
            {
                // The exit prompt appears only when the root page's Title is exactly this string;
                // any other root page sends the user Home instead.
                if (App.temp_masterPage.CurrentPage.Title == "Dashboard")
                {
                    Acr.UserDialogs.ConfirmConfig config = new Acr.UserDialogs.ConfirmConfig();
                    config.UseYesNo();
                    config.SetTitle("Obritia Saarthi");
                    config.Message = "Are you sure you want to exit the application?";
                    config.OnAction = ConfirmExit;
                    // Confirm is not awaited; the answer arrives later through ConfirmExit, so
                    // true is returned at once.
                    Acr.UserDialogs.UserDialogs.Instance.Confirm(config);
                    return true;
                }
                else
                {
                    Detail = Pages[(int)MenuType.Home];
                    App.temp_masterPage = Detail as MasterNavigationPage;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Callback from the exit dialog; a No answer does nothing.
        /// </summary>
        void ConfirmExit(bool IsConfirmed)
        {
            if (IsConfirmed)
            {
                // The analytics event runs on a thread-pool task, and CloseApp is called straight
                // after without waiting for it.
                Task.Run(() =>
                {
                    Analytics.TrackEvent("User Login",
                       new Dictionary<string, string> {
                            { "Login Time", "" },
                            { "Logout Time", ""},
                            { "Exit Time", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") }
                       });
                });
                DependencyService.Get<ICloseApplication>().CloseApp();
            }
        }
    }
}
