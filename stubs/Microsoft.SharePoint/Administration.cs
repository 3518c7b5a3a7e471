// Stand-in for SharePoint Server 2013's server object model: web applications, their content
// databases and the backup and restore of site collections, on the farm file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPWebApplication
    {
        private readonly XElement application;

        private SPWebApplication(XElement application)
        {
            this.application = application;
        }

        public SPSiteCollection Sites => new SPSiteCollection(application);

        public SPContentDatabaseCollection ContentDatabases
        {
            get
            {
                SPContentDatabaseCollection databases = new SPContentDatabaseCollection();
                databases.AddRange(application.Elements("ContentDatabase").Select(d => new SPContentDatabase(d)));
                return databases;
            }
        }

        /// <summary>
        /// Matches the web application by scheme, host and port.
        /// </summary>
        public static SPWebApplication Lookup(Uri requestUri)
        {
            XElement application = Farm.Load().Elements("WebApplication").FirstOrDefault(a => Uri.Compare(new Uri(Farm.Text(a, "Url")), requestUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0);
            if (application == null)
                throw new FileNotFoundException("There is no web application at " + requestUri + ".");
            return new SPWebApplication(application);
        }
    }

    public class SPContentDatabaseCollection : List<SPContentDatabase>
    {
    }

    public class SPContentDatabase
    {
        private readonly XElement database;

        internal SPContentDatabase(XElement database)
        {
            this.database = database;
        }

        public string Name => Farm.Text(database, "Name");

        public SPSiteCollection Sites => new SPSiteCollection(database);
    }

    /// <summary>
    /// The site collections of a web application or of one of its content databases.
    /// </summary>
    public class SPSiteCollection
    {
        private readonly XElement container;

        internal SPSiteCollection(XElement container)
        {
            this.container = container;
        }

        public void Backup(string siteUrl, string filename, bool overwrite)
        {
            XElement site = Farm.FindSite(container, siteUrl);
            if (!overwrite && File.Exists(filename))
                throw new IOException("The backup file " + filename + " already exists.");
            site.Save(filename);
        }

        /// <summary>
        /// Stores the backed-up site collection at siteUrl in this content database.
        /// </summary>
        public void Restore(string siteUrl, string filename, bool overwrite)
        {
            XElement site = XElement.Load(filename);
            site.SetAttributeValue("Url", siteUrl);
            site.SetAttributeValue("ID", Guid.NewGuid());
            XElement existing = container.Parent.Elements("ContentDatabase").Elements("Site").FirstOrDefault(s => Farm.SameUrl(Farm.Text(s, "Url"), siteUrl));
            if (existing != null)
            {
                if (!overwrite)
                    throw new InvalidOperationException("A site collection already stands at " + siteUrl + ".");
                existing.Remove();
            }
            container.Add(site);
            Farm.Save(container);
        }
    }
}
