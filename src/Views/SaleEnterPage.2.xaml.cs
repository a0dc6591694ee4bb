using Xamarin.Forms;

namespace WelvaNia.Views
{
	public partial class SaleEnterPage : ContentPage
	{
		private DataTemplate CreateItemTemplate()
		{
			// The factory runs once per realised cell, so each row gets its own label and grid.
			return new DataTemplate(() =>
			{
				var label = new Label
				{
					FontSize = 14,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.Center
				};
				// Binding "." binds to the item itself, so the list source is assumed to hold
				// values whose ToString gives the display text, such as plain strings.
				label.SetBinding(Label.TextProperty, new Binding("."));

				var grid = new Grid
				{
					Padding = new Thickness(10),
					ColumnSpacing = 10,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center
				};
				grid.Children.Add(label);

				return new ViewCell { View = grid };
			});
		}
	}
}
