/*
 * Holds one notification message for a detail page. Setting Notification_Msg goes through
 * SetProperty, so any bound view is refreshed.
 */
using WelvaNia.Models;

namespace WelvaNia.ViewModels
{
   public  class NotificationDetailViewModel: BaseViewModel
    {
        private Notification_Msg _notification_Msg;
        public Notification_Msg Notification_Msg
        {
            get { return _notification_Msg; }
            set { SetProperty(ref _notification_Msg, value); }
        }

        public NotificationDetailViewModel()
        {
        }
    }
}
