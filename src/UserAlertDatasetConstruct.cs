/*
 * Defines the flat, text-only record that ListUserAlerts fills for each alert of a user. Enum,
 * GUID and boolean values arrive as their ToString text, and Item, ItemID, List, ListID and User
 * stay null when the alert has none.
 */
namespace BelveNex.Plugins.SharePoint.Server2013
{
    public class UserAlertDatasetConstruct
    {
        public string AlertFrequency { get; set; }

        public string AlertType { get; set; }

        public string AlwaysNotify { get; set; }

        public string DeliveryChannels { get; set; }

        public string EventType { get; set; }

        public string Filter { get; set; }

        public string ID { get; set; }

        public string Item { get; set; }

        public string ItemID { get; set; }

        public string List { get; set; }

        public string ListID { get; set; }

        public string Status { get; set; }

        public string Title { get; set; }

        public string User { get; set; }
    }
}
