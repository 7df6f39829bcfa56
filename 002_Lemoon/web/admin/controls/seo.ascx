<%@ Control Language="C#" Inherits="Sysazo.Lemoon.Admin.Controls.SEO" %>
<lemoon:TextField ID="metakeywords" runat="server" Label="Meta keywords" />
<lemoon:TextareaField ID="metadescription" runat="server" Label="Meta description" />
<lemoon:SelectDoubleField ID="prio" runat="server" Label="Sitemap priority" />
<lemoon:SelectField ID="changefreq" runat="server" Label="Change frequency" />
