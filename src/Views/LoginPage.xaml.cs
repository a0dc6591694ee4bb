/*
 * Login screen that hides its navigation bar, shows the app version and starts a location lookup
 * when built. Tapping the forgot-password label pushes a new page. Logging in swaps the app's root
 * page for home. Back asks for confirmation before closing the app through a platform service.
 */
using System;
using Xamarin.Forms;
using WelvaNia.Custom;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace WelvaNia.Views
{
	public partial class LoginPage : ContentPage
	{
		TapGestureRecognizer btnForgetPasswordTapped;
		public LoginPage ()
		{
			InitializeComponent ();
            NavigationPage.SetHasNavigationBar(this, false);
            txtAppVersion.Text = "Version " + App.DeviceDetail.AppVersion;

            btnForgetPasswordTapped = new TapGestureRecognizer();
			btnForgetPassword.GestureRecognizers.Add(btnForgetPasswordTapped);
			btnForgetPasswordTapped.Tapped += (a, b) => {
				// Pushing needs the current MainPage to be a NavigationPage.
				Application.Current.MainPage.Navigation.PushAsync(new ForgetPasswordPage());
			};

			// The constructor does not wait for the location lookup to finish.
			Device.BeginInvokeOnMainThread(async () => {
				await App.GetLocation();
			});
		}

		private void BtnLogin_Clicked(object sender, EventArgs e)
		{
			// Replacing the root page drops login from history, so back from home cannot return
			// here.
			Application.Current.MainPage = new NavigationPage(new HomePage());
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override bool OnBackButtonPressed()
		{
			var config = new ConfirmConfig();
			config.UseYesNo();
			config.SetTitle("Obritia Saarthi");
			config.Message = "Are you sure you want to exit the application?";
			config.OnAction = ConfirmExit;
			UserDialogs.Instance.Confirm(config);
			// Returning true consumes the back press, so the page stays open while the dialog
			// waits; the app closes only through ConfirmExit.
			return true;
		}

		private void ConfirmExit(Boolean IsConfirmed)
		{
			if (IsConfirmed)
				DependencyService.Get<ICloseApplication>().CloseApp();
		}
	}
}
