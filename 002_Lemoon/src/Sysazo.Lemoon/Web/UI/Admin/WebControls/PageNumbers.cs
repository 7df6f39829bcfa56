/*
 * Page-number bar for an IPagedList that writes up to five consecutive numbers, plus the first and
 * last page set off by dots. The current page comes from List.PageNumber and is written as a plain
 * span. Every other number links to the current query string with PageParam set to that number.
 * PageNumber and PageIndex read the same parameter from the request, for callers that build the
 * list.
 */
using System;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
	public class PageNumbers : WebControl
	{
		/// <summary>
		/// Size of the window of consecutive numbers.
		/// </summary>
		private const int PagingSize = 5;

		/// <summary>
		/// Gets or sets a paging collection to render page numbers for.
		/// </summary>
		public IPagedList List { get; set; }

		/// <summary>
		/// Gets the current page index (zero-based)
		/// </summary>
		public int PageIndex { get { return PageNumber - 1; } }

		/// <summary>
		/// Gets the current page number (one-based)
		/// </summary>
		public int PageNumber
		{
			get
			{
				int pageNumber = 1;
				// A missing or non-numeric value falls back to 1, and Math.Max lifts zero or
				// negative numbers to 1, so "p=-3" gives page 1.
				if (!Int32.TryParse(Page.Request.QueryString[PageParam], out pageNumber))
					pageNumber = 1;
				return Math.Max(pageNumber, 1);
			}
		}

		/// <summary>
		/// Gets or sets the name of the querystring value that holds the page number.
		/// </summary>
		public string PageParam { get; set; }

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Both values are assigned at init and overwrite anything set earlier, so a different
			// parameter name or collection must be assigned after Init.
			this.PageParam = "p";
			this.QueryString = Page.Request.QueryString;
		}

		/// <summary>
		/// Gets or sets a query string / getpost collection of values to use.
		/// </summary>
		public NameValueCollection QueryString { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
			if (List != null && List.Count > 0)
			{
				writer.WriteBeginTag("div");
				writer.WriteAttribute("class", "page-numbers");
				writer.Write('>');

				int pageCount = List.PageCount > PagingSize ? PagingSize : List.PageCount;

				// Near the start, for example page 3 of 12, this writes 1 2 3 4 5 … 12.
				if (List.PageCount <= PagingSize || List.PageNumber < PagingSize)
				{
					for (int i = 0; i < pageCount; i++)
						WritePageNumber(writer, i + 1);
					if (List.PageCount > PagingSize)
					{
						WriteDots(writer);
						WritePageNumber(writer, List.PageCount);
					}
				}
				else if (List.PageNumber >= PagingSize && List.PageCount - List.PageNumber + 2 > PagingSize)
				{
					// Middle window, used from page 5 on when at least four pages follow the
					// current one. For page 6 of 12 the loop runs i = 3 to 7 and writes 1 … 4 5 6
					// 7 8 … 12.
					WritePageNumber(writer, 1);
					WriteDots(writer);
					for (int i = List.PageNumber - (PagingSize - 2); i < List.PageNumber + (PagingSize - 3); i++)
						WritePageNumber(writer, i + 1);
					if (List.PageCount > PagingSize)
					{
						WriteDots(writer);
						WritePageNumber(writer, List.PageCount);
					}
				}
				else
				{
					// Near the end, page 10 of 12 gives 12 − 10 + 2 = 4, which is not above 5, so
					// the last five pages are written: 1 … 8 9 10 11 12.
					WritePageNumber(writer, 1);
					WriteDots(writer);
					for (int i = List.PageCount - PagingSize; i < List.PageCount; i++)
						WritePageNumber(writer, i + 1);
				}

				writer.WriteEndTag("div");

			}
		}

		private void WritePageNumber(HtmlTextWriter writer, int pageNumber)
		{
			// The current page gets no link, only its span.
			if (List.PageNumber != pageNumber)
			{
				writer.WriteBeginTag("a");
				writer.WriteAttribute("href", "?" + QueryString.Rebuild(PageParam, pageNumber).AsQueryString());
				writer.WriteAttribute("title", string.Format(Resources.GoToPageX, pageNumber));
				writer.Write('>');
			}
			writer.WriteFullBeginTag("span");
			writer.Write(pageNumber);
			writer.WriteEndTag("span");
			if (List.PageNumber != pageNumber)
				writer.WriteEndTag("a");
		}

		private void WriteDots(HtmlTextWriter writer)
		{
			writer.WriteBeginTag("span");
			writer.WriteAttribute("class", "dots");
			writer.Write('>');
			writer.Write("…");
			writer.WriteEndTag("span");
		}
		
	}
}
