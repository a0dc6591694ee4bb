/*
 * A DatePicker subclass that adds nothing to DatePicker.
 */
using Xamarin.Forms;

namespace WelvaNia.Custom
{
    public class CustomDatePicker : DatePicker
    {
    }
}
