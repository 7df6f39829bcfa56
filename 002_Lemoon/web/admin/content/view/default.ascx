<%@ Control Language="C#" Inherits="Sysazo.Lemoon.Admin._Content._View.Default" %>
<%@ Register TagPrefix="uc" TagName="Comments" Src="~/admin/controls/comments.ascx" %>
<admin:Anchor ID="back" runat="server" CssClass="back" Visible="false" />
<div class="fields"><asp:Literal ID="fields" runat="server" /></div>
<%-- here, not on the view page: the comments are of the item viewed, which the page may be without --%>
<uc:Comments runat="server" />
