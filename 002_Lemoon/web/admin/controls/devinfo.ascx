<%@ Control Language="C#" Inherits="Sysazo.Lemoon.Admin.Controls.DevInfo" %>
<div class="devinfo"><asp:Literal ID="info" runat="server" /></div>
