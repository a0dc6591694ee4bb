/*
 * When saved settings exist, it starts background loads of item EBS data and item rates without
 * awaiting either one.
 */
using WelvaNia.Models;
using WelvaNia.Models.RestResponse;
using WelvaNia.Views;
using System.Threading.Tasks;

namespace WelvaNia.ViewModels
{
    public class HomeViewModel:BaseViewModel
    {
        public HomeViewModel()
        {
            if (App.settingModel!=null)
            {
                Task.Run(() => GetItemEBS_Data());
                Task.Run(() => GetItemRate());
            }
        }
    }
}
