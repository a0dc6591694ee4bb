/*
 * One answered survey question: the given answer next to the correct one, IsCorrectAns, and
 * remarks text where Allow_remarks is set.
 */
namespace WelvaNia.Models
{
    public class Survey_Feedback_Question
    {
        public string Q_id { get; set; }
        public string Survey_Feedback_id { get; set; }
        public string Survey_Hdr_id { get; set; }
        public string Emp_cd { get; set; }
        public string q_name { get; set; }
        public string Given_ans { get; set; }
        public string Correct_ans { get; set; }
        public bool IsCorrectAns { get; set; }
        public bool Allow_remarks { get; set; }
        public string Remarks_text { get; set; }
    }
}
