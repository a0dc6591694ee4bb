/*
 * Declares an empty view model that adds no members to BaseViewModel.
 */
namespace WelvaNia.ViewModels
{
    public class ConsumerViewModel : BaseViewModel
    {
    }
}
