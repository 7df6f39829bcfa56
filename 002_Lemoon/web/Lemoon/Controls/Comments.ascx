<%@ Control Language="C#" Inherits="Sysazo.Lemoon.Web.UI.UserControlBase" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="Sysazo.Core.Model" %>
<%@ Import Namespace="Sysazo.Core.Validation" %>
<%@ Import Namespace="Sysazo.Lemoon.Helpers" %>
<script runat="server">
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        Visible = Content.Commenting != Commenting.Disabled;
        add.Visible = Content.Commenting == Commenting.ReadWrite;
    }

    protected void post_Click(object sender, EventArgs e)
    {
        if (!Page.IsValid) return;
        var comment = new Comment
        {
            ContentID = Content.ID,
            LanguageID = Content.LanguageID,
            Name = string.IsNullOrEmpty(name.Value) ? null : name.Value,
            Email = string.IsNullOrEmpty(email.Value) ? null : email.Value,
            Url = string.IsNullOrEmpty(url.Value) ? null : url.Value,
            Body = body.Value
        };
        try
        {
            CommentService.Insert(comment);
        }
        catch (ValidationException ex)
        {
            errors.DataSource = ex.Errors.Select(x => x.ErrorMessage);
            errors.DataBind();
            return;
        }
        Response.Redirect(Content.Url() + "#comments");
    }
</script>
<div id="comments">
    <h2>Comments</h2>
    <% foreach (var comment in CommentService.GetByContent(Content.ID, Content.LanguageID, 0, 0, null).Where(x => x.Status == CommentStatus.Approved)) { %>
    <div class="comment">
        <%= GravatarHelper.Gravatar(comment.Email ?? string.Empty, 40) %>
        <p class="byline"><%: comment.Name ?? comment.CreatedBy.DisplayName %>, <%: comment.Created.ToText() %></p>
        <p><%: comment.Body %></p>
    </div>
    <% } %>
    <asp:PlaceHolder ID="add" runat="server">
        <h3><asp:Literal runat="server" Text="<%$ LemoonResources:AddComment %>" /></h3>
        <asp:BulletedList ID="errors" runat="server" CssClass="errors" />
        <lemoon:TextField ID="name" runat="server" Label="Name" />
        <lemoon:EmailField ID="email" runat="server" Label="Email" />
        <lemoon:UrlField ID="url" runat="server" Label="Website" />
        <lemoon:TextareaField ID="body" runat="server" Label="Comment" />
        <asp:Button ID="post" runat="server" Text="<%$ LemoonResources:AddComment %>" OnClick="post_Click" />
    </asp:PlaceHolder>
</div>
