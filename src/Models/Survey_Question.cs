/*
 * One survey question with its correct answer and the answers to choose from; SurveyQAViewModel
 * lists these from the chosen survey.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WelvaNia.Models
{
    public class Survey_Question
    {
        public string Q_id { get; set; }
        public string Survey_Hdr_id { get; set; }
        public string q_name { get; set; }
        public string Correct_ans { get; set; }
        public List<Survey_Answer> Ans_list { get; set; }
    }
}
