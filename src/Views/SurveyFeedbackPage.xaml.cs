/*
 * Scores a completed survey and shows the result screen. The constructor counts the correct
 * answers in the feedback data's question list, then picks a medal image and button visibility by
 * percentage. It also passes the list to the bound view model. Review pushes a review page with
 * the same data, while back returns to the root.
 */
using WelvaNia.Models;
using WelvaNia.ViewModels;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelvaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyFeedbackPage : ContentPage
    {
        Survey_Feedback m_data;

        /// <summary>
        /// Null when the binding context is unset or of another type, in which case the question
        /// list is not passed on.
        /// </summary>
        SurveyFeedbackViewModel m_viewModel => BindingContext as SurveyFeedbackViewModel;
        public SurveyFeedbackPage()
        {
            InitializeComponent();
        }
        public SurveyFeedbackPage(Survey_Feedback data)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            m_data = data;
            var totalCount = m_data.Q_List.Count;
            var correctCount = m_data.Q_List.Where(x => x.IsCorrectAns).ToList().Count;
            // Integer division truncates, so 2 of 3 correct gives 66 and a bronze result; the list
            // must not be empty, as its count is the divisor.
            var percentage = (correctCount * 100)/totalCount;
            m_data.Ans_percentage = percentage;
            // Only a fully correct survey hides the review button.
            if (percentage == 100)
            {
                img_survey_icon.Source = ImageSource.FromFile("survey_complete_gold_1");
                btnReview.IsVisible = false;
                btnHome.IsVisible = true;
            }
            else if (percentage>=70 && percentage<100)
            {
                img_survey_icon.Source = ImageSource.FromFile("survey_complete_silver_2");
                btnReview.IsVisible = true;
                btnHome.IsVisible = true;
            }
            else
            {
                img_survey_icon.Source = ImageSource.FromFile("survey_complete_bronze_2");
                btnReview.IsVisible = true;
                btnHome.IsVisible = true;
            }

            // For 7 of 10 this reads "Your Result is 7/10 (70%)".
            lbl_img.Text = "Your Result is " + correctCount +"/"+ totalCount+ " (" + percentage + "%)";

            if (m_viewModel != null)
            {
                m_viewModel.FQList = m_data.Q_List;
            }
            btnReview.Clicked += BtnReview_Clicked;
        }

        private void BtnReview_Clicked(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new SurveyFeedbackReviewPage(m_data));
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true suppresses the default back behaviour, and the master page's stack is
            // popped to its root instead.
            App.temp_masterPage.Navigation.PopToRootAsync();
            return true;
        }
        void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
        }
    }
}
