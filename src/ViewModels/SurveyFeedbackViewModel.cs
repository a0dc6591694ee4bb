/*
 * Holds the answered questions of a survey for the feedback page and a command that returns to the
 * root page.
 */
using System.Collections.ObjectModel;
using WelvaNia.Models;
using Xamarin.Forms;

namespace WelvaNia.ViewModels
{
    public class SurveyFeedbackViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts empty, so the binding never sees null.
        /// </summary>
        ObservableCollection<Survey_Feedback_Question> _fqList = new ObservableCollection<Survey_Feedback_Question>();
        public ObservableCollection<Survey_Feedback_Question> FQList
        {
            get { return _fqList; }
            set { SetProperty(ref _fqList, value); }
        }

        Command _homeCommand;
        public Command HomeCommand
        {
            get
            {
                // Created on first read and then reused; running it needs App.temp_masterPage to
                // be set.
                return _homeCommand ?? (_homeCommand = new Command(async () => await App.temp_masterPage.Navigation.PopToRootAsync()));
            }
        }
    }
}
