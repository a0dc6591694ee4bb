/*
 * An app version record; App.DB_AppDetail holds one.
 */
namespace WelvaNia.Models
{
    public class AppDetail
    {
        public string ID { get; set; }
        public double VersionNumber { get; set; }
        public double BuildNumber { get; set; }
    }
}
