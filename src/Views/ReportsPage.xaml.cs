/*
 * Xamarin.Forms page code-behind that only loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelvaNia.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReportsPage : ContentPage {
		public ReportsPage() {
			InitializeComponent ();
		}
	}
}
