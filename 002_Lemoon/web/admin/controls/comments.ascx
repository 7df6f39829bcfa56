<%@ Control Language="C#" Inherits="Sysazo.Lemoon.Admin.Controls.Comments" %>
<div id="comments" class="comments">
    <h2><%= String.IsNullOrEmpty(Title) ? "Comments" : Title %></h2>
    <div class="filter">
        <a id="all" runat="server">All</a> | <a id="pending" runat="server">Pending</a> | <a id="approved" runat="server">Approved</a> |
        <a id="rejected" runat="server">Rejected</a> | <a id="flagged" runat="server">Flagged</a>
        <span class="languages"> | <a id="currentLanguage" runat="server">This language</a> | <a id="allLanguages" runat="server">All languages</a></span>
        <asp:TextBox ID="phrase" runat="server" CssClass="text search" />
    </div>
    <ul class="list">
    <% foreach (var comment in Items) { %>
        <li class="comment <%= comment.Status.ToString().ToLower() %>">
            <div class="byline"><%= Byline(comment) %> (<%= comment.Status %>)</div>
            <% if (!String.IsNullOrEmpty(comment.Title)) { %><strong><%= HttpUtility.HtmlEncode(comment.Title) %></strong><% } %>
            <div class="body"><%: comment.Body %></div>
            <a href="<%= ResolveUrl("~/admin/comment/edit.aspx?id=" + comment.ContentID + "&cid=" + comment.ID) %>">Edit</a>
            <a href="<%= Page.ClientScript.GetPostBackClientHyperlink(this, "Approved-" + comment.ID) %>">Approve</a>
            <a href="<%= Page.ClientScript.GetPostBackClientHyperlink(this, "Rejected-" + comment.ID) %>">Reject</a>
            <a href="<%= Page.ClientScript.GetPostBackClientHyperlink(this, "Flagged-" + comment.ID) %>">Flag</a>
            <a href="<%= Page.ClientScript.GetPostBackClientHyperlink(this, comment.ID.ToString()) %>" onclick="return window.confirm('Delete this comment?');">Delete</a>
        </li>
    <% } %>
    </ul>
    <a id="addComment" runat="server" class="button"><span>Add comment</span></a>
</div>
