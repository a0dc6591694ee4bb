/*
 * Loads notifications for a list page and exposes them sorted by updatedAt. RefreshCommand reruns
 * the same load. IsBusy marks the load for the view. The title, description, image and
 * single-message properties are only stored here and raise change notifications for bindings.
 */
using WelvaNia.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace WelvaNia.ViewModels
{
    public class NotificationListViewModel : BaseViewModel
    {
        private ObservableCollection<Notification_Msg> _notificationList = new ObservableCollection<Notification_Msg>();
        public ObservableCollection<Notification_Msg> NotificationList
        {
            get { return _notificationList; }
            set { SetProperty(ref _notificationList, value); }
        }

        private Notification_Msg _notification_Msg;
        public Notification_Msg Notification_Msg
        {
            get { return _notification_Msg; }
            set { SetProperty(ref _notification_Msg, value); }
        }

        private bool _isGetData;
        public bool IsGetData
        {
            get { return _isGetData; }
            set { SetProperty(ref _isGetData, value); }
        }

        private string _notificationTitle;
        public string NotificationTitle
        {
            get { return _notificationTitle; }
            set { SetProperty(ref _notificationTitle, value); }
        }

        private string _notificationDescription;
        public string NotificationDescription
        {
            get { return _notificationDescription; }
            set { SetProperty(ref _notificationDescription, value); }
        }

        private string _notificationImage;
        public string NotificationImage
        {
            get { return _notificationImage; }
            set { SetProperty(ref _notificationImage, value); }
        }

        /// <summary>
        /// async void, so callers such as the refresh command cannot await it or observe its
        /// errors. IsBusy goes back to false on every path. If the fetch throws, NotificationList
        /// keeps its previous contents.
        /// </summary>
        public async void GetData()
        {
            try
            {
                IsBusy = true;
                // App.IsConnected is passed to the manager, which chooses how to fetch based on
                // it.
                var values = await manager.GetNotificationAsync(App.IsConnected);
                // Ascending order places the earliest updatedAt first. The whole collection is
                // replaced instead of edited, so bindings see a single NotificationList change.
                NotificationList = new ObservableCollection<Notification_Msg>(values.OrderBy(x => x.updatedAt));
                IsBusy = false;
            }
            catch (Exception)
            {
                IsBusy = false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public NotificationListViewModel()
        {
        }

        Command _refreshCommand;
        public Command RefreshCommand
        {
            get
            {
                return _refreshCommand ?? (_refreshCommand = new Command(
                    () =>
                    {
                        ExecuteRefreshCommand();
                    }));
            }
        }
        /// <summary>
        /// Each refresh starts a new GetData call, and nothing here prevents two loads from
        /// overlapping.
        /// </summary>
        void ExecuteRefreshCommand()
        {
            GetData();
        }

    }
}
