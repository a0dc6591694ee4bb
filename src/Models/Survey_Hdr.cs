/*
 * A survey as the GetSurvey list serves it, with its questions in Q_list.
 */
using System.Collections.ObjectModel;

namespace WelvaNia.Models
{
    public class Survey_Hdr
    {
        public string Survey_Hdr_id { get; set; }
        public string Survey_name { get; set; }
        public ObservableCollection<Survey_Question> Q_list { get; set; }
    }
}
