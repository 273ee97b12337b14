/*
 * Builds audit tables at four scopes: the whole site collection, one list, one list item, or one
 * web. Each method fetches the matching audit entries and passes every one through
 * SPCustomAuditEntryCollection.Add so user names and versions are filled. It then returns
 * toDataTable's result, which has all columns but no rows if filling fails.
 */
using System;
using System.Data;

using System.Windows.Forms;
using Microsoft.SharePoint;


namespace BRARERIX.SPAuditDemo
{
    public class Utils
    {
        public DataTable getSiteCustomAuditTable(SPSite site, Boolean history)
        {

            //Get the audit logs for the site collection.
            SPAuditQuery query = new SPAuditQuery(site);
            // A query with no restriction returns entries for the whole site collection.
            SPAuditEntryCollection AECollection = site.Audit.GetEntries(query);


            SPCustomAuditEntryCollection SPEventTable = new SPCustomAuditEntryCollection(site);
           
            foreach (SPAuditEntry AECollectionItem in AECollection)
            {
                SPEventTable.Add(new SPCustomAuditEntry(AECollectionItem));
            }

            return SPEventTable.toDataTable();
        }


        public DataTable getListCustomAuditFilteredTable(SPSite site, SPList list)
        {

            //Get the audit logs for a list.
            SPAuditQuery query = new SPAuditQuery(site);

            // Limits the same site-wide query to events on this list.
            query.RestrictToList(list);
            SPAuditEntryCollection AECollection = site.Audit.GetEntries(query);
            
            SPCustomAuditEntryCollection SPEventTable = new SPCustomAuditEntryCollection(site);
        
            foreach (SPAuditEntry AECollectionItem in AECollection)
            {
                SPEventTable.Add(new SPCustomAuditEntry(AECollectionItem));
            }
     
            return SPEventTable.toDataTable();
        }



        public DataTable getItemCustomAuditFilteredTable(SPSite site, SPListItem item)
        {

            //Get the audit logs for a list item.
            SPAuditQuery query = new SPAuditQuery(site);

            // Limits the query to events on this single item.
            query.RestrictToListItem(item);
            SPAuditEntryCollection AECollection = site.Audit.GetEntries(query);
            
            SPCustomAuditEntryCollection SPEventTable = new SPCustomAuditEntryCollection(site);
        
            foreach (SPAuditEntry AECollectionItem in AECollection)
            {
                SPEventTable.Add(new SPCustomAuditEntry(AECollectionItem));
            }
     
            return SPEventTable.toDataTable();
        }

        public DataTable getWebCustomAuditFilteredTable(SPSite site, SPWeb web)
        {
            //Get the audit logs for a web.
            SPAuditEntryCollection AECollection = web.Audit.GetEntries();
            // The web's own audit is read without a query, but user ids are still resolved through
            // the site passed in, against its root web.
            SPCustomAuditEntryCollection SPEventTable = new SPCustomAuditEntryCollection(site);
            foreach (SPAuditEntry AECollectionItem in AECollection)
            {
                SPEventTable.Add(new SPCustomAuditEntry(AECollectionItem));
            }
     
            return SPEventTable.toDataTable();
        }




    }

}
