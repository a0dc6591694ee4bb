/*
 * Code-behind of the notification list. It needs its BindingContext to be a
 * NotificationListViewModel; it asks that view model for data each time the page shows and copies
 * a tapped notification's fields into it for display.
 */
using WelvaNia.Models;
using WelvaNia.ViewModels;
using Xamarin.Forms;

namespace WelvaNia.Views
{
    public partial class NotificationListView : ContentPage
    {
        /// <summary>
        /// Null when BindingContext is any other type; both handlers below then fail.
        /// </summary>
        NotificationListViewModel m_viewModel => BindingContext as NotificationListViewModel;

        public NotificationListView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            m_viewModel.GetData();
        }

        /// <summary>
        /// Shows the chosen notification above the list.
        /// </summary>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Clearing the selection below fires this handler again with null, which fails this
            // test and is ignored.
            if (args.SelectedItem is Notification_Msg message)
            {
                m_viewModel.Notification_Msg = message;
                m_viewModel.NotificationTitle = message.Title;
                m_viewModel.NotificationDescription = message.Description;
                m_viewModel.NotificationImage = message.Image;
                m_viewModel.IsGetData = true;
                // Clearing the selection lets the same notification be tapped again.
                NotificationsListView.SelectedItem = null;
            }
        }
    }
}
