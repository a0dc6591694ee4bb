/*
 * A Button subclass that adds nothing to Button.
 */
using Xamarin.Forms;

namespace WelvaNia.Custom
{
    public class CustomButton : Button
    {
    }
}
