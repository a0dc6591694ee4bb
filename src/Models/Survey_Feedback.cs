/*
 * A promoter's answers to one survey: the header id, the answered questions in Q_List,
 * Ans_percentage as a whole number, and the start and last update times.
 */
using System;
using System.Collections.ObjectModel;

namespace WelvaNia.Models
{
    public class Survey_Feedback
    {
        public string Survey_Feedback_id { get; set; }
        public string Survey_Hdr_id { get; set; }
        public string Emp_cd { get; set; }
        public ObservableCollection<Survey_Feedback_Question> Q_List { get; set; }
        public int Ans_percentage { get; set; }
        public DateTime Survey_start_dt { get; set; }
        public string Last_upd_by { get; set; }
        public DateTime Last_upd_dt { get; set; }
        public string IP { get; set; }
    }
}
