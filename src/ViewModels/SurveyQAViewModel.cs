/*
 * Serves the questions of the survey left in the static Survey field. The constructor reads that
 * field once, so Survey must be set before the view model is created; changing it later has no
 * effect on this instance.
 */
using System.Collections.ObjectModel;
using WelvaNia.Models;

namespace WelvaNia.ViewModels
{
    public class SurveyQAViewModel : BaseViewModel
    {
        /// <summary>
        /// The survey chosen on SurveyPage, left here before SurveyQAPage is made.
        /// </summary>
        public static Survey_Hdr Survey;

        public SurveyQAViewModel()
        {
            // With no survey or no question list, this falls back to an empty list. Otherwise
            // QList is the survey's own collection, not a copy.
            QList = Survey?.Q_list ?? new ObservableCollection<Survey_Question>();
            // Fixed at construction; later changes to QList do not update QCount.
            QCount = QList.Count;
        }

        int _qCount;
        public int QCount
        {
            get { return _qCount; }
            set { SetProperty(ref _qCount, value); }
        }

        ObservableCollection<Survey_Question> _qList;
        public ObservableCollection<Survey_Question> QList
        {
            get { return _qList; }
            set { SetProperty(ref _qList, value); }
        }

        ObservableCollection<Survey_Answer> _ansList = new ObservableCollection<Survey_Answer>();
        public ObservableCollection<Survey_Answer> AnsList
        {
            get { return _ansList; }
            set { SetProperty(ref _ansList, value); }
        }
    }
}
