/*
 * Edits a content item's search-engine settings: meta keywords, meta description, sitemap priority
 * and change frequency. OnInit fills priority choices from 0.1 to 1.0 and the sitemap
 * change-frequency words. Each list starts with an empty entry that means no value. LoadSEO reads
 * the current values through SEOHelper. SetSEO stores the field values as underscore-prefixed
 * metadata entries, which the metadata editor hides and keeps. On postback, an invalid priority
 * flags the Seo tab on the page's tab strip.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Lemoon.Web.UI;
using Sysazo.Core.Model;
using Sysazo.Core.Validation;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Content = Sysazo.Core.Model.Content;
using PageBase = Sysazo.Lemoon.Web.UI.Admin.PageBase;

namespace Sysazo.Lemoon.Admin.Controls
{
	public class SEO : UserControlBase
	{
		protected Web.UI.WebControls.TextField metakeywords;
		protected Web.UI.WebControls.TextareaField metadescription;
		protected Web.UI.WebControls.SelectDoubleField prio;
		protected Web.UI.WebControls.SelectField changefreq;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// Labels use the current culture's number format. 1.0 is formatted with "f1" so it
			// shows one decimal like the others, rather than plain "1".
			prio.Items = new List<Web.UI.WebControls.ListItem<double?>>()
			{
				new Web.UI.WebControls.ListItem<double?>(string.Empty, null),
				new Web.UI.WebControls.ListItem<double?>((0.1).ToString(), 0.1),
				new Web.UI.WebControls.ListItem<double?>((0.2).ToString(), 0.2),
				new Web.UI.WebControls.ListItem<double?>((0.3).ToString(), 0.3),
				new Web.UI.WebControls.ListItem<double?>((0.4).ToString(), 0.4),
				new Web.UI.WebControls.ListItem<double?>((0.5).ToString(), 0.5),
				new Web.UI.WebControls.ListItem<double?>((0.6).ToString(), 0.6),
				new Web.UI.WebControls.ListItem<double?>((0.7).ToString(), 0.7),
				new Web.UI.WebControls.ListItem<double?>((0.8).ToString(), 0.8),
				new Web.UI.WebControls.ListItem<double?>((0.9).ToString(), 0.9),
				new Web.UI.WebControls.ListItem<double?>((1d).ToString("f1"), 1d)
			};

			// The stored values are the lowercase change-frequency words used in sitemaps; only
			// the labels come from resources.
			changefreq.Items = new List<Web.UI.WebControls.ListItem<string>>()
			{
				new Web.UI.WebControls.ListItem<string>(string.Empty, null),
				new Web.UI.WebControls.ListItem<string>(Resources.Seo_Always, "always"),
				new Web.UI.WebControls.ListItem<string>(Resources.Seo_Hourly, "hourly"),
				new Web.UI.WebControls.ListItem<string>(Resources.Seo_Daily, "daily"),
				new Web.UI.WebControls.ListItem<string>(Resources.Seo_Weekly, "weekly"),
				new Web.UI.WebControls.ListItem<string>(Resources.Seo_Monthly, "monthly"),
				new Web.UI.WebControls.ListItem<string>(Resources.Seo_Yearly, "yearly"),
				new Web.UI.WebControls.ListItem<string>(Resources.Seo_Never, "never")
			};
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			if (Page.IsPostBack)
			{
				// Priority is the only field checked; keywords, description and frequency never
				// flag the tab.
				if (!prio.IsValid)
				{
					foreach (Web.UI.Admin.WebControls.MenuItem item in ((PageBase)Page).TabStrip.Items)
					{
						if (item.Text == Resources.Seo)
							item.HasErrors = true;
					}
				}
			}
		}

		public void LoadSEO(Content content)
		{
            // The fields show whatever SEOHelper derives for the content, which need not be the
            // raw metadata entries that SetSEO writes.
            prio.Value = SEOHelper.Priority(content);
            changefreq.Value = SEOHelper.ChangeFrequency(content);
            metadescription.Value = SEOHelper.MetaDescription(content);
            metakeywords.Value = SEOHelper.MetaKeywords(content);
		}

		public void SetSEO(Content content)
		{
			// The underscore prefix keeps these entries out of the MetaData editor and makes
			// MetaData.SetMetaData carry them over. Choosing an empty priority or frequency stores
			// null under the key instead of removing it.
			content.MetaData["_lemoon_seo_metadescription"] = metadescription.Value;            
            content.MetaData["_lemoon_seo_metakeywords"] = metakeywords.Value;
			content.MetaData["_lemoon_seo_priority"] = prio.Value;
			content.MetaData["_lemoon_seo_changefrequency"] = changefreq.Value;
		}

		public void SetErrorMessages(ValidationException ex)
		{
			bool error = false;			

			if (error && Parent != null && Parent is Web.UI.Admin.WebControls.Fieldset)
			{
				foreach (Web.UI.Admin.WebControls.MenuItem item in ((PageBase)Page).TabStrip.Items)
				{
					if (item.Text == Resources.Seo)
						item.HasErrors = true;
				}
			}
		}
	}
}
