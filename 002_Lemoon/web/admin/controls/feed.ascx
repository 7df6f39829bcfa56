<%@ Control Language="C#" Inherits="Sysazo.Lemoon.Admin.Controls.Feed" %>
<lemoon:TextField ID="title" runat="server" Label="Feed title" />
<lemoon:TextField ID="description" runat="server" Label="Feed description" />
<admin:ContentField ID="image" runat="server" Label="Feed image" />
<lemoon:CheckBoxesField ID="feeds" runat="server" Label="Feeds" />
<lemoon:BooleanField ID="showfull" runat="server" Label="Show full content" />
<lemoon:RadioButtonsField ID="format" runat="server" Label="Format" />
