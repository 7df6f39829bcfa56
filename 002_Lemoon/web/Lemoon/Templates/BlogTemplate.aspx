<%@ Page Language="C#" MasterPageFile="~/Lemoon/MasterPages/Default.master" Inherits="Sysazo.Lemoon.Web.UI.PageBase`1[[Sysazo.Lemoon.Modules.BlogModule.Blog, Sysazo.Lemoon]]" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="System.Globalization" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="Sysazo.Core.Helpers" %>
<%@ Import Namespace="Sysazo.Core.Search" %>
<%@ Import Namespace="Sysazo.Lemoon.Helpers" %>
<%@ Import Namespace="Sysazo.Lemoon.Modules.BlogModule" %>
<script runat="server">
    // The blog's entries, newest first; only those of one tag (?tag=) or of one month (?month=yyyy-MM) when asked.
    protected IList<Sysazo.Core.Model.Content> Entries()
    {
        var query = new ContentQuery { ParentID = Content.ID, MinDepth = 1, MaxDepth = 1 };
        query.OrderBy.Add(new SortItem("Created", "DESC"));
        if (!string.IsNullOrEmpty(Request.QueryString["tag"]))
        {
            query.Tags.Add(Request.QueryString["tag"]);
        }
        DateTime month;
        if (DateTime.TryParseExact(Request.QueryString["month"], "yyyy-MM", CultureInfo.InvariantCulture, DateTimeStyles.None, out month))
        {
            query.FromDate = month;
            query.ToDate = month.AddMonths(1).AddTicks(-1);
        }
        return ContentService.Search(query);
    }

    // The number of entries of each month, newest month first.
    protected IEnumerable<KeyValuePair<DateTime, int>> Archive()
    {
        var archive = ContentService.GetArchive(new ContentQuery { ParentID = Content.ID, MinDepth = 1, MaxDepth = 1 });
        return archive.GroupBy(x => new DateTime(x.Key.Year, x.Key.Month, 1)).OrderByDescending(x => x.Key)
            .Select(x => new KeyValuePair<DateTime, int>(x.Key, x.Sum(y => y.Value)));
    }
</script>
<asp:Content ContentPlaceHolderID="content" runat="server">
    <h1><%: Content.Title %></h1>
    <p class="tagline"><%: Content.TagLine %></p>
    <asp:Literal runat="server" Text="<%$ Content:Body %>" />
    <% foreach (BlogEntry entry in Entries()) { %>
    <div class="entry">
        <h2><a href="<%: entry.Url() %>"><%: entry.Title %></a></h2>
        <p class="byline"><%: entry.CreatedBy.DisplayName %>, <%: entry.Created.ToText() %></p>
        <%= HtmlHelper.HasMore(entry.Body) ? HtmlHelper.Less(entry.Body) : entry.Body %>
    </div>
    <% } %>
    <h3>Archive</h3>
    <ul class="archive">
        <% foreach (var month in Archive()) { %>
        <li><a href="?month=<%: month.Key.ToString("yyyy-MM", CultureInfo.InvariantCulture) %>"><%: month.Key.ToString("MMMM yyyy") %></a> (<%: month.Value %>)</li>
        <% } %>
    </ul>
    <h3>Tags</h3>
    <ul class="tags">
        <% foreach (var tag in TagService.GetTopTags(Content.ID, Content.LanguageID, null, 30)) { %>
        <li><a href="?tag=<%: HttpUtility.UrlEncode(tag.Name) %>"<%= tag.Size > 0 ? " style=\"font-size:" + tag.Size + "px\"" : "" %>><%: tag.Name %></a></li>
        <% } %>
    </ul>
</asp:Content>
