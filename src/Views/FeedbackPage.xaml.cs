/*
 * Shows a Xamarin.Forms feedback page whose category picker and submit button feed a
 * FeedbackViewModel taken from BindingContext. Each picker selection is copied into the view
 * model's SelectedType, and the submit handler runs the view model's submit while a loading
 * indicator is shown. Failures go to App Center Crashes and are reported to the user.
 */
using Acr.UserDialogs;
using WelvaNia.ViewModels;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelvaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackPage : ContentPage
    {
        /// <summary>
        /// Re-read on every access, so it is null whenever BindingContext is not a
        /// FeedbackViewModel.
        /// </summary>
        private FeedbackViewModel m_viewModel => BindingContext as FeedbackViewModel;

        public FeedbackPage()
        {
            InitializeComponent();
            pickerOption.Items.Add("Sale");
            pickerOption.Items.Add("Attendance");
            pickerOption.Items.Add("Price Issue");
            pickerOption.Items.Add("Stock");
            pickerOption.Items.Add("Service");
            pickerOption.Items.Add("Miscellaneous");
            pickerOption.SelectedIndexChanged += PickerOption_SelectedIndexChanged;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Records the local time the page appeared, month first and on a 24-hour clock.
            Analytics.TrackEvent("Feedback Page", new Dictionary<string, string>
            {
                {"In Time", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")},
                {"Submit Data Start Time", "" },
                {"Submit Data End Time", "" },
                {"Out Time", "" },
            });
        }

        private void PickerOption_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips selections made before a FeedbackViewModel is bound.
            if (pickerOption.SelectedItem != null && m_viewModel != null)
            {
                m_viewModel.SelectedType = (string)pickerOption.SelectedItem;
            }
        }

        private async void BtnSubmit_Clicked(object sender, EventArgs e)
        {
            UserDialogs.Instance.ShowLoading();
            try
            {
                // Detaching the handler during the await stops repeated taps from starting a
                // second submit; the finally block re-attaches it after success or failure.
                btnSubmit.Clicked -= BtnSubmit_Clicked;
                await m_viewModel.ExecuteSubmitCommand();
            }
            catch (Exception ex)
            {
                // Logs the inner exception when present, so a wrapped error is reported by its
                // underlying cause.
                Crashes.TrackError(ex.InnerException ?? ex, new Dictionary<string, string>
                {
                    { "FeedBackPage", "BtnSubmit_Clicked"}
                });
                await UserDialogs.Instance.AlertAsync("Unable to save Feedback data. Please Try Again!", "Error", "OK");
            }
            finally
            {
                btnSubmit.Clicked += BtnSubmit_Clicked;
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
