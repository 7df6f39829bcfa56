<%@ Control Language="C#" Inherits="Sysazo.Lemoon.Admin._Content._Edit.Default" %>
<asp:PlaceHolder ID="ph" runat="server" />
