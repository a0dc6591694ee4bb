namespace WelvaNia.Custom
{
    /// <summary>
    /// Implemented by the platform.
    /// </summary>
    public interface ICloseApplication
    {
        void CloseApp();
    }
}
