// Stand-in for SharePoint Server 2013's server object model: a user's alerts, kept as Alert
// elements under the user's element in the farm file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public enum SPAlertType { List, Item }

    public enum SPAlertDeliveryChannels { Email, Sms }

    public enum SPEventType { All, Add, Modify }

    public enum SPAlertFrequency { Immediate, Daily, Weekly }

    public enum SPAlertStatus { On }

    public class SPAlertCollection : IEnumerable<SPAlert>
    {
        private readonly XElement user;

        internal SPAlertCollection(XElement user)
        {
            this.user = user;
        }

        public SPAlert this[Guid idAlert] => new SPAlert(Find(idAlert), user);

        /// <summary>
        /// The new alert joins the user's alerts when its Update runs.
        /// </summary>
        public SPAlert Add()
        {
            return new SPAlert(new XElement("Alert", new XAttribute("ID", Guid.NewGuid())), user);
        }

        public void Delete(Guid idAlert)
        {
            Find(idAlert).Remove();
            Farm.Save(user);
        }

        public IEnumerator<SPAlert> GetEnumerator()
        {
            return user.Elements("Alert").Select(a => new SPAlert(a, user)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private XElement Find(Guid idAlert)
        {
            XElement alert = user.Elements("Alert").FirstOrDefault(a => (Guid)a.Attribute("ID") == idAlert);
            if (alert == null)
                throw new ArgumentException("The user has no alert with ID " + idAlert + ".");
            return alert;
        }
    }

    public class SPAlert
    {
        private readonly XElement alert;
        private readonly XElement user;

        internal SPAlert(XElement alert, XElement user)
        {
            this.alert = alert;
            this.user = user;
        }

        public SPAlertFrequency AlertFrequency
        {
            get { return Farm.Value<SPAlertFrequency>(alert, "AlertFrequency"); }
            set { alert.SetAttributeValue("AlertFrequency", value); }
        }

        public SPAlertType AlertType
        {
            get { return Farm.Value<SPAlertType>(alert, "AlertType"); }
            set { alert.SetAttributeValue("AlertType", value); }
        }

        /// <summary>
        /// Read-only here, while SharePoint's SPAlert lets callers set AlwaysNotify and Filter as
        /// well.
        /// </summary>
        public bool AlwaysNotify => (bool?)alert.Attribute("AlwaysNotify") ?? false;

        public SPAlertDeliveryChannels DeliveryChannels
        {
            get { return Farm.Value<SPAlertDeliveryChannels>(alert, "DeliveryChannels"); }
            set { alert.SetAttributeValue("DeliveryChannels", value); }
        }

        public SPEventType EventType
        {
            get { return Farm.Value<SPEventType>(alert, "EventType"); }
            set { alert.SetAttributeValue("EventType", value); }
        }

        public string Filter => Farm.Text(alert, "Filter");

        public Guid ID => (Guid)alert.Attribute("ID");

        public SPListItem Item
        {
            get { return alert.Attribute("ItemID") == null ? null : List.GetItemById(ItemID); }
            set { alert.SetAttributeValue("ItemID", Farm.Text(value.Element, "ID")); }
        }

        public int ItemID => (int?)alert.Attribute("ItemID") ?? 0;

        public SPList List
        {
            get
            {
                XElement list = user.Parent.Elements("List").FirstOrDefault(l => Farm.Text(l, "ID") == Farm.Text(alert, "ListID"));
                return list == null ? null : new SPList(list);
            }
            set { alert.SetAttributeValue("ListID", Farm.Text(value.Element, "ID")); }
        }

        public Guid ListID => (Guid?)alert.Attribute("ListID") ?? Guid.Empty;

        public SPAlertStatus Status => Farm.Value<SPAlertStatus>(alert, "Status");

        public string Title
        {
            get { return Farm.Text(alert, "Title"); }
            set { alert.SetAttributeValue("Title", value); }
        }

        public SPUser User => new SPUser(user);

        /// <summary>
        /// sendEmail is ignored in this stub; in SharePoint, true also sends the user a
        /// confirmation e-mail for the alert.
        /// </summary>
        public void Update(bool sendEmail)
        {
            if (alert.Parent == null)
                user.Add(alert);
            Farm.Save(user);
        }
    }
}
