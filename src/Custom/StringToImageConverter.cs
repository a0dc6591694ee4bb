using System;
using System.Globalization;
using Xamarin.Forms;

namespace WelvaNia.Custom
{
    /// <summary>
    /// A chosen answer (non-null SelectedImage) shows the check image; others none.
    /// </summary>
    public class StringToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : ImageSource.FromFile("icon_check.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
