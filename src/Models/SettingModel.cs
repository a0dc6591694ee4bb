/*
 * What Settings.GeneralSettings stores as JSON: the logged-in promoter.
 */
namespace WelvaNia.Models
{
    public class SettingModel
    {
        public MfrPromoterMaster CurrentUserModel { get; set; }
    }
}
