/*
 * A Xamarin.Forms navigation page that styles its bar light blue with white text, whether or not
 * it is built with a root page.
 */
using Xamarin.Forms;

namespace WelvaNia.Control
{
    public class MasterNavigationPage : NavigationPage
    {
        public MasterNavigationPage(Page root) : base(root)
        {
            Init();
        }

        public MasterNavigationPage()
        {
            Init();
        }

        private void Init()
        {
            BarBackgroundColor = Color.FromHex("#03A9F4");
            BarTextColor = Color.White;
        }
    }
}
