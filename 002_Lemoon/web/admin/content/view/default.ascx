<%@ Control Language="C#" Inherits="Sysazo.Lemoon.Admin._Content._View.Default" %>
<admin:Anchor ID="back" runat="server" CssClass="back" Visible="false" />
<div class="fields"><asp:Literal ID="fields" runat="server" /></div>
