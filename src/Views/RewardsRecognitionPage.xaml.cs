/*
 * Xamarin.Forms page code-behind whose constructor only builds the compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelvaNia.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RewardsRecognitionPage : ContentPage {
		public RewardsRecognitionPage() {
			InitializeComponent ();
		}
	}
}
