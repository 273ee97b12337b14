/*
 * Checks that the four Utils tables pick the right audit entries for each scope, and that their
 * Version and User columns come from the event data and the site's users.
 */
using System;
using System.Data;
using System.Linq;
using Microsoft.SharePoint;
using BRARERIX.SPAuditDemo;
using Xunit;

public class UtilsTests
{
    const String Tagged = "<Version><Major>2</Major><Minor>1</Minor></Version>";

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with an empty log and only
    /// Ann (id 5).
    /// </summary>
    SPSite site = new SPSite();
    SPWeb web;
    SPList list;
    SPListItem item;
    Utils utils = new Utils();

    public UtilsTests()
    {
        site.RootWeb.SiteUsers.Add(5, "Ann", "dom\\ann");
        web = new SPWeb(site, "projects");
        list = new SPList(web, "Tasks");
        item = new SPListItem(list, 1);
    }

    /// <summary>
    /// Unset fields keep their defaults, so every entry is a View of a Site item.
    /// </summary>
    void Write(String url, int userId = 5, String data = "")
    {
        site.Audit.WriteEntry(new SPAuditEntry { DocLocation = url, UserId = userId, EventData = data });
    }

    /// <summary>
    /// Writes entries at indices 0 to 5 for the root, a list outside the web, the web, the list,
    /// item 1 and item 2.
    /// </summary>
    void WriteScopes()
    {
        Write("");
        Write("Lists/Docs");
        Write(web.Url);
        Write(list.Url);
        Write(item.Url, 5, Tagged);
        Write(new SPListItem(list, 2).Url);
    }

    static String[] Column(DataTable table, String name)
    {
        return table.Rows.Cast<DataRow>().Select(r => r[name] as String).ToArray();
    }

    [Fact]
    public void SiteTableHoldsEveryEntryInOrder()
    {
        WriteScopes();
        DataTable table = utils.getSiteCustomAuditTable(site, false);
        Assert.Equal(new[] { "", "Lists/Docs", "projects", "projects/Lists/Tasks", "projects/Lists/Tasks/1_.000", "projects/Lists/Tasks/2_.000" }, Column(table, "Doc_Location"));
        Assert.Equal(new[] { "Ann (dom\\ann)", "2.1", Tagged }, new[] { table.Rows[4]["User"], table.Rows[4]["Version"], table.Rows[4]["Event_Data"] });
    }

    [Fact]
    public void ListTableHoldsTheListAndItsItems()
    {
        WriteScopes();
        // Scope matching adds "/" before comparing prefixes, so the root, "Lists/Docs" and the
        // bare web drop out.
        Assert.Equal(new[] { "projects/Lists/Tasks", "projects/Lists/Tasks/1_.000", "projects/Lists/Tasks/2_.000" }, Column(utils.getListCustomAuditFilteredTable(site, list), "Doc_Location"));
    }

    [Fact]
    public void ItemTableHoldsOnlyTheItem()
    {
        WriteScopes();
        DataTable table = utils.getItemCustomAuditFilteredTable(site, item);
        Assert.Equal(new[] { "projects/Lists/Tasks/1_.000" }, Column(table, "Doc_Location"));
        Assert.Equal(new[] { "2.1" }, Column(table, "Version"));
    }

    [Fact]
    public void WebTableHoldsWhatLiesUnderTheWeb()
    {
        WriteScopes();
        // "Lists/Docs" lies under the root web but not under "projects", so it drops out.
        Assert.Equal(new[] { "projects", "projects/Lists/Tasks", "projects/Lists/Tasks/1_.000", "projects/Lists/Tasks/2_.000" }, Column(utils.getWebCustomAuditFilteredTable(site, web), "Doc_Location"));
    }

    [Fact]
    public void VersionIsReadFromTheEventData()
    {
        Write("", 5, Tagged);
        Write("", 5, "<Version><Major>0</Major><Minor>-1</Minor></Version>");
        Write("", 5, "<Title>Plan</Title>");
        Write("", 5, "<version>3</version>");
        // A zero major with a minus-one minor, or data with no Version tag, shows N/A, while a
        // lowercase tag comes back unchanged.
        Assert.Equal(new[] { "2.1", "N/A", "N/A", "<version>3</version>" }, Column(utils.getSiteCustomAuditTable(site, false), "Version"));
    }

    [Fact]
    public void UserShowsNameAndLoginWhenTheSiteKnowsIt()
    {
        Write("");
        Write("");
        Write("", -1);
        Write("", 9);
        // Ids with no user on the site show as their number.
        Assert.Equal(new[] { "Ann (dom\\ann)", "Ann (dom\\ann)", "-1", "9" }, Column(utils.getSiteCustomAuditTable(site, false), "User"));
    }
}
