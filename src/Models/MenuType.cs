namespace WelvaNia.Models
{
    /// <summary>
    /// The values are MasterPage.NavigateAsync's page ids.
    /// </summary>
    public enum MenuType
    {
        Home,
        MyAttendance,
        MySale,
        ConsumerLead,
        ProductInfo,
        Survey,
        RewardsRecognition,
        Feedback,
        Reports,
        Profile,
        Notification,
        Logout
    }
}
