/*
 * Declares what a SharePoint server back end offers: reading a site collection's audit log,
 * backing up and restoring site collections, and listing, creating, deleting and updating a user's
 * alerts. Sites are addressed by URL and users by login or email.
 */
using System.Collections.Generic;

namespace BelveNex.Plugins.SharePoint.Server2013
{
    public interface ISharePointServer
    {
        List<AuditConstruct> ListSiteAuditLogs(string siteURL);

        void BackupSite(string siteURL, string backupFile);

        void RestoreSite(string siteURL, string restoreURL, string backupFile, string contentDatabase, bool overwrite);

        List<UserAlertDatasetConstruct> ListUserAlerts(string siteURL, string userLogin, string userEmail);

        void CreateUserAlert(string siteURL, UserAlertConstruct userAlertConstruct);

        void DeleteUserAlert(string siteURL, string alertID, string userLogin, string userEmail);

        void UpdateUserAlert(string siteURL, string alertID, UserAlertConstruct userAlertConstruct);
    }
}
