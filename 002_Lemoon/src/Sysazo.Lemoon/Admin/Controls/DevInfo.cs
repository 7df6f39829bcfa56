/*
 * Shows developer details in the admin, visible only when the current user is in developer mode.
 * With no current content it shows the site language and template file name. For a Document it
 * shows the id and a link to edit the content type. For any other content it shows the same id and
 * link plus the template file name.
 */
using System;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Web.UI;
using P = Sysazo.Lemoon.Properties;
using System.Web.UI.WebControls;

namespace Sysazo.Lemoon.Admin.Controls
{
	public class DevInfo : UserControlBase
	{
		protected Literal info;

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Visible = UserHelper.IsDeveloperMode(User);
			if (Visible)
			{
				if (Content == null)
				{
					// Only the part of the template path after the last "/" is shown; a null
					// template is treated as an empty string.
					info.Text = string.Format(P.Resources.DeveloperMode_SiteInfo, Site.LanguageID, (Site.Template ?? string.Empty).RightAfterLast("/"));
				}
				else if (Content is Document)
				{
					info.Text = string.Format(P.Resources.DeveloperMode_FileInfo, Content.ID, ResolveUrl("~/admin/manage/content/edit.aspx?ctid=" + Content.ContentTypeID), Content.ContentType.DisplayName);
				}
				else
				{
					info.Text = string.Format(P.Resources.DeveloperMode_ContentInfo, Content.ID, ResolveUrl("~/admin/manage/content/edit.aspx?ctid=" + Content.ContentTypeID), Content.ContentType.DisplayName, (TemplateHelper.GetTemplate(Content) ?? string.Empty).RightAfterLast("/"));
				}
			}
		}
	}
}
