/*
 * Maps the SharePoint 2013 server object model onto ISharePointServer. Each method resolves its
 * own SPSite, SPWeb or web application from the URL it is given and disposes site and web objects
 * through using blocks, so calls share no state. Results come back as flat string-only records,
 * and alert input arrives as a UserAlertConstruct whose string fields are parsed into SharePoint
 * enums. All methods except the two read-only listings run under elevated privileges.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;

namespace BelveNex.Plugins.SharePoint.Server2013
{
    /// <summary>
    /// Input for creating or updating an alert, with every field as text; the user is found by
    /// UserEmail before UserLogin, and on update a blank field means leave unchanged.
    /// </summary>
    public class UserAlertConstruct
    {
        /// <summary>
        /// Parsed case-insensitively as an SPAlertFrequency name such as "daily"; unparseable text
        /// falls back to Immediate.
        /// </summary>
        public string AlertFrequency { get; set; }

        /// <summary>
        /// Only "email", in any letter case, selects e-mail delivery; any other text selects SMS.
        /// </summary>
        public string DeliveryChannel { get; set; }

        public string EventType { get; set; }

        /// <summary>
        /// Numeric list item ID; when set, the alert targets that item in the list titled by List.
        /// </summary>
        public string ItemID { get; set; }

        /// <summary>
        /// Title of a list in the web opened from the site URL, looked up through web.Lists[...].
        /// </summary>
        public string List { get; set; }

        public string Title { get; set; }

        public string UserLogin { get; set; }

        public string UserEmail { get; set; }
    }

    /// <summary>
    /// Has no fields; each call works only from its own arguments.
    /// </summary>
    public class SharePointServer2013 : ISharePointServer
    {
        /// <summary>
        /// Runs under the caller's own identity, not elevated, and copies each entry that
        /// Audit.GetEntries() returns with its default query into a string-only record.
        /// </summary>
        public List<AuditConstruct> ListSiteAuditLogs(string siteURL)
        {
            var auditConstructs = new List<AuditConstruct>();

            using (var site = new SPSite(siteURL))
            {
                SPAuditEntryCollection auditEntries = site.Audit.GetEntries();
                foreach (SPAuditEntry auditEntry in auditEntries)
                {
                    AuditConstruct auditConstruct = new AuditConstruct();
                    auditConstruct.DocumentLocation = auditEntry.DocLocation;
                    auditConstruct.Event = auditEntry.Event.ToString();
                    auditConstruct.EventData = auditEntry.EventData;
                    auditConstruct.EventName = auditEntry.EventName;
                    auditConstruct.EventSource = auditEntry.EventSource.ToString();
                    // ItemId and SiteId are GUIDs and UserId is a number; all are turned into
                    // text.
                    auditConstruct.ItemId = auditEntry.ItemId.ToString();
                    auditConstruct.ItemType = auditEntry.ItemType.ToString();
                    auditConstruct.LocationType = auditEntry.LocationType.ToString();
                    auditConstruct.MachineIP = auditEntry.MachineIP;
                    auditConstruct.MachineName = auditEntry.MachineName;
                    // Occurred is a DateTime rendered with ToString, so its text follows the
                    // current thread's culture.
                    auditConstruct.Occurred = auditEntry.Occurred.ToString();
                    auditConstruct.SiteId = auditEntry.SiteId.ToString();
                    auditConstruct.SourceName = auditEntry.SourceName;
                    auditConstruct.UserId = auditEntry.UserId.ToString();

                    auditConstructs.Add(auditConstruct);
                }
            }

            return auditConstructs;
        }

        /// <summary>
        /// Backs up the site collection at siteURL to backupFile, with the true argument allowing
        /// an existing file to be overwritten; elevation runs the work as the application pool
        /// account.
        /// </summary>
        public void BackupSite(string siteURL, string backupFile)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                // Lookup finds the web application that hosts the URL, and Backup is then called
                // on its site collection list with the full site URL.
                SPWebApplication webApplication = SPWebApplication.Lookup(new Uri(siteURL));

                SPSiteCollection sites = webApplication.Sites;
                sites.Backup(siteURL, backupFile, true);
            });
        }

        /// <summary>
        /// Restores backupFile to restoreURL inside a content database of the web application that
        /// hosts siteURL, so siteURL only selects the web application and need not be the restore
        /// target.
        /// </summary>
        public void RestoreSite(string siteURL, string restoreURL, string backupFile, string contentDatabase, bool overwrite)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                SPWebApplication webApplication = SPWebApplication.Lookup(new Uri(siteURL));

                SPSiteCollection sites = webApplication.Sites;
                SPContentDatabaseCollection databases = webApplication.ContentDatabases;

                // A null or empty contentDatabase takes the first database enumerated; otherwise
                // the first whose Name matches exactly and case-sensitively is taken, so
                // "Content_A" would not match "content_a".
                SPContentDatabase selectedDbase = null;
                foreach (SPContentDatabase dbase in databases)
                {
                    if (string.IsNullOrEmpty(contentDatabase))
                    {
                        selectedDbase = dbase;
                        break;
                    }
                    else if (dbase.Name.Equals(contentDatabase))
                    {
                        selectedDbase = dbase;
                        break;
                    }
                }

                // With no match, or with a web application that has no databases, nothing is
                // restored and the exception is thrown from inside the elevated block.
                if (selectedDbase != null)
                {
                    // overwrite is passed straight through and decides whether an existing site
                    // collection at restoreURL is replaced.
                    selectedDbase.Sites.Restore(restoreURL, backupFile, overwrite);
                }
                else
                {
                    throw new Exception("Content database does not exists.");
                }
            });
        }

        /// <summary>
        /// Returns the alerts of one user of the web opened from siteURL, without elevation. Login
        /// takes precedence over email here, the reverse of the create, delete and update methods,
        /// and with both blank the list comes back empty.
        /// </summary>
        public List<UserAlertDatasetConstruct> ListUserAlerts(string siteURL, string userLogin, string userEmail)
        {
            List<UserAlertDatasetConstruct> userAlertDatasetConstructs = new List<UserAlertDatasetConstruct>();
            using (SPSite site = new SPSite(siteURL))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    SPUser user = null;
                    if (!string.IsNullOrWhiteSpace(userLogin))
                    {
                        user = web.SiteUsers[userLogin];
                    }
                    else if (!string.IsNullOrWhiteSpace(userEmail))
                    {
                        user = web.SiteUsers.GetByEmail(userEmail);
                    }

                    if (user != null)
                    {
                        foreach (SPAlert alert in user.Alerts)
                        {
                            UserAlertDatasetConstruct userAlertDatasetConstruct = new UserAlertDatasetConstruct();
                            userAlertDatasetConstruct.AlertFrequency = alert.AlertFrequency.ToString();
                            userAlertDatasetConstruct.AlertType = alert.AlertType.ToString();
                            userAlertDatasetConstruct.AlwaysNotify = alert.AlwaysNotify.ToString();
                            userAlertDatasetConstruct.DeliveryChannels = alert.DeliveryChannels.ToString();
                            userAlertDatasetConstruct.EventType = alert.EventType.ToString();
                            userAlertDatasetConstruct.Filter = alert.Filter;
                            userAlertDatasetConstruct.ID = alert.ID.ToString();
                            // A list-level alert has no item, so Item and ItemID stay null;
                            // likewise List and ListID stay null for alerts without a list.
                            if (alert.Item != null)
                            {
                                userAlertDatasetConstruct.Item = alert.Item.Title;
                                userAlertDatasetConstruct.ItemID = alert.ItemID.ToString();
                            }
                            if (alert.List != null)
                            {
                                userAlertDatasetConstruct.List = alert.List.Title;
                                userAlertDatasetConstruct.ListID = alert.ListID.ToString();
                            }
                            userAlertDatasetConstruct.Status = alert.Status.ToString();
                            userAlertDatasetConstruct.Title = alert.Title.ToString();
                            // User is left null when the alert carries no user.
                            if (alert.User != null)
                                userAlertDatasetConstruct.User = alert.User.Name;
                            userAlertDatasetConstructs.Add(userAlertDatasetConstruct);
                        }
                    }
                }
            }

            return userAlertDatasetConstructs;
        }

        /// <summary>
        /// Adds a new alert for the user named by UserEmail or, if that is blank, by UserLogin; if
        /// no user is resolved, nothing happens.
        /// </summary>
        public void CreateUserAlert(string siteURL, UserAlertConstruct userAlertConstruct)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(siteURL))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPUser user = null;
                        if (!string.IsNullOrWhiteSpace(userAlertConstruct.UserEmail))
                        {
                            user = web.SiteUsers.GetByEmail(userAlertConstruct.UserEmail);
                        }
                        else if (!string.IsNullOrWhiteSpace(userAlertConstruct.UserLogin))
                        {
                            user = web.SiteUsers[userAlertConstruct.UserLogin];
                        }

                        if (user != null)
                        {
                            // Alerts.Add() only creates the alert object, and nothing is stored
                            // until Update at the end, so every property is set first.
                            SPAlert alert = user.Alerts.Add();
                            alert.Title = userAlertConstruct.Title;
                            // List with a blank ItemID gives a list alert, and any ItemID gives an
                            // item alert in the list titled List. ItemID goes through
                            // Convert.ToInt32, so "12" fetches item 12 and non-numeric text throws
                            // FormatException. If both are blank, AlertType and List are not set
                            // here.
                            if (!string.IsNullOrWhiteSpace(userAlertConstruct.List) && string.IsNullOrWhiteSpace(userAlertConstruct.ItemID))
                            {
                                alert.AlertType = SPAlertType.List;
                                alert.List = web.Lists[userAlertConstruct.List];
                            }
                            else if (!string.IsNullOrWhiteSpace(userAlertConstruct.ItemID))
                            {
                                alert.AlertType = SPAlertType.Item;
                                SPList list = web.Lists[userAlertConstruct.List];
                                alert.List = list;
                                int itemId = Convert.ToInt32(userAlertConstruct.ItemID);
                                alert.Item = list.GetItemById(itemId);
                            }

                            // Comparison is on the lower-cased text, so "EMAIL" and "Email" both
                            // pick e-mail, and any other value picks SMS.
                            if (userAlertConstruct.DeliveryChannel.ToLower().Equals("email"))
                                alert.DeliveryChannels = SPAlertDeliveryChannels.Email;
                            else
                                alert.DeliveryChannels = SPAlertDeliveryChannels.Sms;

                            SPEventType eventType;
                            // TryParse ignores case and also accepts numeric text, so "modify"
                            // becomes SPEventType.Modify, while an unknown word such as "edit"
                            // falls back to All.
                            if (!Enum.TryParse<SPEventType>(userAlertConstruct.EventType, true, out eventType))
                                eventType = SPEventType.All;
                            alert.EventType = eventType;

                            SPAlertFrequency alertFrequency;
                            // "daily" becomes Daily, and any text that does not parse becomes
                            // Immediate.
                            if (!Enum.TryParse<SPAlertFrequency>(userAlertConstruct.AlertFrequency, true, out alertFrequency))
                                alertFrequency = SPAlertFrequency.Immediate;
                            alert.AlertFrequency = alertFrequency;

                            // Persists the alert; the true argument is SharePoint's flag to send
                            // the alert-created message.
                            alert.Update(true);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Deletes one alert, given as GUID text, from the user found by email first and then by
        /// login; if no user is resolved, nothing changes.
        /// </summary>
        public void DeleteUserAlert(string siteURL, string alertID, string userLogin, string userEmail)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(siteURL))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPUser user = null;
                        if (!string.IsNullOrWhiteSpace(userEmail))
                        {
                            user = web.SiteUsers.GetByEmail(userEmail);
                        }
                        else if (!string.IsNullOrWhiteSpace(userLogin))
                        {
                            user = web.SiteUsers[userLogin];
                        }

                        if (user != null)
                        {
                            // new Guid throws FormatException for text that is not a GUID, such as
                            // "42".
                            Guid id = new Guid(alertID);
                            user.Alerts.Delete(id);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Changes an existing alert using only the non-blank fields of userAlertConstruct, so a
        /// construct holding just Title renames the alert and keeps its channel, event type and
        /// frequency. The alert's list and item are not touched here.
        /// </summary>
        public void UpdateUserAlert(string siteURL, string alertID, UserAlertConstruct userAlertConstruct)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(siteURL))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPUser user = null;
                        if (!string.IsNullOrWhiteSpace(userAlertConstruct.UserEmail))
                        {
                            user = web.SiteUsers.GetByEmail(userAlertConstruct.UserEmail);
                        }
                        else if (!string.IsNullOrWhiteSpace(userAlertConstruct.UserLogin))
                        {
                            user = web.SiteUsers[userAlertConstruct.UserLogin];
                        }

                        if (user != null)
                        {
                            Guid id = new Guid(alertID);
                            // The indexer looks the alert up among this user's alerts only.
                            SPAlert alert = user.Alerts[id];

                            if (!string.IsNullOrWhiteSpace(userAlertConstruct.Title))
                                alert.Title = userAlertConstruct.Title;

                            if (!string.IsNullOrWhiteSpace(userAlertConstruct.DeliveryChannel))
                            {
                                if (userAlertConstruct.DeliveryChannel.ToLower().Equals("email"))
                                    alert.DeliveryChannels = SPAlertDeliveryChannels.Email;
                                else
                                    alert.DeliveryChannels = SPAlertDeliveryChannels.Sms;
                            }

                            if (!string.IsNullOrWhiteSpace(userAlertConstruct.EventType))
                            {
                                SPEventType eventType;
                                // A non-blank but unparseable value resets the event type to All
                                // rather than keeping the old one; AlertFrequency below does the
                                // same with Immediate.
                                if (!Enum.TryParse<SPEventType>(userAlertConstruct.EventType, true, out eventType))
                                    eventType = SPEventType.All;
                                alert.EventType = eventType;
                            }

                            if (!string.IsNullOrWhiteSpace(userAlertConstruct.AlertFrequency))
                            {
                                SPAlertFrequency alertFrequency;
                                if (!Enum.TryParse<SPAlertFrequency>(userAlertConstruct.AlertFrequency, true, out alertFrequency))
                                    alertFrequency = SPAlertFrequency.Immediate;
                                alert.AlertFrequency = alertFrequency;
                            }

                            // Saves all applied changes in one call.
                            alert.Update(true);
                        }
                    }
                }
            });
        }
    }
}
