/*
 * Shows a survey result's question list for review by handing it to the bound view model, which is
 * skipped if the binding context is not that type.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WelvaNia.ViewModels;
using WelvaNia.Models;

namespace WelvaNia.Views
{
    public partial class SurveyFeedbackReviewPage : ContentPage
    {
        SurveyFeedbackReviewViewModel m_viewModel => BindingContext as SurveyFeedbackReviewViewModel;
        public SurveyFeedbackReviewPage()
        {
            InitializeComponent();
        }
        public SurveyFeedbackReviewPage(Survey_Feedback data)
        {
            InitializeComponent();
            if (m_viewModel != null)
            {
                m_viewModel.FQList = data.Q_List;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each appearance restarts the shared review counter at 1, including when returning to
            // this page.
            App.ReviewQstn_Count = 1;
        }
        void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Clearing the selection lets the same row be tapped again.
            ItemsListView.SelectedItem = null;
        }

    }
}
