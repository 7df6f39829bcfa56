/*
 * Drives a popup that lists roles, optionally filtered by search text, and hands the chosen role
 * back to the opener window through script. OnInit sets the labels and the tab strip. OnLoad runs
 * one paged RoleQuery sorted by name. The rendered rows call GetCss and GetSelectScript.
 * Permission mode adds a row in the opener, multi mode adds a value and keeps the popup open, and
 * the default mode sets a value and closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Core.Search;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;

namespace Sysazo.Lemoon.Admin.Popups
{
    public class RoleField : PageBase
    {
        protected PageNumbers pagenumbers;
        protected PageSizer pagesizer;

        /// <summary>
        /// A non-empty q forces "result". Otherwise tab defaults to "list".
        /// </summary>
        protected string Tab
        {
            get
            {
                if (!string.IsNullOrEmpty(Query))
                {
                    return "result";
                }
                return Request.QueryString["tab"] ?? "list";
            }
        }

        protected string Query
        {
            get { return Request.QueryString["q"]; }
        }

        protected bool IsMultiPicker
        {
            get { return Request.QueryString["ismulti"] == "1"; }
        }

        protected bool IsPermissionPicker
        {
            get { return Request.QueryString["ispermission"] == "1"; }
        }

        public bool IncludeSystemRoles
        {
            get { return Request.QueryString["issystem"] == "1"; }
        }

        /// <summary>
        /// Drops q, p and ps and any null or empty key, so links built from it start without the
        /// search text and those two values.
        /// </summary>
        protected IEnumerable<KeyValuePair<string, string>> Params
        {
            get
            {
                var list = new List<KeyValuePair<string, string>>();
                foreach (string key in Request.QueryString.AllKeys)
                {
                    if (!string.IsNullOrEmpty(key) && key != "q" && key != "p" && key != "ps")
                    {
                        list.Add(new KeyValuePair<string, string>(key, Request.QueryString[key]));
                    }
                }
                return list;
            }
        }

        protected string LinkToLabel;

        protected PagedList<Role> Result { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            LinkToLabel = Resources.AddRole;
            Heading = Resources.SelectRole;

            // The list tab removes tab, id and lid before adding tab=list, so no parameter appears
            // twice.
            TabStrip.Items.Add(new MenuItem
                                   {
                                       Text = Resources.List,
                                       HRef = "rolefield.aspx?" + this.ToQueryString(
                                                                      Params.Where(x => x.Key != "tab" && x.Key != "id" && x.Key != "lid"),
                                                                      "tab", "list"),
                                       IsSelected = Tab == "list"
                                   });

            // The search result tab is shown only while q is set, and it has no link.
            if (Tab == "result")
                TabStrip.Items.Add(new MenuItem
                {
                    Text = Resources.SearchResult,
                    IsSelected = true
                });
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Paging comes from the pager controls, and system roles are included only when
            // issystem=1.
            var query = new RoleQuery
            {
                PageIndex = pagenumbers.PageIndex,
                PageSize = pagesizer.PageSize,
                IncludeSystemRoles = this.IncludeSystemRoles
            };
            
            query.OrderBy.Add(new SortItem("Name"));

            // Text is set only in the result tab, so the list tab runs the same query without a
            // filter.
            if (Tab == "result")
            {
                query.Text = Query;
            }

            Result = UserService.Search(query);

            pagenumbers.List = Result;
            // The page sizer is hidden when no role matched.
            pagesizer.Visible = Result.TotalItemCount > 0;
        }

        /// <summary>
        /// The extra arguments are read as alternating name and value and appended after the
        /// parameters. Each pair is URL-encoded and the pairs are joined with "&amp;". For example,
        /// ("tab", "list") adds "tab=list".
        /// </summary>
        protected string ToQueryString(IEnumerable<KeyValuePair<string, string>> parameters, params object[] extra)
        {
            var list = parameters.ToList();
            for (var i = 0; i < extra.Length; i = i + 2)
            {
                list.Add(new KeyValuePair<string, string>(extra[i].ToString(), extra[i + 1].ToString()));
            }
            return CollectionHelper.Join(list, "&", x => Server.UrlEncode(x.Key) + "=" + Server.UrlEncode(x.Value));
        }

        protected string GetCss(Role item)
        {
            // Every role row gets the same class, whatever the item.
            return " class=\"role\"";
        }

        protected string GetLink(Content item)
        {
            // The fourth argument is true only when the content's language differs from the
            // current admin Site's language.
            return ContentHelper.Url(item, false, false, item.LanguageID != Site.LanguageID, null);
        }

        /// <summary>
        /// Permission mode is checked first, so it wins over multi mode. Names and descriptions are
        /// escaped with JsSafe, and the role ID is inserted as it is. The permission and multi
        /// modes show a message for 1000 ms and leave the popup open. Only the default mode closes
        /// the window.
        /// </summary>
        protected string GetSelectScript(Role item)
        {
            if (IsPermissionPicker)
            {
                return
                    string.Format("window.opener.AddPermissionRow('{0}', '{1}', '{2}'); " +
                                  "Lemoon.ShowMessage('{3}', 'info', 1000);", item.ID, "role", 
                                  HtmlHelper.JsSafe(item.Name), Resources.RoleAddedToList);
            }

            if (IsMultiPicker)
            {
                return
                    string.Format("window.opener.LemoonPicker.AddValue('{0}', '{1}', '{2}'); " +
                                  "Lemoon.ShowMessage('{3}', 'info', 1000);", HtmlHelper.JsSafe(item.Name),
                                  item.ID, HtmlHelper.JsSafe(item.Description), Resources.RoleAddedToList);
            }

            return
                string.Format("window.opener.LemoonPicker.SetValue('{0}', '{1}', '{2}'); window.close();",
                              HtmlHelper.JsSafe(item.Name), item.ID, HtmlHelper.JsSafe(item.Description));
        }
    }
}
