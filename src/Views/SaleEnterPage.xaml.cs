/*
 * Drives a sale-entry page whose binding context is expected to be a SaleViewModel. A button
 * handler looks up a hand-entered code through the view model while a loading overlay is shown.
 * The product list gets a row template built in code: four columns showing each item's name,
 * quantity, rate and value. A second template shows one label per item.
 */
using Acr.UserDialogs;
using WelvaNia.Models;
using WelvaNia.Services;
using WelvaNia.ViewModels;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelvaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaleEnterPage : ContentPage
    {
        /// <summary>
        /// Yields null when the BindingContext is not a SaleViewModel, so the handlers need one set
        /// before they run.
        /// </summary>
        SaleViewModel m_viewModel => BindingContext as SaleViewModel;

        public SaleEnterPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates ProductListView from the XAML.
            ProductListView.ItemTemplate = CreateProductItemTemplate();
        }

        /// <summary>
        /// Looks up a code typed by hand, as a scan does.
        /// </summary>
        private async void BtnGetDetail_Clicked(object sender, System.EventArgs e)
        {
            // The overlay goes up before the await and comes down after it, so it covers the whole
            // lookup.
            UserDialogs.Instance.ShowLoading();
            // Passes the view model's own QRCodeNumber, so the typed code must already be stored
            // there.
            await m_viewModel.GetDataFromQR(m_viewModel.QRCodeNumber);
            UserDialogs.Instance.HideLoading();
        }

        private static DataTemplate CreateProductItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(10),
                    ColumnSpacing = 10,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star widths of 4:2:2:2 give the name 40% of the free width and each number 20%.
                // On a 400-wide row, 20 of padding and 30 of spacing leave 350, split as 140, 70,
                // 70, 70.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

                var nameLabel = new Label { FontSize = 14 };
                // Paths are matched by name against each item at runtime; a name the item lacks
                // leaves the label blank without an exception.
                nameLabel.SetBinding(Label.TextProperty, "Full_ITM_NM");
                Grid.SetColumn(nameLabel, 0);
                grid.Children.Add(nameLabel);

                var qtyLabel = new Label { FontSize = 14, HorizontalTextAlignment = TextAlignment.Center };
                qtyLabel.SetBinding(Label.TextProperty, "QTY");
                Grid.SetColumn(qtyLabel, 1);
                grid.Children.Add(qtyLabel);

                var rateLabel = new Label { FontSize = 14, HorizontalTextAlignment = TextAlignment.Center };
                rateLabel.SetBinding(Label.TextProperty, "Rate");
                Grid.SetColumn(rateLabel, 2);
                grid.Children.Add(rateLabel);

                var valueLabel = new Label { FontSize = 14, HorizontalTextAlignment = TextAlignment.Center };
                valueLabel.SetBinding(Label.TextProperty, "Value");
                Grid.SetColumn(valueLabel, 3);
                grid.Children.Add(valueLabel);

                // ListView rows must be cells, so the grid is wrapped in a ViewCell.
                return new ViewCell { View = grid };
            });
        }

        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // The "." path binds to the item itself, so the label shows the item's string
                // form.
                label.SetBinding(Label.TextProperty, new Binding("."));

                var grid = new Grid
                {
                    Padding = new Thickness(10),
                    ColumnSpacing = 10,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // With no row or column definitions, the label takes the grid's single cell.
                grid.Children.Add(label);

                return new ViewCell { View = grid };
            });
        }
    }
}
