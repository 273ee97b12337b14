/*
 * Builds an in-memory site collection with two users, a web, a list and two items, and appends
 * five audit entries at different scopes to its single log. It then passes the site and each scope
 * object to Utils and prints the rows of the four tables that come back.
 */
using System;
using System.Data;
using Microsoft.SharePoint;
using BRARERIX.SPAuditDemo;

namespace Example
{
    /// <summary>
    /// Fills a stand-in site collection with a sub-web, a list, two items and their audit entries,
    /// then prints the four tables that Utils builds from it.
    /// </summary>
    class Program
    {
        static void Main()
        {
            SPSite site = new SPSite();
            site.RootWeb.SiteUsers.Add(5, "Ann", "dom\\ann");
            site.RootWeb.SiteUsers.Add(7, "Bob", "dom\\bob");
            // The list url comes out as "projects/Lists/Tasks" and the items as
            // "projects/Lists/Tasks/1_.000" and "2_.000", while the root web sits at "".
            SPWeb web = new SPWeb(site, "projects");
            SPList list = new SPList(web, "Tasks");
            SPListItem first = new SPListItem(list, 1);
            SPListItem second = new SPListItem(list, 2);

            Write(site, "", SPAuditItemType.Web, 7, SPAuditEventType.View, "");
            Write(site, web.Url, SPAuditItemType.Web, 5, SPAuditEventType.Update, "");
            Write(site, list.Url, SPAuditItemType.List, 5, SPAuditEventType.View, "");
            Write(site, first.Url, SPAuditItemType.ListItem, 5, SPAuditEventType.CheckIn, "<Version><Major>2</Major><Minor>1</Minor></Version>");
            // User -1 was never added, so GetByID finds no user for this entry.
            Write(site, second.Url, SPAuditItemType.ListItem, -1, SPAuditEventType.Delete, "");

            Utils utils = new Utils();
            Print("Site collection", utils.getSiteCustomAuditTable(site, false));
            Print("List " + list.Url, utils.getListCustomAuditFilteredTable(site, list));
            Print("Item " + first.Url, utils.getItemCustomAuditFilteredTable(site, first));
            Print("Web " + web.Url, utils.getWebCustomAuditFilteredTable(site, web));
        }

        static void Write(SPSite site, String url, SPAuditItemType itemType, int userId, SPAuditEventType type, String data)
        {
            // Every entry lands in the same site log in call order, whatever its url, because the
            // root web's audit adds entries without filtering.
            site.Audit.WriteEntry(new SPAuditEntry { Occurred = DateTime.UtcNow, DocLocation = url, ItemType = itemType, UserId = userId, Event = type, EventData = data });
        }

        static void Print(String title, DataTable table)
        {
            Console.WriteLine(title + ":");
            foreach (DataRow row in table.Rows)
            {
                Console.WriteLine("  " + String.Join(" | ", row.ItemArray));
            }
        }
    }
}
