/*
 * Xamarin.Forms page whose compiled XAML supplies the whole layout; no extra logic.
 */
using WelvaNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelvaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgetPasswordPage : ContentPage
    {
        public ForgetPasswordPage()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}
