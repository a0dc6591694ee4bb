/*
 * Code-behind that only loads the page's XAML.
 */
using Xamarin.Forms;

namespace WelvaNia.Views
{
    public partial class ProfilePage : ContentPage
    {
        public ProfilePage()
        {
            InitializeComponent();
        }
    }
}
