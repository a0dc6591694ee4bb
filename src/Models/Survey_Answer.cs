namespace WelvaNia.Models
{
    public class Survey_Answer
    {
        public string Q_id { get; set; }
        public string Answer { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>
        /// Non-null while this answer is the chosen one.
        /// </summary>
        public string SelectedImage { get; set; }
    }
}
