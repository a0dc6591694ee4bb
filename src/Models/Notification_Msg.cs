/*
 * A notification; NotificationListView copies its title, description and image into the view model
 * when one is tapped.
 */
using System;

namespace WelvaNia.Models
{
    public class Notification_Msg
    {
        public string ID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public DateTimeOffset? updatedAt { get; set; }
    }
}
