using System.Threading.Tasks;

namespace WelvaNia.Custom
{
    /// <summary>
    /// Implemented by the platform.
    /// </summary>
    public interface ISettingsService
    {
        /// <summary>
        /// Opens the phone's location settings.
        /// </summary>
        void OpenSettings();

        /// <summary>
        /// False when the phone's date and time are not set automatically.
        /// </summary>
        Task<bool> OpenDateTimeSetting();
    }
}
