// Stand-in for SharePoint Server 2013's server object model: site collections, webs, users, lists
// and the audit log, each wrapping its element of the farm file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public enum SPAuditEventType { View, Update, Delete }

    public enum SPAuditEventSource { SharePoint, ObjectModel }

    public enum SPAuditItemType { Document, ListItem }

    public enum SPAuditLocationType { Url }

    /// <summary>
    /// There are no identities here, so elevated code simply runs.
    /// </summary>
    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            // Runs the delegate as the current caller; SharePoint runs it under the application
            // pool's account instead.
            secureCode();
        }
    }

    public class SPSite : IDisposable
    {
        private readonly XElement site;

        public SPSite(string requestUrl)
        {
            site = Farm.FindSite(Farm.Load(), requestUrl);
        }

        public SPAudit Audit => new SPAudit(site);

        public SPWeb OpenWeb()
        {
            return new SPWeb(site);
        }

        /// <summary>
        /// Empty in this stub, as is SPWeb.Dispose; SharePoint's releases the object's unmanaged
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SPAudit
    {
        private readonly XElement site;

        internal SPAudit(XElement site)
        {
            this.site = site;
        }

        public SPAuditEntryCollection GetEntries()
        {
            SPAuditEntryCollection entries = new SPAuditEntryCollection();
            entries.AddRange(site.Elements("AuditEntry").Select(e => new SPAuditEntry(e)));
            return entries;
        }
    }

    public class SPAuditEntryCollection : List<SPAuditEntry>
    {
    }

    public class SPAuditEntry
    {
        private readonly XElement entry;

        internal SPAuditEntry(XElement entry)
        {
            this.entry = entry;
        }

        public string DocLocation => Farm.Text(entry, "DocLocation");
        public SPAuditEventType Event => Farm.Value<SPAuditEventType>(entry, "Event");
        public string EventData => Farm.Text(entry, "EventData");
        public string EventName => Farm.Text(entry, "EventName");
        public SPAuditEventSource EventSource => Farm.Value<SPAuditEventSource>(entry, "EventSource");
        public Guid ItemId => (Guid)entry.Attribute("ItemId");
        public SPAuditItemType ItemType => Farm.Value<SPAuditItemType>(entry, "ItemType");
        public SPAuditLocationType LocationType => Farm.Value<SPAuditLocationType>(entry, "LocationType");
        public string MachineIP => Farm.Text(entry, "MachineIP");
        public string MachineName => Farm.Text(entry, "MachineName");
        public DateTime Occurred => (DateTime)entry.Attribute("Occurred");
        public Guid SiteId => (Guid)entry.Parent.Attribute("ID");
        public string SourceName => Farm.Text(entry, "SourceName");
        public int UserId => (int)entry.Attribute("UserId");
    }

    public class SPWeb : IDisposable
    {
        private readonly XElement site;

        internal SPWeb(XElement site)
        {
            this.site = site;
        }

        public SPUserCollection SiteUsers => new SPUserCollection(site);

        public SPListCollection Lists => new SPListCollection(site);

        public void Dispose()
        {
        }
    }

    public class SPUserCollection
    {
        private readonly XElement site;

        internal SPUserCollection(XElement site)
        {
            this.site = site;
        }

        public SPUser this[string loginName] => Find("Login", loginName);

        public SPUser GetByEmail(string emailAddress)
        {
            return Find("Email", emailAddress);
        }

        /// <summary>
        /// A login or e-mail that matches no user gives null in this stub, while SharePoint's
        /// indexer and GetByEmail throw SPException.
        /// </summary>
        private SPUser Find(string attribute, string value)
        {
            XElement user = site.Elements("User").FirstOrDefault(u => string.Equals(Farm.Text(u, attribute), value, StringComparison.OrdinalIgnoreCase));
            return user == null ? null : new SPUser(user);
        }
    }

    public class SPUser
    {
        private readonly XElement user;

        internal SPUser(XElement user)
        {
            this.user = user;
        }

        public string Name => Farm.Text(user, "Name");

        public SPAlertCollection Alerts => new SPAlertCollection(user);
    }

    public class SPListCollection
    {
        private readonly XElement site;

        internal SPListCollection(XElement site)
        {
            this.site = site;
        }

        public SPList this[string listName]
        {
            get
            {
                XElement list = site.Elements("List").FirstOrDefault(l => Farm.Text(l, "Title") == listName);
                if (list == null)
                    throw new ArgumentException("There is no list titled " + listName + ".");
                return new SPList(list);
            }
        }
    }

    public class SPList
    {
        internal readonly XElement Element;

        internal SPList(XElement list)
        {
            Element = list;
        }

        public string Title => Farm.Text(Element, "Title");

        public SPListItem GetItemById(int id)
        {
            XElement item = Element.Elements("Item").FirstOrDefault(i => (int)i.Attribute("ID") == id);
            if (item == null)
                throw new ArgumentException("There is no item with ID " + id + " in " + Title + ".");
            return new SPListItem(item);
        }
    }

    public class SPListItem
    {
        internal readonly XElement Element;

        internal SPListItem(XElement item)
        {
            Element = item;
        }

        public string Title => Farm.Text(Element, "Title");
    }
}
