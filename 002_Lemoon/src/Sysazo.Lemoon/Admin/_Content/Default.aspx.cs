/*
 * Renders the admin tree-view page for one content item, and handles the undo, accept and reject
 * postbacks for it. OnInit sets up the tabs and breadcrumb, then picks the workflow item: the
 * locking user's draft if there is one, otherwise the live content. It chooses status messages and
 * edit/undo button states from the content status and the workflow metadata. It then loads a view
 * control for the content type and feeds it either the draft or the live content. The click
 * handlers reuse _workflowitem and _workflowPlugin, which OnInit sets earlier in the same request.
 * The last viewed URL is kept in Session per language, so a request without content can send the
 * user back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Sysazo.Core;
using Sysazo.Core.Security;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Modules.FormModule;
using Sysazo.Lemoon.Modules.WorkflowModule;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Core.Model;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Model;
using Button = Sysazo.Lemoon.Web.UI.Admin.WebControls.Button;
using HtmlButton = Sysazo.Lemoon.Web.UI.Admin.WebControls.HtmlButton;
using LinkButton = Sysazo.Lemoon.Web.UI.Admin.WebControls.LinkButton;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;
using PageBase = Sysazo.Lemoon.Web.UI.Admin.PageBase;
using TreeView = Sysazo.Lemoon.Web.UI.Admin.WebControls.TreeView;

namespace Sysazo.Lemoon.Admin._Content
{
    public class Default : PageBase
    {
        /// <summary>
        /// The locking user's draft when one is found, otherwise the live Content itself. It stays
        /// null when Content is null.
        /// </summary>
        private Core.Model.Content _workflowitem;
        private WorkflowPlugin _workflowPlugin;

        protected Literal permalink;
        protected Literal byline;
        protected HtmlGenericControl tags;
        protected HtmlGenericControl status;

        protected Buttons buttons;
        protected HtmlButton edit;
        protected LinkButton undo;
        protected Button accept;
        protected LinkButton confirm_reject;
        protected PlaceHolder f;

        protected TreeView tree;
        protected Popup popup;
        protected Sysazo.Lemoon.Web.UI.WebControls.TextareaField reason;
        protected Button reject;


        /// <summary>
        /// The order matters here. The workflow item and the uneditable flag must exist before the
        /// status switch and the workflow block read them. The switch also sets button states that
        /// the later workflow block may override.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            var uneditable = false;
            this._workflowPlugin = this.PluginService.Get<WorkflowPlugin>();
            this.CheckPolicy(Policy.Content);
            this.Heading = Resources.Site;
            this.MainMenu.Selected = "site";
            BreadCrumbHelper.AddContentBreadCrumbItems(this.BreadCrumb);
            this.TabStrip.Items.Add(new MenuItem { Text = Resources.TreeView, HRef = "~/admin/content/default.aspx", IsSelected = true });
            this.TabStrip.Items.Add(new MenuItem { Text = Resources.ListView, HRef = "~/admin/content/list.aspx", IsSelected = false });
            if (this.Content != null)
            {
                // A draft is looked up only for locked content. The lookup is keyed by content ID,
                // language and the ID of the locking user, so each locker's draft is separate.
                this._workflowitem = this.Content.LockedByID.HasValue ? this.ContentService.GetDraftInternal(this.Content.ID, this.Content.LanguageID, this.Content.LockedByID.Value) : null;
                if (this._workflowitem == null)
                {
                    // With no draft, the live content stands in as the workflow item, and undo
                    // becomes a plain Cancel with no confirmation prompt.
                    this._workflowitem = this.Content;
                    this.undo.Text = Resources.Cancel;
                }
                else
                {
                    // The resource text is placed inside a single-quoted JavaScript string. The
                    // user's answer to window.confirm decides whether the postback goes ahead.
                    this.undo.OnClientClick = String.Format("return window.confirm('{0}');", Resources.ConfirmCancelAndUndoChanges);
                }

                // Any non-empty workflow status counts as uneditable. GetWorkflowStatus returns
                // null while the plugin is disabled, so this flag is never set in that case.
                if (!String.IsNullOrEmpty(GetWorkflowStatus(this._workflowitem)))
                    uneditable = true;

                var content = this.Content;
                // Form content gets none of the publication warnings below.
                if (!(content is FormContent))
                {
                    if (!content.IsPublished)
                    {
                        this.status.Visible = true;
                        this.status.InnerHtml = Resources.PageIsNotPublished;
                        this.status.Attributes["class"] = "msgwarning";
                    }
                    // The three checks run in order and each one overwrites the status text. For
                    // content that is both unpublished and past its PublishedTo date, the expired
                    // message is the one shown. All times are compared against UTC.
                    if (content.PublishedFrom.HasValue && content.PublishedFrom.Value > DateTime.UtcNow)
                    {
                        this.status.Visible = true;
                        this.status.InnerHtml = Resources.PageIsNotAvailable;
                        this.status.Attributes["class"] = "msgwarning";
                    }
                    if (content.PublishedTo.HasValue && content.PublishedTo.Value < DateTime.UtcNow)
                    {
                        this.status.Visible = true;
                        this.status.InnerHtml = Resources.PageHasExpiredDate;
                        this.status.Attributes["class"] = "msgwarning";
                    }
                }
            }
            this.LoadTree();

            Core.Model.Content redirectToContent;
            var contentStatus = ContentHelper.GetContentStatus(Content);

            // The content status decides the redirect target or the initial edit/undo setup. The
            // section check and the workflow logic further down can still change what is shown.
            switch (contentStatus)
            {
                // With no content, the code tries three targets in order. First is the stored
                // session URL, but only if it differs from the current request, which stops a
                // redirect to itself. Next is the site's default content, if it belongs to this
                // site. Last is the site start page.
                case ContentStatus.IsNull:

                    // Try default content
                    redirectToContent = this.Site.DefaultContentID.HasValue ? this.ContentService.Get(this.Site.DefaultContentID.Value) : null;

                    // Take the user back to where he came from
                    if (Session["content_" + this.Site.LanguageID] != null && Session["content_" + this.Site.LanguageID].ToString() != this.Request.Url.ToString())
                    {
                        // The one-argument Response.Redirect ends the response. Code after the
                        // switch, which dereferences Content, is therefore not reached in this
                        // case.
                        Response.Redirect(Session["content_" + this.Site.LanguageID].ToString());

                    }
                    // If the redirect content is in the site, go to default content
                    else if (redirectToContent != null && redirectToContent.Site.ID == this.Site.ID)
                    {
                        Response.Redirect("~/admin/content/default.aspx?id=" + this.Site.DefaultContentID);
                    }
                    // If not go to the Site-start page
                    else
                    {
                        Response.Redirect("~/admin/site/default.aspx?lid=" + this.Site.LanguageID);
                    }
                    break;

                case ContentStatus.Editable:
                    // The edit URL template comes from the content type and is expanded against
                    // this content.
                    this.edit.HRef = PathHelper.ParseUrl(this.Content, PathHelper.ResolveEditUrl(this.Content.ContentType, false));
                    break;
                // Someone else holds the lock, so editing is disabled. Only admins get the undo
                // button, which lets them discard the other user's draft.
                case ContentStatus.Locked: // Locked by other than the current user.
                    this.edit.Enabled = false;
                    this.status.Visible = true;
                    // The display name is HTML-encoded because InnerHtml is used. The lock time is
                    // shown as relative text, with the full "g" format in the tooltip.
                    this.status.InnerHtml =
                        StringHelper.NamedFormat(Resources.LockedBy,
                                                 new
                                                 {
                                                     username = HttpUtility.HtmlEncode(this.Content.LockedBy.DisplayName),
                                                     time = String.Format("<span title=\"{0}\">{1}</span>", this.Content.Locked.Value.ToString("g"), DateHelper.ToText(this.Content.Locked.Value))
                                                 });
                    this.status.Attributes["class"] = "msgwarning";
                    if (this.User.IsAdmin)
                    {
                        this.undo.Visible = true;
                    }
                    break;
                // The current user holds the lock, so the edit button turns into "continue
                // editing" and undo lets them drop their draft.
                case ContentStatus.LockedByMe:
                    this.status.Visible = true;
                    this.status.InnerHtml =
                        StringHelper.NamedFormat(Resources.LockedBy,
                                                 new
                                                 {
                                                     username = HttpUtility.HtmlEncode(this.Content.LockedBy.DisplayName),
                                                     time = String.Format("<span title=\"{0}\">{1}</span>", this.Content.Locked.Value.ToString("g"), DateHelper.ToText(this.Content.Locked.Value))
                                                 });
                    
                    this.status.Attributes["class"] = "msgwarning";

                    this.edit.Text = Resources.ContinueEdit;
                    this.edit.AddCssClass = "button alt";
                    this.edit.HRef = PathHelper.ParseUrl(this.Content, PathHelper.ResolveEditUrl(Content.ContentType, false));
                    this.undo.Visible = true;
                    break;
                case ContentStatus.Transient:
                    // When the content's language differs from the site language, the whole button
                    // bar is hidden and no edit path is offered.
                    if (Content.LanguageID != Site.LanguageID)
                    {
                        this.buttons.Visible = false;
                        this.status.Visible = true;
                        this.status.InnerHtml = Resources.PageCannotBeTranslated;
                        this.status.Attributes["class"] = "msgwarning";
                    }
                    else
                    {
                        this.edit.Text = Resources.ContinueEdit;
                        this.edit.AddCssClass = "button alt";
                        this.edit.HRef = PathHelper.ParseUrl(this.Content, PathHelper.ResolveEditUrl(Content.ContentType, false));
                        this.undo.Visible = true;
                    }
                    break;
                // The content exists only in another language. The edit button links to the
                // translate action for the site's current language.
                case ContentStatus.Fallback:
                    this.edit.Text = Resources.Translate;
                    this.edit.AddCssClass = "button alt";
                    this.status.Visible = true;
                    this.status.InnerHtml = Resources.NotTranslated;
                    this.status.Attributes["class"] = "msgwarning";
                    this.edit.HRef = PathHelper.ParseUrl(Content, StringHelper.NamedFormat("~/admin/content/edit.aspx?action=translate&id={{id}}&l={languageid}", new { languageid = this.Site.LanguageID }));
                    break;
                // No buttons are usable here; only edit is disabled explicitly.
                case ContentStatus.None:
                    // Invalid reference in content: Disable all buttons
                    this.edit.Enabled = false;
                    break;
            }

            var section = Content.ContentType.Section;

            // Content from any section other than Content is refused with HTTP 403. This happens
            // even though the status handling above has already run.
            if ((section != ContentSection.Content) || (section == null))
            {
                throw new HttpException(403, Resources.WrongTypeException);
            }

            // The msgerror class replaces any warning class set earlier. The message shows the
            // unresolved content type ID.
            if (!Content.ContentType.IsLoaded)
            {
                this.status.Visible = true;
                this.status.InnerHtml = String.Format(Resources.ContentTypeMissing, Content.ContentTypeID);
                this.status.Attributes["class"] = "msgerror";
            }

            // The creation date is converted with ToLocal for the tooltip, while the raw value is
            // passed to DateHelper.ToText.
            this.byline.Text = StringHelper.NamedFormat(Resources.CreatedByWithDate,
                                                   new
                                                   {
                                                       username = HttpUtility.HtmlEncode(this.Content.CreatedBy.DisplayName),
                                                       date = String.Format("<span title=\"{0}\">{1}</span>", this.Content.Created.ToLocal().ToString("g"), DateHelper.ToText(this.Content.Created))
                                                   });

            // The comment count link is added only when commenting is not Disabled. It points to
            // the #comments anchor on the page.
            if (Content.Commenting != Core.Model.Commenting.Disabled)
            {
                this.byline.Text += String.Format(", <a href=\"#comments\">{0}</a>", String.Format(Resources.CommentsWithCount, Content.Comments.Count));
            }

            // The link target uses the four-argument Url overload and the visible text uses the
            // three-argument one, so the two can differ.
            this.permalink.Text = String.Format("<a href=\"{0}\" target=\"_blank\">{1}</a>",
                ContentHelper.Url(this.Content, true, true, true), ContentHelper.Url(this.Content, true, true));
            // Hide tags if no tags or tagging is disabled
            if (this.Content.Tags.Count == 0 || !this.Content.ContentType.IsTaggingEnabled)
            {
                this.tags.Visible = false;
            }

            string error;
            // The method reports failure by returning null, with the reason in error, rather than
            // by throwing.
            var contentTypeControl = this.LoadContentTypeControl(this.Content.ContentTypeID, out error);

            if (contentTypeControl == null) // An error occured
            {
                // The exception message is written into the page without HTML encoding.
                f.Controls.Add(new LiteralControl(String.Format("<p class=\"error\">Could not load view control for {0}: {1}</p>", Content.ContentTypeID, error)));
            }
            else
            {
                // This block adds workflow messages and button states on top of whatever the
                // status switch produced.
                if (uneditable)
                {
                    this.status.Visible = true;

                    switch (this.GetWorkflowStatus(this._workflowitem))
                    {
                        case "Pending":

                            // A Pending item offers accept and reject only to a viewer who is both
                            // a reviewer for the item and holds Administer permission on the
                            // content. Any other viewer falls to the else branch.
                            if (this._workflowPlugin.IsReviewer(this._workflowitem) && this.PermissionService.HasPermission(EntityType.Content, this.Content.ID, AccessMask.Administer))
                            {
                                // Needs approval by current user
                                this.status.InnerHtml += String.Format("<div>{0}</div>", Resources.Workflow_WaitingApproval_Message);
                                this.status.Attributes["class"] = "msgwarning";
                                this.edit.Visible = false;
                                this.undo.Visible = false;
                                this.accept.Visible = true;
                                // Returning false when the user declines the confirm dialog
                                // cancels the postback to accept_Click. Setting cancelBubble stops
                                // the click from reaching parent handlers in browsers that expose
                                // window.event.
                                this.accept.OnClientClick = String.Format("if (!window.confirm('{0}')) {{ if (window.event) {{ window.event.cancelBubble = true; }} return false; }}", Resources.Workflow_ConfirmAccept);
                                this.confirm_reject.Visible = true;
                                // This only opens the popup on the client and always returns
                                // false. The actual postback comes from the reject button, which
                                // sends the reason to reject_Click.
                                this.confirm_reject.OnClientClick = "LemoonPopup.ToggleDialog($('#" + this.popup.ClientID + "'), true);if (window.event) { window.event.cancelBubble = true; } return false;";
                            }
                            else
                            {
                                // A viewer who is not the last modifier gets the not-approved
                                // message appended, and editing is disabled. The last modifier
                                // gets the same message, but it replaces the status text, so an
                                // earlier lock message is dropped.
                                if (this._workflowitem.ModifiedByID != this.User.ID)
                                {
                                    // Cannot be edited
                                    this.status.InnerHtml += String.Format("<div>{0}</div>", Resources.Workflow_NotApproved_Message);
                                    this.status.Attributes["class"] = "msgwarning";
                                    this.edit.Enabled = false;
                                }
                                else if (this._workflowitem.ModifiedByID == this.User.ID)
                                {
                                    this.status.InnerHtml = String.Format("<div>{0}</div>", Resources.Workflow_NotApproved_Message);
                                    this.status.Attributes["class"] = "msgwarning";
                                }
                            }

                            break;
                        // Only the user holding the lock on the rejected draft sees the rejection.
                        // The stored reviewer reason appears under the message.
                        case "Rejected":
                            if (this._workflowitem.LockedByID.HasValue)
                            {
                                if (this._workflowitem.LockedByID.Value == this.User.ID)
                                {
                                    // Rejected
                                    this.status.InnerHtml = String.Format("<div>{0}<br />{1}</div>", Resources.Workflow_Reject_Message, this._workflowitem.MetaData.Get<string>("_lemoon_workflow_message"));
                                    this.status.Attributes["class"] = "msgerror";
                                }
                            }
                            break;
                    }
                }
                // The pending draft is rendered for reviewers, for the user who holds the lock and
                // for admins. Everyone else sees the live content.
                if (this.GetWorkflowStatus(this._workflowitem) == "Pending" && (this._workflowPlugin.IsReviewer(this._workflowitem) || contentStatus == ContentStatus.LockedByMe || this.User.IsAdmin))
                {
                    contentTypeControl.OnLoad(this._workflowitem);

                }
                else
                    contentTypeControl.OnLoad(this.Content);

                this.f.Controls.Add(contentTypeControl);
            }
            // Stored last so that it records only pages that rendered fully. The IsNull branch
            // reads it to send the user back.
            Session["content_" + Site.LanguageID] = Request.Url.ToString();
        }

        /// <summary>
        /// Returns null when the workflow plugin is disabled or content is null. Otherwise it
        /// returns the status string from metadata; this page acts on "Pending" and "Rejected".
        /// </summary>
        private string GetWorkflowStatus(Core.Model.Content content)
        {
            string status = null;

            if (this._workflowPlugin.IsEnabled && content != null)
            {
                status = content.MetaData.Get<string>("_lemoon_workflow_status");
            }

            return status;
        }

        /// <summary>
        /// The control is looked up in order: the view folder under ~/lemoon, then the one under
        /// ~/admin, then the admin default.ascx. A failed load or cast is caught, its message goes
        /// to error, and null is returned.
        /// </summary>
        private ViewContentBase LoadContentTypeControl(string contentTypeID, out string error)
        {
            ViewContentBase control = null;
            error = null;

            try
            {
                var path = this.Content.ContentTypeID + ".ascx";

                if (System.IO.File.Exists(this.Server.MapPath("~/lemoon/content/view/" + path)))
                {
                    control = (ViewContentBase)LoadControl("~/lemoon/content/view/" + path);
                }
                else
                {
                    if (System.IO.File.Exists(this.Server.MapPath("~/admin/content/view/" + path)))
                        control = (ViewContentBase)LoadControl("~/admin/content/view/" + path);
                    else
                        control = (ViewContentBase)LoadControl("~/admin/content/view/default.ascx");
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            return control;
        }

        /// <summary>
        /// Sets up the tree's language, its link template with an {id} placeholder and a
        /// non-archive mode, then selects a node.
        /// </summary>
        private void LoadTree()
        {
            this.tree.LanguageID = this.Site.LanguageID;
            this.tree.RootPath = "~/admin/content/default.aspx?id={id}";
            this.tree.IsFileArchive = false;
            // When viewing another site through sid, no node is selected.
            if (!String.IsNullOrEmpty(Request.QueryString["sid"])) // View other site
            {
                return;
            }

            // Select default root
            if (this.Content == null)
            {
                // This may be null when the site has no default content.
                this.tree.SelectedID = this.Site.DefaultContentID;
            }
            else
            {
                this.tree.SelectedID = this.Content.ID;
            }
        }

        /// <summary>
        /// Discards the draft for this content in the site's language. It then clears any leftover
        /// workflow status from the live content's metadata and saves it. The redirect reloads the
        /// page, so OnInit recomputes every state.
        /// </summary>
        public void undo_Click(object sender, EventArgs e)
        {
            ContentService.Discard(Content.ID, Site.LanguageID);

            // Pruge the null-object 
            if (Content.MetaData["_lemoon_workflow_status"] != null)
            {
                Content.MetaData.Remove("_lemoon_workflow_status");
                ContentService.Update(Content, false);
            }
            Response.Redirect("~/admin/content/default.aspx?id=" + Content.ID);
        }

        /// <summary>
        /// The plugin is called only when the item is still Pending at postback time. The redirect
        /// happens either way, so a stale click just refreshes the page.
        /// </summary>
        protected void accept_Click(object sender, EventArgs e)
        {
            if (this._workflowPlugin.IsEnabled && this.GetWorkflowStatus(this._workflowitem) == "Pending")
            {
                this._workflowPlugin.Accept(this._workflowitem);
            }
            Response.Redirect("~/admin/content/default.aspx?id=" + Content.ID);
        }

        /// <summary>
        /// The reason typed in the popup arrives as the reasonvalue form field and is passed
        /// through HtmlHelper.HtmlSafe. It is later shown via InnerHtml in the Rejected message.
        /// </summary>
        protected void reject_Click(object sender, EventArgs e)
        {
            if (this._workflowPlugin.IsEnabled && this.GetWorkflowStatus(this._workflowitem) == "Pending")
            {
                this._workflowPlugin.Reject(this._workflowitem, HtmlHelper.HtmlSafe(this.Request.Form["reasonvalue"]));
            }
            Response.Redirect("~/admin/content/default.aspx?id=" + Content.ID);
        }
    }
}
