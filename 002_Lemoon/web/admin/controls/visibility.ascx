<%@ Control Language="C#" Inherits="Sysazo.Lemoon.Admin.Controls.Visibility" %>
<lemoon:BooleanField ID="visible" runat="server" Label="Published" Value="true" />
<lemoon:DateTimeField ID="from" runat="server" Label="Published from" Visible="false" />
<lemoon:DateTimeField ID="to" runat="server" Label="Published to" Visible="false" />
<lemoon:RadioButtonsField ID="showinmenu" runat="server" Label="Display in menu" Visible="false" />
<lemoon:RadioButtonsField ID="searchable" runat="server" Label="Searchable" />
