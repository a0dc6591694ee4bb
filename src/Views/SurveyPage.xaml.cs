using WelvaNia.Models;
using WelvaNia.ViewModels;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace WelvaNia.Views
{
    public partial class SurveyPage : ContentPage
    {
        public SurveyPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the surveys that the backend serves.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            UserDialogs.Instance.ShowLoading();
            var surveys = await WebService.GetJsonData<Survey_Hdr>(App.AzureMobileAppUrl + "api/GetSurvey?ZUMO-API-VERSION=2.0.0");
            UserDialogs.Instance.HideLoading();
            if (surveys == null)
                UserDialogs.Instance.Alert("Please Try Again!");
            SurveyListView.ItemsSource = surveys;
        }

        /// <summary>
        /// SurveyQAPage's view model is built from its XAML, so the chosen survey is
        /// left where that view model finds it before the page is made.
        /// </summary>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (args.SelectedItem is Survey_Hdr survey)
            {
                SurveyListView.SelectedItem = null;
                SurveyQAViewModel.Survey = survey;
                Navigation.PushAsync(new SurveyQAPage(survey));
            }
        }
    }
}
