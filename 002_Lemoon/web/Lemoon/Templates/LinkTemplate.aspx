<%@ Page Language="C#" Inherits="Sysazo.Lemoon.Web.UI.PageBase`1[[Sysazo.Lemoon.Modules.CoreModule.Link, Sysazo.Lemoon]]" %>
<script runat="server">
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (string.IsNullOrEmpty(Content.Url))
        {
            throw new HttpException(404, "Not Found");
        }
        Response.Redirect(Content.Url, true);
    }
</script>
