/*
 * Builds the admin markup for one file thumbnail as an HTML string. Thumbnail uses an
 * HtmlTextWriter over a StringBuilder to write nested divs. These are an outer thumb box, a
 * bordered area with a thumbnail image optionally wrapped in a link, a data line with image
 * dimensions and file size, an optional tool bar, and an optional name line. The boolean flags
 * choose which parts appear. Each optional opening tag is closed under the same condition, so the
 * nesting stays balanced whatever the flags are.
 */
namespace Sysazo.Lemoon.Web.UI.Admin
{
    using System.IO;
    using System.Text;
    using System.Web;
    using System.Web.UI;

    using Sysazo.Core.Helpers;
    using Sysazo.Core.Model;
    using Sysazo.Core.Services;
    using Sysazo.Lemoon.Helpers;
    using Sysazo.Lemoon.Properties;

    public static class HtmlFragment
    {
        /// <summary>
        /// Resolved once, when the class is first used, and shared by every call; the tool links
        /// ask it for edit and delete rights on the file's ID.
        /// </summary>
        private static readonly PermissionService _permissionService = ServiceLocator.Get<PermissionService>();

        /// <summary>
        /// If imageUrl is null the image is not wrapped in a link, and imageUrlTarget and
        /// imageOnClick are then ignored. A null imageTitle omits the title attribute, and
        /// returnUrl is only used by the trash link. file is dereferenced on every call, at least
        /// for its Size.
        /// </summary>
        public static string Thumbnail(Document file, string imageUrl, string imageUrlTarget, string imageOnClick, string imageTitle, bool displayTools, bool displayName, bool contextMenu, bool alignBottom, string returnUrl)
        {
            var builder = new StringBuilder();
            var writer = new HtmlTextWriter(new StringWriter(builder));

            // <div class="thumb">
            writer.WriteBeginTag("div");
            // With alignBottom an extra inner wrap div is opened, and the close near the end
            // checks the same flag; without it the outer div gets the nowrap class instead.
            if (alignBottom)
            {
                writer.WriteAttribute("class", "thumb");
                writer.Write(HtmlTextWriter.TagRightChar);
                writer.WriteBeginTag("div");
                writer.WriteAttribute("class", "wrap");
                writer.Write(HtmlTextWriter.TagRightChar);
            }
            else
            {
                writer.WriteAttribute("class", "thumb nowrap");
                writer.Write(HtmlTextWriter.TagRightChar);
            }

            // <div class="border">
            writer.WriteBeginTag("div");
            // contextMenu adds the ctmenu class here and, when a link is written, a data-id
            // attribute carrying the file's ID.
            if (contextMenu)
            {
                writer.WriteAttribute("class", "border ctmenu");
            }
            else
            {
                writer.WriteAttribute("class", "border");
            }
            writer.Write(HtmlTextWriter.TagRightChar);

            // <a ...>
            if (imageUrl != null)
            {
                writer.WriteBeginTag("a");

                if (contextMenu)
                {
                    writer.WriteAttribute("data-id", file.ID.ToString());
                }

                writer.WriteAttribute("href", imageUrl);

                if (imageUrlTarget != null)
                {
                    writer.WriteAttribute("target", imageUrlTarget);
                }

                if (imageOnClick != null)
                {
                    writer.WriteAttribute("onclick", imageOnClick);
                }

                writer.Write(HtmlTextWriter.TagRightChar);
            }

            // <img ... />
            writer.WriteBeginTag("img");
            writer.WriteAttribute("src", ContentHelper.ThumbUrl(file, 100, true, null));
            writer.WriteAttribute("alt", string.Empty);
            
            if (imageTitle != null)
            {
                writer.WriteAttribute("title", imageTitle);
            }

            writer.Write(HtmlTextWriter.SelfClosingTagEnd);

            // </a>
            if (imageUrl != null)
            {
                writer.WriteEndTag("a");
            }

            // <div class="data">
            writer.WriteBeginTag("div");
            writer.WriteAttribute("class", "data");
            writer.Write(HtmlTextWriter.TagRightChar);

            // Only files that are CoreModule Image instances get a dimensions span; other
            // documents show the size alone.
            var image = file as Modules.CoreModule.Image;
            if (image != null)
            {
                // <span class="dimensions"></span>
                writer.WriteBeginTag("span");
                writer.WriteAttribute("class", "dimensions");
                writer.Write(HtmlTextWriter.TagRightChar);

                // Both values must be present, so a 640 by 480 image prints 640x480, while an
                // image missing either value prints n/a.
                if (image.Width != null && image.Height != null)
                {
                    writer.Write(string.Format("{0}x{1}", image.Width, image.Height));
                }
                else
                {
                    writer.Write("n/a");
                }

                writer.WriteEndTag("span");
            }

            // <span class="size"></span>
            writer.WriteBeginTag("span");
            writer.WriteAttribute("class", "size");
            writer.Write(HtmlTextWriter.TagRightChar);
            writer.Write(FileHelper.FileSizeAsString(file.Size));
            writer.WriteEndTag("span");

            // </div>
            writer.WriteEndTag("div");

            // <div class="tools">
            if (displayTools)
            {
                // The tool bar always holds the preview link. The edit and trash links are added
                // only when the permission service grants Edit or Delete on this file's ID, so the
                // bar holds one to three links.
                writer.WriteBeginTag("div");
                writer.WriteAttribute("class", "tools");
                writer.Write(HtmlTextWriter.TagRightChar);

                // <a class="icon-12 edit" href="~/admin/file/edit.aspx?id={id}" title="{edit}"></a>
                if (_permissionService.HasPermission(Core.Security.EntityType.Content, file.ID, Core.Security.AccessMask.Edit))
                {
                    writer.WriteBeginTag("a");
                    writer.WriteAttribute("class", "icon-12 edit");
                    writer.WriteAttribute("href", PathHelper.ResolveUrl("~/admin/file/edit.aspx?id=") + file.ID);
                    writer.WriteAttribute("title", Resources.Edit);
                    writer.Write(HtmlTextWriter.TagRightChar);
                    writer.WriteEndTag("a");
                }

                // <a class="icon-12 view-preview" href="{url}" target="_blank" title="{view}"></a>
                writer.WriteBeginTag("a");
                writer.WriteAttribute("class", "icon-12 view-preview");
                // The preview link opens the file's ContentHelper.Url in a new window.
                writer.WriteAttribute("href", ContentHelper.Url(file, false, false, true, null));
                writer.WriteAttribute("target", "_blank");
                writer.WriteAttribute("title", Resources.View);
                writer.Write(HtmlTextWriter.TagRightChar);
                writer.WriteEndTag("a");

                // <a class="icon-12 recycle-bin" href="javascript:void(0);" onclick="if (!window.confirm('{message}')) { return false; } else { deleteContent(id, '{returnUrl}') }" title="{trash}"></a>
                if (_permissionService.HasPermission(Core.Security.EntityType.Content, file.ID, Core.Security.AccessMask.Delete))
                {
                    writer.WriteBeginTag("a");
                    writer.WriteAttribute("class", "icon-12 recycle-bin");
                    writer.WriteAttribute("href", "javascript:void(0);");
                    // The final true makes WriteAttribute HTML-encode the whole onclick script.
                    // returnUrl is JavaScript-string-encoded first because it sits inside single
                    // quotes in the deleteContent call. deleteContent only runs after the browser
                    // confirm dialog is accepted.
                    writer.WriteAttribute("onclick", "if (!window.confirm('" + Resources.ConfirmTrashFile + "')) { return false; } else { deleteContent(" + file.ID + ", '" + HttpUtility.JavaScriptStringEncode(returnUrl) + "') }", true);
                    writer.WriteAttribute("title", Resources.Trash);
                    writer.Write(HtmlTextWriter.TagRightChar);
                    writer.WriteEndTag("a");
                }

                writer.WriteEndTag("div");
            }

            // Closes the border div opened before the optional link.
            writer.WriteEndTag("div");

            // <div class="name">
            if (displayName)
            {
                writer.WriteBeginTag("div");
                writer.WriteAttribute("class", "name");
                // The name goes through HtmlSafe both for the title attribute and for the visible
                // text.
                writer.WriteAttribute("title", file.Name.HtmlSafe());
                writer.Write(HtmlTextWriter.TagRightChar);

                writer.Write(file.Name.HtmlSafe());

                writer.WriteEndTag("div");
            }

            // Closes the inner wrap div only when alignBottom opened it.
            if (alignBottom)
            {
                writer.WriteEndTag("div");
            }

            // Closes the outer thumb div; the builder then holds the complete fragment.
            writer.WriteEndTag("div");
            return builder.ToString();
        }
    }
}
