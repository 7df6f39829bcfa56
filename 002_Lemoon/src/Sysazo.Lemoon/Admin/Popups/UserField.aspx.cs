/*
 * A user-picker popup reads its tab, search text and picker mode from the query string and runs a
 * paged search of non-deleted users, sorted by name and then username. OnInit builds the tab strip
 * from the current query parameters. OnLoad fills Result and hands it to the paging controls.
 * GetSelectScript turns a chosen user into script that passes it back to the opener window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sysazo.Core.Collections;
using Sysazo.Core.Model;
using Sysazo.Core.Security;
using Sysazo.Core.Search;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Core.Helpers;

namespace Sysazo.Lemoon.Admin.Popups
{
	public class UserField : Web.UI.Admin.PageBase
	{
		protected string LinkToLabel;
		protected PageNumbers pagenumbers;
		protected PageSizer pagesizer;

		/// <summary>
		/// A non-empty q forces "result" whatever tab says; otherwise the tab defaults to "list".
		/// </summary>
		protected string Tab
		{
			get
			{
				if (!string.IsNullOrEmpty(Query))
					return "result";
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

		/// <summary>
		/// Keeps every query-string key except empty keys, q, p and ps, so links built from it drop
		/// the search text and paging; for example "?tab=result&amp;q=ann&amp;p=2&amp;ismulti=1"
		/// yields tab=result and ismulti=1.
		/// </summary>
		protected IEnumerable<KeyValuePair<string, string>> Params
		{
			get
			{
				var extra = new List<KeyValuePair<string, string>>();
				foreach (var key in Request.QueryString.AllKeys)
				{
					if (string.IsNullOrEmpty(key) || key == "q" || key == "p" || key == "ps")
						continue;
					extra.Add(new KeyValuePair<string, string>(key, Request.QueryString[key]));
				}
				return extra;
			}
		}

		protected PagedList<User> Result { get; set; }

		#region Event handlers

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

            LinkToLabel = Resources.AddUser;
			Heading = Resources.SelectUser;
			
			// The List link also drops tab, id and lid and then appends tab=list, so following it
			// clears the search while keeping the picker flags.
			TabStrip.Items.Add(new MenuItem { Text = Resources.List, HRef = "userfield.aspx?" + ToQueryString(Params.Where(x => x.Key != "tab" && x.Key != "id" && x.Key != "lid"), "tab", "list"), IsSelected = Tab == "list" });
			if (Tab == "result")
				TabStrip.Items.Add(new MenuItem { Text = Resources.SearchResult, IsSelected = true });
		}
		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
            var query = new UserQuery
                            {
                                PageIndex = pagenumbers.PageIndex,
                                PageSize = pagesizer.PageSize,
                                SearchDeleted = false
                            };
			query.OrderBy.Add(new SortItem("Name"));
			query.OrderBy.Add(new SortItem("Username"));
            
			// Search text is applied only on the result tab; otherwise every non-deleted user is
			// listed.
			if (Tab == "result")
			{
				query.Text = Query;
			}
			Result = UserService.Search(query);
			pagenumbers.List = Result;
			pagesizer.Visible = Result.TotalItemCount > 0;
		}
		#endregion
		/// <summary>
		/// The extra argument is read as alternating key and value items, so it needs an even
		/// count; every key and value is URL-encoded and the pairs are joined with "&amp;".
		/// </summary>
		protected string ToQueryString(IEnumerable<KeyValuePair<string, string>> parameters, params object[] extra)
		{
			var list = parameters.ToList();
			for (var i = 0; i < extra.Length; i += 2)
			{
				list.Add(new KeyValuePair<string, string>(extra[i].ToString(), extra[i + 1].ToString()));
			}
			return list.Join("&", x => Server.UrlEncode(x.Key) + "=" + Server.UrlEncode(x.Value));
		}

		protected string GetCss(User item)
		{
			return " class=\"user\"";
		}
		
		protected string GetLink(Content item)
		{
			return ContentHelper.Url(item, false, false, item.LanguageID != Site.LanguageID);
		}

		/// <summary>
		/// The permission picker takes precedence over the multi picker. Both keep the popup open
		/// and show a message for 1000 ms, while a single pick sets the value and closes the
		/// window.
		/// </summary>
		protected string GetSelectScript(User item)
		{
			if (IsPermissionPicker)
				return string.Format("window.opener.AddPermissionRow('{0}', '{1}', '{2}'); Lemoon.ShowMessage('{3}', 'info', 1000);", item.ID, "user", HtmlHelper.JsSafe(item.DisplayName), Resources.UserAddedToList);
			if (IsMultiPicker)
				return string.Format("window.opener.LemoonPicker.AddValue('{0}', '{1}', '{2}'); Lemoon.ShowMessage('{3}', 'info', 1000);", HtmlHelper.JsSafe(item.DisplayName), item.ID, HtmlHelper.JsSafe(item.Username), Resources.UserAddedToList);

			return string.Format("window.opener.LemoonPicker.SetValue('{0}', '{1}', '{2}'); window.close();", HtmlHelper.JsSafe(item.DisplayName), item.ID, HtmlHelper.JsSafe(item.Username));
		}
	}
}
