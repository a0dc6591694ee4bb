namespace WelvaNia.ViewModels
{
    /// <summary>
    /// Lists the same answered questions (FQList) as the feedback page.
    /// </summary>
    public class SurveyFeedbackReviewViewModel : SurveyFeedbackViewModel
    {
    }
}
