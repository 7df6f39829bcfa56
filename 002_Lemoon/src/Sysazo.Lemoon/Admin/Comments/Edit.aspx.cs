/*
 * Admin page that creates or edits one comment attached to the current content item. OnInit loads
 * the comment named by the "cid" query value, fills the status radio list and seeds the fields
 * either from that comment or, when there is none, from the signed-in user. The click handlers
 * rely on the Comment property that OnInit sets again on every request, postbacks included. Saving
 * inserts when the comment's ID is zero and updates otherwise, and both save and delete redirect
 * to the address stored in cancel.HRef.
 */
using System;
using System.Collections.Generic;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Web.UI.WebControls;
using Sysazo.Lemoon.Model;

namespace Sysazo.Lemoon.Admin.Comments
{
    public partial class Edit : Web.UI.Admin.PageBase
    {
        /// <summary>
        /// Stays null when "cid" is absent or not an integer, which puts the page in add mode;
        /// otherwise it holds whatever CommentService.Get returned for that ID.
        /// </summary>
        protected Comment Comment { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Throws HTTP 401 before any control is filled when the user lacks the Content policy.
            CheckPolicy(Policy.Content);

            MainMenu.Selected = "site";
            BreadCrumbHelper.AddCommentBreadCrumbItems(BreadCrumb);
            TabStrip.Items.Add(new MenuItem { Text = Resources.Edit, IsSelected = true });

            int commentID = 0;
            // For example "cid=abc" leaves commentID at 0, skips the lookup and leaves Comment
            // null.
            if (Int32.TryParse(Request["cid"], out commentID))
            {
                Comment = CommentService.Get(commentID);
            }

            // Each option's value is the enum name, so save_Click can turn the selection back into
            // a CommentStatus with Enum.Parse.
            var statuses = new List<ListItem<string>>();
            statuses.Add(new ListItem<string>(Resources.Pending, CommentStatus.Pending.ToString()));
            statuses.Add(new ListItem<string>(Resources.Approved, CommentStatus.Approved.ToString()));
            statuses.Add(new ListItem<string>(Resources.Rejected, CommentStatus.Rejected.ToString()));
            statuses.Add(new ListItem<string>(Resources.Flagged, CommentStatus.Flagged.ToString()));
            status.Items = statuses;

            if (Comment != null)
            {
                Heading = Resources.Edit_Comment;

                // The name, email, or url might be replaced with the guest poster's name, email, or url.
                name.Value = Comment.Name ?? Comment.CreatedBy.DisplayName;
                email.Value = Comment.Email ?? Comment.CreatedBy.Email;
                url.Value = Comment.Url ?? Comment.CreatedBy.MetaData["_lemoon_comment_url"] as string;
                text.Value = Comment.Body;
                status.Value = Comment.Status.ToString();

                // The delete button is shown only in edit mode, so delete_Click runs only after a
                // comment has been loaded.
                delete.Visible = true;
                // The browser confirm returns false when the user cancels, which stops the
                // postback to delete_Click.
                delete.OnClientClick = "return window.confirm('" + Resources.ConfirmDeleteComment + "');";
            }
            else
            {
                Heading = Resources.AddComment;

                name.Value = User.DisplayName;
                email.Value = User.Email;
                url.Value = User.MetaData["_lemoon_comment_url"] as string;
                // New comments written by an admin default to Approved.
                status.Value = CommentStatus.Approved.ToString();
            }

            // Besides the cancel link, this address is the redirect target after a save or a
            // delete.
            cancel.HRef = ResolveUrl("~/admin/content/default.aspx?id=") + Content.ID;
        }

        public void delete_Click(object sender, EventArgs e)
        {
            // Relies on Comment having been loaded from "cid" in OnInit on this same postback.
            CommentService.Remove(Comment.ID);
            Response.Redirect(cancel.HRef);
        }

        public void save_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                if (Comment == null)
                {
                    // A new comment takes its content and language from the page's current content
                    // item.
                    Comment = new Comment();
                    Comment.ContentID = Content.ID;
                    Comment.LanguageID = Content.LanguageID;
                }

                Comment.Name = name.Value;
                Comment.Email = email.Value;
                Comment.Url = url.Value;
                Comment.Body = text.Value;
                // Parses back one of the enum names put into the list in OnInit.
                Comment.Status = (CommentStatus)Enum.Parse(typeof(CommentStatus), status.Value);

                // An ID of 0 marks a record that has not been stored yet.
                if (Comment.ID == 0)
                {
                    CommentService.Insert(Comment);
                }
                else
                {
                    CommentService.Update(Comment);
                }

                Response.Redirect(cancel.HRef);
            }
        }
    }
}
