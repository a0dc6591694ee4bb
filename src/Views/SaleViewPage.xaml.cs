/*
 * Code-behind for a sale list page: it starts a background load on construction, reloads through
 * the view model when either date changes, and deselects tapped rows.
 */
using WelvaNia.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelvaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaleViewPage : ContentPage
    {
        /// <summary>
        /// Recomputed on each access; null when the binding context is not a SaleViewModel.
        /// </summary>
        SaleViewModel m_viewModel => BindingContext as SaleViewModel;

        public SaleViewPage()
        {
            InitializeComponent();
            btnFromDate.DateSelected += BtnFromDate_DateSelected;
            btnToDate.DateSelected += BtnToDate_DateSelected;

            // Runs after InitializeComponent, so a binding context set in XAML is visible.
            if (m_viewModel != null)
            {
                Task.Run(() =>
                {
                    return m_viewModel.GetSaleList(true);
                });
            }
        }

        private async void BtnToDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            if (m_viewModel != null)
                await m_viewModel.GetSaleList(false);
        }

        private async void BtnFromDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            if (m_viewModel != null)
                await m_viewModel.GetSaleList(false);
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Lets the same row be selected again.
            SaleListView.SelectedItem = null;
        }
    }
}
