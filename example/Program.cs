/*
 * Hosts the SharePoint Server 2013 plug-in from the command line: Main creates one
 * SharePointServer2013, picks a single interface call from the first argument and passes the
 * remaining arguments to it by position. Alert changes get a UserAlertConstruct that ReadConstruct
 * fills by reflection, and list results go to Print. Main returns 0 after a completed call or
 * after printing usage for an unknown verb, and 1 after any exception.
 */
using System;
using System.Collections;
using System.Reflection;

namespace BelveNex.Plugins.SharePoint.Server2013.Example
{
    /// <summary>
    /// Does the host program's part: creates the plug-in and maps the command line to one call.
    /// </summary>
    public static class Program
    {
        private const string Usage =
@"audit <siteURL>
backup <siteURL> <backupFile>
restore <siteURL> <restoreURL> <backupFile> <contentDatabase> <overwrite: true|false>
alerts <siteURL> <userLogin> <userEmail>
create-alert <siteURL> Name=value ...      (Name: a property of UserAlertConstruct)
delete-alert <siteURL> <alertID> <userLogin> <userEmail>
update-alert <siteURL> <alertID> Name=value ...";

        public static int Main(string[] args)
        {
            ISharePointServer server = new SharePointServer2013();
            try
            {
                // No arguments give the empty string, which falls to default, so the usage text
                // goes to standard output and Main still returns 0.
                switch (args.Length > 0 ? args[0] : "")
                {
                    case "audit":
                        Print(server.ListSiteAuditLogs(args[1]));
                        break;
                    case "backup":
                        server.BackupSite(args[1], args[2]);
                        break;
                    case "restore":
                        // bool.Parse accepts only true or false, in any letter case; any other
                        // word throws FormatException, which the general handler reports with exit
                        // code 1.
                        server.RestoreSite(args[1], args[2], args[3], args[4], bool.Parse(args[5]));
                        break;
                    case "alerts":
                        Print(server.ListUserAlerts(args[1], args[2], args[3]));
                        break;
                    case "create-alert":
                        server.CreateUserAlert(args[1], ReadConstruct(args, 2));
                        break;
                    case "delete-alert":
                        server.DeleteUserAlert(args[1], args[2], args[3], args[4]);
                        break;
                    case "update-alert":
                        server.UpdateUserAlert(args[1], args[2], ReadConstruct(args, 3));
                        break;
                    default:
                        Console.WriteLine(Usage);
                        break;
                }
            }
            catch (IndexOutOfRangeException)
            {
                // A missing positional argument ends here, as when "backup <siteURL>" reads
                // args[2].
                Console.Error.WriteLine(Usage);
                return 1;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception.Message);
                return 1;
            }
            return 0;
        }

        private static UserAlertConstruct ReadConstruct(string[] args, int first)
        {
            UserAlertConstruct userAlertConstruct = new UserAlertConstruct();
            for (int i = first; i < args.Length; i++)
            {
                // Splitting at the first '=' keeps any later ones in the value, so "Title=a=b"
                // sets Title to "a=b". An argument with no '=' has no pair[1] and ends in the
                // usage text, and an unknown name makes GetProperty return null.
                string[] pair = args[i].Split('=', 2);
                typeof(UserAlertConstruct).GetProperty(pair[0]).SetValue(userAlertConstruct, pair[1]);
            }
            return userAlertConstruct;
        }

        private static void Print(IEnumerable items)
        {
            foreach (object item in items)
            {
                // Writes every public property of the item as "Name: value", then a blank line
                // between items.
                foreach (PropertyInfo property in item.GetType().GetProperties())
                    Console.WriteLine(property.Name + ": " + property.GetValue(item));
                Console.WriteLine();
            }
        }
    }
}
