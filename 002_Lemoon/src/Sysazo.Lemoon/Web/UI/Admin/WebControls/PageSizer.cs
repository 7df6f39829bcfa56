using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
	/// <summary>
	/// A web control for changing the page size on paged lists like collections and search results.
	/// </summary>
	public class PageSizer : WebControl
	{
		/// <summary>
		/// Gets the page size to show from the querystring.  Defaults to the first page size in the list.
		/// </summary>
		public int PageSize
		{
			get
			{
				int pageSize = 0;
				// A missing or non-numeric value falls back to 25.
				if (!Int32.TryParse(Page.Request.QueryString[PageSizeParam], out pageSize))
					pageSize = 25;
				// A size not in PageSizes, such as ps=30, or the 25 fallback when 25 is absent,
				// yields PageSizes[0], so the list must not be empty.
				return PageSizes.Contains(pageSize) ? pageSize : PageSizes[0];
			}
		}

		/// <summary>
		/// Gets or sets the list of possible page sizes to choose from.
		/// </summary>
		public List<int> PageSizes { get; set; }

		/// <summary>
		/// Gets or sets the querystring key for the page number (not the size) that is passed along with the other querystring values that we accept.
		/// </summary>
		public string PageParam { get; set; }

		/// <summary>
		/// Gets or sets the querystring parameter to use as page size (defaults to "ps").
		/// </summary>
		public string PageSizeParam { get; set; }

		/// <summary>
		/// Gets or sets the querystring / form post collection of values on the page.
		/// </summary>
		public NameValueCollection QueryString { get; set; }

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			this.PageSizes = new List<int> { 10, 25, 50, 100, 250 };
			this.PageParam = "p";
			this.PageSizeParam = "ps";
			this.QueryString = Page.Request.QueryString;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.WriteBeginTag("div");
			writer.WriteAttribute("class", "page-sizer");
			writer.Write('>');

			// The size and page keys are passed as null, so the links do not carry the current
			// page number.
			var qs = this.QueryString.Rebuild(this.PageSizeParam, null, this.PageParam, null);
			
			foreach (var size in this.PageSizes)
			{
				// The current size renders as a plain span with no link.
				if (size != this.PageSize)
				{
					writer.WriteBeginTag("a");
					// The same collection is reused, and the size key is overwritten for each
					// link.
					qs[this.PageSizeParam] = size.ToString();
					writer.WriteAttribute("href", "?" + qs.AsQueryString());
					writer.WriteAttribute("title", string.Format(Resources.ShowXItemsPerPage, size));
					writer.Write('>');
				}
				writer.WriteBeginTag("span");
				if (size == this.PageSize)
					writer.WriteAttribute("title", string.Format(Resources.ShowingXItemsPerPage, size));
				writer.Write('>');
				writer.Write(size);
				writer.WriteEndTag("span");
				if (size != this.PageSize)
					writer.WriteEndTag("a");
			}
			writer.WriteEndTag("div");
		}
	}
}
