using Acr.UserDialogs;
using WelvaNia.Interfaces;
using WelvaNia.Models;
using WelvaNia.Services;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelvaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaleEnterPage : ContentPage
    {
        public SaleEnterPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the row template for the product list: name, quantity, rate and value side by
        /// side in one row. The binding paths are plain strings, so renaming those properties on
        /// the item model silently leaves the labels empty instead of failing to compile.
        /// </summary>
        private static DataTemplate CreateProductItemTemplate()
        {
            // The factory runs once per cell the list creates, so each row gets its own grid and
            // labels rather than sharing one instance.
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
                // Star widths split the row 4:2:2:2, giving the name 40% and each number 20%; a
                // header row would need the same ratios to stay aligned.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

                var nameLabel = new Label { FontSize = 14 };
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

                return new ViewCell { View = grid };
            });
        }
    }
}
