using System;
using WelvaNia.ViewModels;
using Xamarin.Forms;

namespace WelvaNia.Views
{
    public partial class SaleMTDPage : ContentPage
    {
        SaleViewModel m_viewModel => BindingContext as SaleViewModel;

        public SaleMTDPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The month to date: from the first of this month to today.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            m_viewModel.SelectedFromDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            m_viewModel.SelectedToDate = DateTime.Today;
            await m_viewModel.GetSaleList(App.IsConnected);
        }
    }
}
