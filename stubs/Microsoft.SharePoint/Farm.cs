// Stand-in for SharePoint Server 2013's server object model: only what the plug-in calls, run on
// a farm kept in the XML file that the environment variable SHAREPOINT_FARM names.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The farm file. Every SPSite and SPWebApplication.Lookup reads it afresh, and a save writes
    /// back the whole document that the element was read with.
    /// </summary>
    internal static class Farm
    {
        public static XElement Load()
        {
            return XDocument.Load(FilePath()).Root;
        }

        public static void Save(XElement element)
        {
            element.Document.Save(FilePath());
        }

        public static XElement FindSite(XElement container, string url)
        {
            XElement site = container.Descendants("Site").FirstOrDefault(s => SameUrl(Text(s, "Url"), url));
            if (site == null)
                throw new FileNotFoundException("There is no site collection at " + url + ".");
            return site;
        }

        public static bool SameUrl(string url, string otherUrl)
        {
            return string.Equals(url.TrimEnd('/'), otherUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
        }

        public static string Text(XElement element, string name)
        {
            return (string)element.Attribute(name) ?? "";
        }

        public static T Value<T>(XElement element, string name) where T : struct
        {
            T value;
            Enum.TryParse<T>(Text(element, name), out value);
            return value;
        }

        private static string FilePath()
        {
            string path = Environment.GetEnvironmentVariable("SHAREPOINT_FARM");
            if (string.IsNullOrEmpty(path))
                throw new InvalidOperationException("SHAREPOINT_FARM does not name the farm's XML file.");
            return path;
        }
    }
}
