/*
 * Tabbed page whose own Title mirrors the selected tab's title, copied once after the XAML loads
 * and again on every tab change.
 */
using System;

using Acr.UserDialogs;
using WelvaNia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelvaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalePage : TabbedPage
    {
        public SalePage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which builds the tabs that CurrentPage reads from.
            Title = CurrentPage.Title;
            CurrentPageChanged += CurrentPageHasChanged;
        }

        void CurrentPageHasChanged(object sender, EventArgs e)
        {
            Title = CurrentPage.Title;
        }
    }
}
