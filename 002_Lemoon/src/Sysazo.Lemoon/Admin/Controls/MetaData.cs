/*
 * Edits a content item's free-form metadata as rows of key, type and value, posted as the parallel
 * form fields mkeymetadata, mtypmetadata and mvalmetadata. LoadMetaData binds the repeater to the
 * stored entries and hides keys that start with an underscore. SetMetaData builds a new dictionary
 * from the posted rows and carries the underscore entries over. On postback OnPreRender rebinds
 * the repeater from the posted rows, so the user's edits are shown again. Because it runs after
 * any LoadMetaData call, the posted rows win. For each row, ItemDataBound builds the type dropdown
 * and selects the option that matches the value's runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core;
using Sysazo.Core.Collections;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Web.UI;
using Sysazo.Lemoon.Helpers;
using Content = Sysazo.Core.Model.Content;

namespace Sysazo.Lemoon.Admin.Controls
{
	public class MetaData : UserControlBase
	{
		protected Repeater repeater;

		protected void Page_Load(object sender, EventArgs e)
		{
			Page.ClientScript.RegisterClientScriptInclude("lemoon.metadata", ResolveUrl("~/admin/js/lemoon.metadata.js"));
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			if (Page.IsPostBack)
			{
				var metadata = new PersistableDictionary();

				// The three arrays are read at the same index, so each posted row must supply a
				// key, a type and a value in the same order.
				if (Request.Form.GetValues("mkeymetadata") != null)
				{
					for (int i = 0; i < Request.Form.GetValues("mkeymetadata").Length; i++)
					{
						var key = Request.Form.GetValues("mkeymetadata")[i];
						var typ = Request.Form.GetValues("mtypmetadata")[i];
						var val = Request.Form.GetValues("mvalmetadata")[i];

						// Empty keys are skipped and the first occurrence of a key wins. For
						// example, rows "a"=1 and "a"=2 are shown again only as "a"=1.
						if (!string.IsNullOrEmpty(key) && !metadata.ContainsKey(key))
						{
							metadata[key] = FormHelper.Parse(typ, val);
						}
					}
				}

				repeater.DataSource = metadata.ToList();
				repeater.DataBind();
			}
		}

		public void LoadMetaData(Content content)
		{
			LoadMetaData(content.MetaData);
		}
		public void LoadMetaData(PersistableDictionary metadata)
		{
			// Underscore-prefixed keys are internal entries, such as the SEO settings; they are
			// not offered for editing here.
			repeater.DataSource = metadata.Where(x => !x.Key.StartsWith("_")).ToList();
			repeater.DataBind();
		}

		public PersistableDictionary SetMetaData(Content content)
		{
			return SetMetaData(content.MetaData);
		}
		public PersistableDictionary SetMetaData(PersistableDictionary metadata)
		{
			// Only the underscore-prefixed entries of the incoming dictionary survive. Every other
			// key is replaced by the posted rows, so a row removed in the form is dropped on save.
			// The result is a new dictionary.
			var internalMetaData = new PersistableDictionary();
			foreach (KeyValuePair<string, object> mkvp in metadata)
			{
				if (mkvp.Key.StartsWith("_"))
					internalMetaData.Add(mkvp.Key, mkvp.Value);
			}
			metadata = internalMetaData; 						

			if (Request.Form.GetValues("mkeymetadata") != null) {
				for (int i=0; i<Request.Form.GetValues("mkeymetadata").Length; i++)
				{
					var key = Request.Form.GetValues("mkeymetadata")[i];
					var typ = Request.Form.GetValues("mtypmetadata")[i];
					var val = Request.Form.GetValues("mvalmetadata")[i];
                        
					// fix for altering original metadata
					key = key.TrimStart('_');

					// Unlike the redisplay in OnPreRender, a later duplicate key overwrites an
					// earlier one here, so "a"=1 then "a"=2 saves "a"=2. A key made only of
					// underscores is empty after trimming and is skipped.
					if (!string.IsNullOrEmpty(key))
					{
						metadata[key] = FormHelper.Parse(typ, val);
					}
				}
			}

			return metadata;
		}

		protected void repeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			// Header, footer and separator items have no data item, so only item rows get options.
			if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
			{
				var data = (KeyValuePair<string, object>)e.Item.DataItem;

				var opts = (Literal)e.Item.FindControl("options");
				// String comes first and has no selected marker. A value that is not an int,
				// double or bool therefore leaves String as the browser's default choice.
				opts.Text = "<option value=\"string\">String</option>";
				opts.Text += string.Format("<option value=\"int\"{0}>Integer</option>", (data.Value is int) ? " selected=\"selected\"" : string.Empty);
				opts.Text += string.Format("<option value=\"double\"{0}>Double</option>", (data.Value is double) ? " selected=\"selected\"" : string.Empty);
				opts.Text += string.Format("<option value=\"bool\"{0}>Boolean</option>", (data.Value is bool) ? " selected=\"selected\"" : string.Empty);

			}
		}
	}
}
