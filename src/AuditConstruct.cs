/*
 * Defines a text-only record for one site collection audit log entry, filled by ListSiteAuditLogs.
 * Every SharePoint value is stored as its ToString text, including GUIDs, enums and the time of
 * the event.
 */
namespace BelveNex.Plugins.SharePoint.Server2013
{
    public class AuditConstruct
    {
        public string DocumentLocation { get; set; }
        public string Event { get; set; }
        public string EventData { get; set; }
        public string EventName { get; set; }
        public string EventSource { get; set; }
        public string ItemId { get; set; }
        public string ItemType { get; set; }
        public string LocationType { get; set; }
        public string MachineIP { get; set; }
        public string MachineName { get; set; }
        public string Occurred { get; set; }
        public string SiteId { get; set; }
        public string SourceName { get; set; }
        public string UserId { get; set; }
    }
}
