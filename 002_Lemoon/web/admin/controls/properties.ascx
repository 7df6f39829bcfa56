<%@ Control Language="C#" Inherits="Sysazo.Lemoon.Admin.Controls.Properties" %>
<lemoon:TextField ID="slug" runat="server" Label="Slug" Description="The name of the item in its address" />
<lemoon:LabelField ID="createdby" runat="server" Label="Created by" Visible="false" />
<lemoon:DateTimeField ID="createdDate" runat="server" Label="Created" />
<lemoon:LabelField ID="modifiedby" runat="server" Label="Modified by" Visible="false" />
<lemoon:LabelField ID="modifieddate" runat="server" Label="Modified" Visible="false" />
<lemoon:RadioButtonsField ID="commenting" runat="server" Label="Commenting" Visible="false" />
<lemoon:SelectField ID="template" runat="server" Label="Template" Visible="false" />
