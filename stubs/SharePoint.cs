// Stand-in for SharePoint's server object model, which no registry serves and whose server can't run
// here: a site collection held in memory, with its users and one audit log, and only the members that
// the library calls plus the few that a caller needs to fill a site.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public enum SPAuditEventType { View, Update, Delete, CheckIn, CheckOut }

    public enum SPAuditEventSource { SharePoint, ObjectModel }

    public enum SPAuditItemType { Site, Web, List, ListItem, Document }

    public enum SPAuditLocationType { Url, ClientLocation }

    /// <summary>
    /// A site collection: its users, its audit log in the order written, and its root web at url "".
    /// </summary>
    public class SPSite
    {
        internal SPUserCollection Users = new SPUserCollection();
        internal List<SPAuditEntry> Log = new List<SPAuditEntry>();

        public SPSite()
        {
            RootWeb = new SPWeb(this, "");
        }

        public SPWeb RootWeb { get; private set; }

        public SPAudit Audit
        {
            get { return RootWeb.Audit; }
        }
    }

    /// <summary>
    /// A web at a url within its site collection, such as "projects".
    /// </summary>
    public class SPWeb
    {
        internal SPSite Site;

        public SPWeb(SPSite site, String url)
        {
            Site = site;
            Url = url;
        }

        public String Url { get; private set; }

        public SPUserCollection SiteUsers
        {
            get { return Site.Users; }
        }

        /// <summary>
        /// The site's audit log, as far as it lies at or under this web's url.
        /// </summary>
        public SPAudit Audit
        {
            get { return new SPAudit(Site, Url); }
        }
    }

    /// <summary>
    /// A list of a web, at the web's url followed by "Lists/" and the title.
    /// </summary>
    public class SPList
    {
        public SPList(SPWeb web, String title)
        {
            Url = (web.Url + "/Lists/" + title).TrimStart('/');
        }

        public String Url { get; private set; }
    }

    /// <summary>
    /// An item of a list, at the list's url followed by "/{id}_.000".
    /// </summary>
    public class SPListItem
    {
        public SPListItem(SPList list, int id)
        {
            Url = list.Url + "/" + id + "_.000";
        }

        public String Url { get; private set; }
    }

    public class SPUser
    {
        public String Name { get; set; }

        public String LoginName { get; set; }
    }

    public class SPUserCollection
    {
        private Dictionary<int, SPUser> users = new Dictionary<int, SPUser>();

        public void Add(int id, String name, String loginName)
        {
            users[id] = new SPUser { Name = name, LoginName = loginName };
        }

        /// <summary>
        /// Returns null when the site has no user with that id.
        /// </summary>
        public SPUser GetByID(int id)
        {
            SPUser user;
            users.TryGetValue(id, out user);
            return user;
        }
    }

    /// <summary>
    /// One entry of the audit log; DocLocation is the url of what it was about.
    /// </summary>
    public class SPAuditEntry
    {
        public DateTime Occurred { get; set; }
        public SPAuditEventType Event { get; set; }
        public SPAuditEventSource EventSource { get; set; }
        public Guid SiteId { get; set; }
        public Guid ItemId { get; set; }
        public SPAuditItemType ItemType { get; set; }
        public SPAuditLocationType LocationType { get; set; }
        public String DocLocation { get; set; }
        public String EventData { get; set; }
        public String EventName { get; set; }
        public String MachineIP { get; set; }
        public String MachineName { get; set; }
        public String SourceName { get; set; }
        public int UserId { get; set; }
    }

    public class SPAuditEntryCollection : List<SPAuditEntry>
    {
        internal SPAuditEntryCollection(IEnumerable<SPAuditEntry> entries) : base(entries) { }
    }

    /// <summary>
    /// Restricts a query to the entries of one list and what lies under it, or of one list item.
    /// </summary>
    public class SPAuditQuery
    {
        internal String Url = "";
        internal Boolean Exact;

        public SPAuditQuery(SPSite site) { }

        public void RestrictToList(SPList list)
        {
            Url = list.Url;
            Exact = false;
        }

        public void RestrictToListItem(SPListItem item)
        {
            Url = item.Url;
            Exact = true;
        }
    }

    /// <summary>
    /// The site's audit log seen from one url: the entries whose DocLocation is that url or lies under it.
    /// </summary>
    public class SPAudit
    {
        private SPSite site;
        private String url;

        internal SPAudit(SPSite site, String url)
        {
            this.site = site;
            this.url = url;
        }

        /// <summary>
        /// Adds an entry to the site's log.
        /// </summary>
        public void WriteEntry(SPAuditEntry entry)
        {
            site.Log.Add(entry);
        }

        public SPAuditEntryCollection GetEntries()
        {
            return GetEntries(new SPAuditQuery(site));
        }

        public SPAuditEntryCollection GetEntries(SPAuditQuery query)
        {
            return new SPAuditEntryCollection(site.Log.FindAll(e => Under(e.DocLocation, url)
                && (query.Exact ? e.DocLocation == query.Url : Under(e.DocLocation, query.Url))));
        }

        private static Boolean Under(String location, String scope)
        {
            return scope == "" || (location + "/").StartsWith(scope + "/");
        }
    }
}

namespace Microsoft.SharePoint.Workflow
{
    // Only so that the library's "using Microsoft.SharePoint.Workflow;" compiles: it uses nothing of it.
    internal class Placeholder { }
}
