/*
 * Turns SharePoint audit entries into rows of a DataTable for display. SPCustomAuditEntry wraps
 * one SPAuditEntry, passing its fields through and holding derived text for the user and the
 * document version. SPCustomAuditEntryCollection.Add fills that derived text, then keeps the
 * entry. It resolves each user id once through an SPCustomUsersCache against the site's root web,
 * and it parses the version from the entry's event data. toDataTable then writes one row per kept
 * entry. Entries must go through Add before toDataTable, because the User and Version columns read
 * what Add sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;


namespace BRARERIX.SPAuditDemo
{
  public class SPCustomAuditEntry : IEnumerable
   {
     private String _Version;
     private String _UserId;
     private String _SiteTitle;
     private String _SiteUrl;
     private String _ItemTitle;
     private String _ItemUrl;

    /// <summary>
    /// Every pass-through property below reads this field, so it must be set before any of them is
    /// read.
    /// </summary>
    internal SPAuditEntry _SPAuditItem;

    public SPCustomAuditEntry(SPAuditEntry spa)
    {
        _SPAuditItem = spa;
    }

     public SPAuditEntry SPAudit
     {
         get { return _SPAuditItem; }
         set { _SPAuditItem = value; }
     }

    public DateTime Occurred  
    {
        // Converted to the local time zone of the machine running the code, so the same entry can
        // show different times on different servers.
        get {   return _SPAuditItem.Occurred.ToLocalTime(); }    
    }

    public String EventType  
    {
        get {  return _SPAuditItem.Event.ToString(); }    
    }
                                                              
    public String EventSource  
    {
        get {   return _SPAuditItem.EventSource.ToString(); }    
    }
    
    public Guid SiteId  
    {
       get {   return _SPAuditItem.SiteId; }    
    }
    
    public Guid ItemId  
    {
       get {   return _SPAuditItem.ItemId; }     
    }
    
    public String ItemType  
    {
       get {  return _SPAuditItem.ItemType.ToString(); }    
    }
    
    public String LocationType  
    {
        get {   return _SPAuditItem.LocationType.ToString(); }    
    }
    
    public String DocLocation  
    {
        get {   return _SPAuditItem.DocLocation; }     
    }
    
    public String EventData  
    {     
        get {   return _SPAuditItem.EventData; }    
    }
    
    public String EventName  
    {
        get {   return _SPAuditItem.EventName; }    
    }
    
    public String MachineIP  
    {
        get {   return _SPAuditItem.MachineIP; }
    }
    
    public String MachineName  
    {
         get {  return _SPAuditItem.MachineName; }    
    }
    
    public string SourceName  
    {
        get {   return _SPAuditItem.SourceName; }  
    }
    
    /// <summary>
    /// Set by SPCustomAuditEntryCollection.Add from the event data; null until then.
    /// </summary>
    public string Version
    {
        get { return _Version; }
        set { _Version = value; }
    }
    
    /// <summary>
    /// Holds display text, not the numeric id: "Name (Login)" when the site knows the user, otherwise
    /// the id as a string.
    /// </summary>
    public string UserId
    {
       get { return _UserId; }
        set { _UserId = value; }
    }
    
    public string SiteTitle
    {
        get { return _SiteTitle; }
        set { _SiteTitle = value; }
    }
    
     public string SiteUrl
    {
        get { return _SiteUrl; }
        set { _SiteUrl = value; }
    }
    
    public string ItemTitle
    {
        get { return _ItemTitle; }
        set { _ItemTitle = value; }
    }    

    public string ItemUrl
    {
        get { return _ItemUrl; }
        set { _ItemUrl = value; }
    }    


    public IEnumerator GetEnumerator()
    {
      throw new NotSupportedException();
    }
   }



  public class SPCustomAuditEntryCollection : ICollection
    {
      /// <summary>
      /// Used only to resolve user ids, through the site users of its root web.
      /// </summary>
      internal SPSite siteCollection;

      /// <summary>
      /// Entries in the order Add received them; toDataTable writes rows in this same order.
      /// </summary>
      internal List<SPCustomAuditEntry> lstAE = new List<SPCustomAuditEntry>();

      /// <summary>
      /// Each collection has its own cache, so user lookups aren't shared between collections, and
      /// every Utils method builds a new collection per call.
      /// </summary>
      private SPCustomUsersCache UsersCache = new SPCustomUsersCache();

      /// <summary>
      /// Builds the columns first, then one row per entry; Item_Id is stored as the GUID's string
      /// form and Occured holds local time.
      /// </summary>
      public System.Data.DataTable toDataTable()
      {


          System.Data.DataTable SPTable = new System.Data.DataTable();
          SPTable.Columns.Add("Occured", typeof(DateTime));
          SPTable.Columns.Add("User", typeof(String));
          SPTable.Columns.Add("Item_Type", typeof(String));
          SPTable.Columns.Add("Location_Type", typeof(String));

          SPTable.Columns.Add("Doc_Location", typeof(String));
          SPTable.Columns.Add("Version", typeof(String));

          SPTable.Columns.Add("Event_Name", typeof(String));

          SPTable.Columns.Add("Event_Type", typeof(String));
          SPTable.Columns.Add("Event_Source", typeof(String));

          SPTable.Columns.Add("Event_Data", typeof(String));
          SPTable.Columns.Add("Item_Id", typeof(String));


          try
          {
              foreach (SPCustomAuditEntry SPCAE in lstAE)
              {
                  System.Data.DataRow dr = SPTable.Rows.Add();
                  dr["Occured"] = SPCAE.Occurred;
                  dr["User"] = SPCAE.UserId;
                  dr["Item_Type"] = SPCAE.ItemType;
                  dr["Location_Type"] = SPCAE.LocationType;

                  dr["Event_Type"] = SPCAE.EventType;
                  dr["Event_Source"] = SPCAE.EventSource;


                  dr["Event_Data"] = SPCAE.EventData;
                  dr["Doc_Location"] = SPCAE.DocLocation;
                  dr["Version"] = SPCAE.Version;

                  dr["Event_Name"] = SPCAE.EventName;
                  
                  dr["Item_Id"] = SPCAE.ItemId.ToString();
              }
          }
          catch
          {
              // On any failure while filling, rows already added are removed, so the caller gets
              // the full set of columns with no rows rather than a partial list.
              SPTable.Clear();
          }

          return SPTable;
      }

      public void CopyTo(Array array, int index)
      {
          throw new NotSupportedException();
      }

      public int Count
      {
          get { throw new NotSupportedException(); }
      }

      public bool IsSynchronized
      {
          get { throw new NotSupportedException(); }
      }

      public object SyncRoot
      {
          get { throw new NotSupportedException(); }
      }

      public IEnumerator GetEnumerator()
      {
          throw new NotSupportedException();
      }

      public SPCustomAuditEntryCollection(SPSite AuditSite)
      {
          siteCollection = AuditSite;
      }

      public void Add(SPCustomAuditEntry CustomAuditEntry)
      {
          // Ids of zero or below are never looked up or cached, so such entries always fall to the
          // bare-id branch below.
          if (CustomAuditEntry._SPAuditItem.UserId > 0 && !UsersCache.localCache.ContainsKey(CustomAuditEntry._SPAuditItem.UserId))
          {
              // GetByID is called only on a cache miss, limiting site lookups to one per
              // distinct user id; a user the site doesn't know is cached as null.
              UsersCache.AddUser(CustomAuditEntry._SPAuditItem.UserId, siteCollection.RootWeb.SiteUsers.GetByID(CustomAuditEntry._SPAuditItem.UserId));
          }

          // The user is looked up before this check, so every entry of a user the site knows,
          // the first included, shows the name; the others show the bare id.
          Boolean BoolExist = UsersCache.findUser(CustomAuditEntry._SPAuditItem.UserId) != null ;
         
          if (BoolExist)
          {
               // A cached user named N with login L yields the text "N (L)".
               CustomAuditEntry.UserId = UsersCache.findUser(CustomAuditEntry._SPAuditItem.UserId).Name + " (" + UsersCache.findUser(CustomAuditEntry._SPAuditItem.UserId).LoginName + ")";

          }
          else
          {
              CustomAuditEntry.UserId = CustomAuditEntry._SPAuditItem.UserId.ToString();
          }

          // Version is derived here, before the entry joins the list, because toDataTable only
          // reads the stored text.
          CustomAuditEntry.Version = ParseVersionNumber(CustomAuditEntry._SPAuditItem.EventData);

          lstAE.Add(CustomAuditEntry);

      }

      /// <summary>
      /// Reads the first &lt;Major&gt; and &lt;Minor&gt; tag values and joins them with a dot.
      /// Example:
      /// "&lt;Version&gt;&lt;Major&gt;2&lt;/Major&gt;&lt;Minor&gt;1&lt;/Minor&gt;&lt;/Version&gt;"
      /// puts majorIndexStart just after "&lt;Major&gt;" with a length of 1, giving "2.1".
      /// </summary>
      protected string ParseVersionNumber(string versionString)
      {
          
          try
          {
              // The word check ignores case, but the tag searches below are case-sensitive. A null
              // string throws here and the catch returns null.
              if (versionString.ToLower().Contains("version"))
              {
                  // extract the major version
                  int majorIndexStart = versionString.IndexOf("<Major>") + "<Major>".Length;
                  int majorIndex = versionString.IndexOf("</Major>");
                  int majorLength = majorIndex - majorIndexStart;

                  // extract the minor version
                  int minorIndexStart = versionString.IndexOf("<Minor>") + "<Minor>".Length;
                  int minorIndex =  versionString.IndexOf("</Minor>");
                  int minorLength = minorIndex - minorIndexStart;

                string majorVersion = versionString.Substring(majorIndexStart, majorLength);
                string minorVersion = versionString.Substring(minorIndexStart, minorLength);

                // Major 0 with minor -1 is shown as N/A, the same text used when the data holds no
                // version.
                if (majorVersion == "0" && minorVersion == "-1") return "N/A";

                return majorVersion + "." + minorVersion;
              }

              return "N/A";
          }
          catch
          {
              // When a tag pair is absent, IndexOf gives -1, so the start is 6 and the length -7;
              // Substring throws and the raw event data is returned unchanged.
              return versionString;
          }
      }



    }                      

  /// <summary>
  /// Maps audit user ids to the SPUser objects found for them, so each id is resolved against the
  /// site once per collection.
  /// </summary>
  class SPCustomUsersCache
  {
      internal Dictionary<int, SPUser> localCache = new Dictionary<int, SPUser>();

      public void AddUser(int UserId, SPUser User)
      {
          try
          {
              // A duplicate id makes Dictionary.Add throw ArgumentException, which is swallowed,
              // so the first value stored for an id is kept.
              localCache.Add(UserId, User); 
          }
          catch{}
      }

      public SPUser findUser(int UserId)
      {

          try
          {
              SPUser User = null;
              // On a miss TryGetValue sets User to null, so callers test for null rather than
              // catching.
              localCache.TryGetValue(UserId, out User);
              return User;
          }
          catch
          {
              return null;
          }
      }                          
      

  }

}
