/*
 * Exercises each call of SharePointServer2013 against a farm file and checks the results through
 * the same calls or by reading the file directly. The constructor copies the sample farm.xml to a
 * temporary file and points SHAREPOINT_FARM at it. Dispose deletes that copy and any backup beside
 * it, so every test starts from the same farm. SiteUrls reads the file itself to show which
 * content database holds a restored site.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace BelveNex.Plugins.SharePoint.Server2013.Tests
{
    /// <summary>
    /// Drives the plug-in as the host does, each test on a fresh copy of the sample farm. The tests
    /// set SHAREPOINT_FARM, so they all stay in this one class, which xunit runs one at a time.
    /// </summary>
    public class SharePointServer2013Tests : IDisposable
    {
        private const string Team = "http://localhost/sites/team";
        private const string Copy = "http://localhost/sites/copy";
        private const string Alice = @"contoso\alice";
        private const string Bob = @"contoso\bob";
        /// <summary>
        /// ID of the single alert that the sample farm gives Bob in the team site, passed as a
        /// string because the plug-in takes alert IDs as text.
        /// </summary>
        private const string BobAlertID = "0f6e2d1c-3b4a-4596-8a7b-6c5d4e3f2a10";

        /// <summary>
        /// GetTempFileName creates an empty file, which is why the constructor copies with
        /// overwrite set to true.
        /// </summary>
        private readonly string farm = Path.GetTempFileName();
        private readonly ISharePointServer server = new SharePointServer2013();

        public SharePointServer2013Tests()
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "farm.xml"), farm, true);
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM", farm);
        }

        public void Dispose()
        {
            File.Delete(farm);
            // Every backup here is written to farm + ".bak". File.Delete does not throw for a
            // missing file, so tests that take no backup clean up without error.
            File.Delete(farm + ".bak");
        }

        [Fact]
        public void ListSiteAuditLogs_FlattensEveryEntry()
        {
            List<AuditConstruct> entries = server.ListSiteAuditLogs(Team);

            // Entries come back in the order of the site's AuditEntry elements, with each enum
            // value given as its name.
            Assert.Equal(new[] { "View", "Update", "Delete" }, entries.Select(e => e.Event));
            Assert.Equal("sites/team/Documents/Plan.docx", entries[1].DocumentLocation);
            Assert.Equal("<Version>2.0</Version>", entries[1].EventData);
            Assert.Equal("ObjectModel", entries[2].EventSource);
            Assert.Equal("ListItem", entries[2].ItemType);
            // The integer user ID and the owning site's GUID both come back as strings.
            Assert.Equal("8", entries[2].UserId);
            Assert.Equal("5b1f3c2e-8d4a-4e6b-9c71-0a2d3e4f5a61", entries[2].SiteId);
        }

        [Fact]
        public void BackupSite_OverwritesTheBackupFile()
        {
            string backupFile = farm + ".bak";
            File.WriteAllText(backupFile, "old");

            server.BackupSite(Team, backupFile);

            // The call replaced a file that already existed, which the stub's Backup allows only
            // with overwrite true.
            Assert.NotEqual("old", File.ReadAllText(backupFile));
        }

        [Fact]
        public void RestoreSite_PutsTheBackupAtTheNewUrlInTheNamedDatabase()
        {
            server.BackupSite(Team, farm + ".bak");

            server.RestoreSite(Team, Copy, farm + ".bak", "WSS_Content_Archive", false);

            // The restored copy carries Bob's alert, so it is found through the new URL.
            Assert.Equal("Task changes", server.ListUserAlerts(Copy, Bob, null).Single().Title);
            Assert.Contains(Copy, SiteUrls("WSS_Content_Archive"));
        }

        [Fact]
        public void ListUserAlerts_ListsTheUsersAlerts()
        {
            UserAlertDatasetConstruct alert = server.ListUserAlerts(Team, Bob, null).Single();

            Assert.Equal(BobAlertID, alert.ID);
            Assert.Equal("Task changes", alert.Title);
            Assert.Equal("List", alert.AlertType);
            Assert.Equal("Tasks", alert.List);
            // A list alert has no item, so Item is null.
            Assert.Null(alert.Item);
            Assert.Equal("Modify", alert.EventType);
            Assert.Equal("Daily", alert.AlertFrequency);
            Assert.Equal("Bob Jones", alert.User);
        }

        [Fact]
        public void CreateUserAlert_AddsAListAlert()
        {
            // "EMAIL", "add" and "weekly" come back as Email, Add and Weekly, so these values are
            // matched regardless of letter case. With no ItemID the alert is a list alert.
            server.CreateUserAlert(Team, new UserAlertConstruct { UserLogin = Alice, Title = "Docs", List = "Documents", DeliveryChannel = "EMAIL", EventType = "add", AlertFrequency = "weekly" });

            UserAlertDatasetConstruct alert = server.ListUserAlerts(Team, Alice, null).Single();
            Assert.Equal("Docs", alert.Title);
            Assert.Equal("List", alert.AlertType);
            Assert.Equal("Documents", alert.List);
            Assert.Equal("Email", alert.DeliveryChannels);
            Assert.Equal("Add", alert.EventType);
            Assert.Equal("Weekly", alert.AlertFrequency);
            Assert.Equal("Alice Smith", alert.User);
        }

        [Fact]
        public void CreateUserAlert_ItemIdMakesAnItemAlertOnThatListsItem()
        {
            // Giving ItemID makes an item alert. Item then shows the title of item 2 in Documents,
            // and ItemID is returned as the string "2".
            server.CreateUserAlert(Team, new UserAlertConstruct { UserLogin = Alice, List = "Documents", ItemID = "2", DeliveryChannel = "email" });

            UserAlertDatasetConstruct alert = server.ListUserAlerts(Team, Alice, null).Single();
            Assert.Equal("Item", alert.AlertType);
            Assert.Equal("Documents", alert.List);
            Assert.Equal("Plan.docx", alert.Item);
            Assert.Equal("2", alert.ItemID);
        }

        [Fact]
        public void DeleteUserAlert_RemovesTheAlert()
        {
            server.DeleteUserAlert(Team, BobAlertID, Bob, null);

            Assert.Empty(server.ListUserAlerts(Team, Bob, null));
        }

        [Fact]
        public void UpdateUserAlert_ChangesOnlyTheGivenFields()
        {
            server.UpdateUserAlert(Team, BobAlertID, new UserAlertConstruct { UserLogin = Bob, Title = "Renamed", AlertFrequency = "Weekly" });

            UserAlertDatasetConstruct alert = server.ListUserAlerts(Team, Bob, null).Single();
            Assert.Equal("Renamed", alert.Title);
            Assert.Equal("Weekly", alert.AlertFrequency);
            // Fields left null in the construct keep their stored values.
            Assert.Equal("Modify", alert.EventType);
            Assert.Equal("Email", alert.DeliveryChannels);
            Assert.Equal("Tasks", alert.List);
        }

        [Fact]
        public void UserLookup_ListingTakesTheLoginFirst_ChangesTakeTheEmailFirst()
        {
            // Bob's login with Alice's e-mail lists Bob's one alert, so listing looks the user up
            // by login first.
            Assert.Single(server.ListUserAlerts(Team, Bob, "alice@contoso.com"));

            // Here the same mix places the new alert on Alice, so creating looks the user up by
            // e-mail first.
            server.CreateUserAlert(Team, new UserAlertConstruct { UserLogin = Bob, UserEmail = "alice@contoso.com", List = "Tasks", DeliveryChannel = "email" });
            Assert.Single(server.ListUserAlerts(Team, Alice, null));

            // Renames Bob's alert, found through his e-mail although the login is Alice's.
            server.UpdateUserAlert(Team, BobAlertID, new UserAlertConstruct { UserLogin = Alice, UserEmail = "bob@contoso.com", Title = "Renamed" });
            Assert.Equal("Renamed", server.ListUserAlerts(Team, Bob, null).Single().Title);

            server.DeleteUserAlert(Team, BobAlertID, Alice, "bob@contoso.com");
            Assert.Empty(server.ListUserAlerts(Team, Bob, null));
        }

        [Fact]
        public void UnknownChannelEventTypeAndFrequency_FallBackToSmsAllAndImmediate()
        {
            // One construct serves both calls. Only UserLogin changes between them, so the same
            // unknown words go through create and update.
            UserAlertConstruct unknown = new UserAlertConstruct { UserLogin = Alice, List = "Tasks", DeliveryChannel = "text", EventType = "bogus", AlertFrequency = "bogus" };
            server.CreateUserAlert(Team, unknown);
            unknown.UserLogin = Bob;
            server.UpdateUserAlert(Team, BobAlertID, unknown);

            List<UserAlertDatasetConstruct> alerts = server.ListUserAlerts(Team, Alice, null).Concat(server.ListUserAlerts(Team, Bob, null)).ToList();
            Assert.Equal(2, alerts.Count);
            foreach (UserAlertDatasetConstruct alert in alerts)
            {
                // On both the new alert and the updated one, unknown words fall back to Sms, All
                // and Immediate.
                Assert.Equal("Sms", alert.DeliveryChannels);
                Assert.Equal("All", alert.EventType);
                Assert.Equal("Immediate", alert.AlertFrequency);
            }
        }

        [Fact]
        public void RestoreSite_ChoosesTheDatabaseAndRespectsOverwrite()
        {
            server.BackupSite(Team, farm + ".bak");

            // An empty database name puts the site in WSS_Content.
            server.RestoreSite(Team, Copy, farm + ".bak", "", false);
            Assert.Contains(Copy, SiteUrls("WSS_Content"));

            // The lowercase name is not accepted, and the call throws a plain Exception with this
            // exact message.
            Exception exception = Assert.Throws<Exception>(() => server.RestoreSite(Team, Copy + "2", farm + ".bak", "wss_content_archive", false));
            Assert.Equal("Content database does not exists.", exception.Message);

            // Copy already stands after the first restore, so restoring there without overwrite
            // fails. With overwrite, the site is replaced and lands in WSS_Content_Archive.
            Assert.ThrowsAny<Exception>(() => server.RestoreSite(Team, Copy, farm + ".bak", "WSS_Content_Archive", false));
            server.RestoreSite(Team, Copy, farm + ".bak", "WSS_Content_Archive", true);
            Assert.Contains(Copy, SiteUrls("WSS_Content_Archive"));
        }

        [Fact]
        public void NonGuidAlertId_ThrowsFormatException()
        {
            // "42" is not a GUID, so both calls fail with FormatException.
            Assert.Throws<FormatException>(() => server.DeleteUserAlert(Team, "42", Bob, null));
            Assert.Throws<FormatException>(() => server.UpdateUserAlert(Team, "42", new UserAlertConstruct { UserLogin = Bob }));
        }

        [Fact]
        public void UnknownUser_GivesAnEmptyListAndChangesNothing()
        {
            // The farm's text is kept before the calls, and comparing it afterwards shows that no
            // call changed the file.
            string before = File.ReadAllText(farm);

            Assert.Empty(server.ListUserAlerts(Team, @"contoso\nobody", "nobody@contoso.com"));
            // No login, and an e-mail that matches no user.
            server.CreateUserAlert(Team, new UserAlertConstruct { UserEmail = "nobody@contoso.com", List = "Tasks", DeliveryChannel = "email" });
            server.UpdateUserAlert(Team, BobAlertID, new UserAlertConstruct { UserLogin = @"contoso\nobody", Title = "Renamed" });
            server.DeleteUserAlert(Team, BobAlertID, @"contoso\nobody", null);

            Assert.Equal(before, File.ReadAllText(farm));
        }

        private IEnumerable<string> SiteUrls(string contentDatabase)
        {
            // Single throws unless exactly one content database has that name.
            return XDocument.Load(farm).Descendants("ContentDatabase").Single(d => (string)d.Attribute("Name") == contentDatabase).Elements("Site").Select(s => (string)s.Attribute("Url"));
        }
    }
}
