/*
 * Runs a one-question-at-a-time survey. The constructor reads the question list and count from the
 * view model bound to the page, and SetData shows the question at position serial_count. Tapping
 * an answer in the list stores it in pre_ans and enables Next. BtnNext_Clicked records that answer
 * with a per-page feedback id, moves the counter forward and, after the last question, builds a
 * Survey_Feedback from all recorded answers and pushes SurveyFeedbackPage with it.
 */
using WelvaNia.Models;
using WelvaNia.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelvaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyQAPage : ContentPage
    {
        /// <summary>
        /// One-based position of the question on screen; SetData reads index serial_count - 1.
        /// </summary>
        int serial_count = 1;
        int que_count;
        ObservableCollection<Survey_Question> QListTemp;
        ObservableCollection<Survey_Feedback_Question> user_ans_list;
        Survey_Question cur_que;
        List<Survey_Answer> temp_ans_list;
        /// <summary>
        /// One id shared by every recorded answer and by the final feedback, so they can be grouped
        /// together.
        /// </summary>
        string feedback_id = string.Empty;
        /// <summary>
        /// Set by the field initializer, so it holds the time the page was built, not the time of
        /// the first answer.
        /// </summary>
        System.DateTime survey_start_dt = System.DateTime.Now;
        /// <summary>
        /// The answer currently chosen for the shown question. It is null until a row is tapped and
        /// is reset after each Next, so Next records nothing without a choice.
        /// </summary>
        Survey_Answer pre_ans;

        Survey_Hdr m_Survey_Hdr;

        SurveyQAViewModel m_viewModel => BindingContext as SurveyQAViewModel;
        public SurveyQAPage()
        {
            InitializeComponent();
        }

        public SurveyQAPage(Survey_Hdr data)
        {
            InitializeComponent();
            m_Survey_Hdr = data;
            QListTemp = new ObservableCollection<Survey_Question>();
            user_ans_list = new ObservableCollection<Survey_Feedback_Question>();
            cur_que = new Survey_Question();
            btnPrevious.IsEnabled = false;
            btnNext.IsEnabled = false;
            feedback_id = System.Guid.NewGuid().ToString();
            btnNext.Clicked += BtnNext_Clicked;
            // The view model is read from BindingContext, so the question list loads only if a
            // SurveyQAViewModel is already bound at this point.
            if (m_viewModel != null)
            {
                que_count = m_viewModel.QCount;
                QListTemp = m_viewModel.QList;
                SetData();
            }

        }

        private void SetData()
        {
            if (m_viewModel != null)
            {
                try
                {
                    // With a count of zero, cur_que keeps its previous value, which is the blank
                    // question set in the constructor.
                    if (que_count > 0)
                    {
                        lblcount.Text = serial_count + "/" + que_count;
                        cur_que = m_viewModel.QList[serial_count - 1];
                    }
                    lblQuestion.Text = cur_que.q_name;
                    // Filters the question's answers by the question id and keeps the result
                    // locally so that OnItemSelected can change the selection in place.
                    temp_ans_list = cur_que.Ans_list.Where(x => x.Q_id == cur_que.Q_id).ToList();
                    m_viewModel.AnsList = new ObservableCollection<Survey_Answer>(temp_ans_list);
                    btnNext.IsEnabled = false;
                }
                catch (System.Exception)
                {
                }
            }
        }

        void BtnNext_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                if (pre_ans != null)
                {
                    var temp = new Survey_Feedback_Question();
                    temp.Q_id = cur_que.Q_id;
                    temp.Survey_Feedback_id = feedback_id;
                    temp.Survey_Hdr_id = cur_que.Survey_Hdr_id;
                    temp.Emp_cd = App.User_Model.V5ID;
                    temp.q_name = cur_que.q_name;
                    temp.Given_ans = pre_ans.Answer;
                    temp.Correct_ans = cur_que.Correct_ans;
                    temp.Allow_remarks = false;
                    temp.Remarks_text = "";
                    // Compares by string equality, so any difference in case or spacing counts as
                    // a wrong answer.
                    if (pre_ans.Answer == cur_que.Correct_ans)
                    {
                        temp.IsCorrectAns = true;
                    }
                    else
                    {
                        temp.IsCorrectAns = false;
                    }
                    pre_ans = null;
                    user_ans_list.Add(temp);
                    serial_count++;

                    // With three questions: answering Q1 makes serial 2, so Q2 is shown. Answering
                    // Q2 makes serial 3, which equals the count, so the button reads "Finish" and
                    // Q3 is shown. Answering Q3 makes serial 4, which sends the app to the
                    // feedback page.
                    if (serial_count == que_count)
                    {
                        btnNext.Text = "Finish";
                        SetData();
                    }
                    else if (serial_count < que_count)
                    {
                        SetData();
                    }
                    else
                    {
                        var feedback = new Survey_Feedback();
                        feedback.Survey_Feedback_id = feedback_id;
                        feedback.Survey_Hdr_id = m_Survey_Hdr.Survey_Hdr_id;
                        feedback.Emp_cd = App.User_Model.V5ID;
                        feedback.Q_List = user_ans_list;
                        feedback.Survey_start_dt = survey_start_dt;
                        feedback.Last_upd_by = App.User_Model.V5ID;
                        feedback.Last_upd_dt = System.DateTime.Now;
                        feedback.IP = App.DeviceDetail.Id;
                        Navigation.PushAsync(new SurveyFeedbackPage(feedback));
                    }
                    btnPrevious.IsEnabled = true;
                }
            }
            catch (System.Exception)
            {
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (ItemsListView.SelectedItem != null)
            {
                // Clears the mark on the earlier choice and keeps it at the same position, so only
                // one answer is selected at a time.
                if (pre_ans != null)
                {
                    var index = temp_ans_list.IndexOf(pre_ans);
                    temp_ans_list.Remove(pre_ans);
                    pre_ans.IsSelected = false;
                    pre_ans.SelectedImage = null;
                    temp_ans_list.Insert(index, pre_ans);
                }

                var data = ItemsListView.SelectedItem as Survey_Answer;
                var ind = temp_ans_list.IndexOf(data);
                temp_ans_list.Remove(data);
                data.SelectedImage = "";
                data.IsSelected = true;
                temp_ans_list.Insert(ind, data);
                pre_ans = data;
                // Builds a new collection, so the list shown through the view model picks up the
                // changed selection flags.
                m_viewModel.AnsList = new ObservableCollection<Survey_Answer>(temp_ans_list);
                btnNext.IsEnabled = true;
            }
            // Clearing the selection raises this handler again with a null item, and the guard
            // above skips that call. It also lets the same row be tapped again.
            ItemsListView.SelectedItem = null;
        }
    }
}
