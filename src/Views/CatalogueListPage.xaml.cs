using Xamarin.Forms;

namespace WelvaNia.Views
{
    public partial class CatalogueListPage : ContentPage
    {
        public CatalogueListPage()
        {
            InitializeComponent();
            CatalogueListView.ItemsSource = App.Cat_List;
        }

        /// <summary>
        /// The categories are synced afresh each time the page opens.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            App.Cat_List = await App.manager.GetCatalogueCategoryAsync(App.IsConnected);
            CatalogueListView.ItemsSource = App.Cat_List;
        }
    }
}
