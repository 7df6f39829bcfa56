/*
 * Renders page navigation for an IPagedList. An em summarises the item range shown, then links
 * cover a window of up to five pages plus the first and last page, separated by ellipses. Each
 * link keeps the other query parameters and sets p to the zero-based page index; the current page
 * is a plain span. QueryString must be set before Render to carry filters across pages, and its
 * setter strips any existing p so the parameter never appears twice.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysazo.Core.Collections;
using Sysazo.Lemoon.Properties;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    public class Pager : WebControl
    {
        #region Fields

        /// <summary>
        /// Width of the window of consecutive page links.
        /// </summary>
        private const int PagingSize = 5;
        private string _qs;

        #endregion

        #region Properties

        public IPagedList List { get; set; }
        public string QueryString
        { 
            get
            {
                return _qs;
            }
            set
            {
                // The setter trims leading ? and &, drops p= sections and rejoins the rest with &.
                // "?a=1&p=3&b=2" becomes "a=1&b=2"; null becomes an empty string.
                string qs = string.Empty;

                if ( value != null )
                {
                    string rawQs = value.TrimStart( '?', '&' );

                    foreach ( string section in rawQs.Split( '&' ) )
                    {
                        // Only sections that start exactly with "p=" are removed, so "page=2"
                        // survives.
                        if ( !section.StartsWith( "p=" ) )
                        {
                            qs += "&" + section;
                        }
                    }
                }

                _qs = qs.TrimStart('&');
            }
        }

        #endregion

        #region Rendering

        protected override void Render ( HtmlTextWriter writer )
        {
            writer.AddAttribute("class", "pager-old");
            writer.RenderBeginTag("div");

            // With no List, only the empty pager div and the clearing div are output.
            if(List != null)
            {
                writer.RenderBeginTag("em");

                // The range comes from the zero-based PageIndex: index 2, size 10 and 7 items on
                // the page give 21 to 27.
                int from = List.PageIndex*List.PageSize + 1;
                int to = List.PageIndex*List.PageSize + List.Count;
                int of = List.TotalItemCount;

                // With no items the summary is skipped, leaving an empty em.
                if(of != 0)
                {
                    writer.Write(string.Format(Resources.DisplayingXtoYofZ, from, to, of));
                }

                writer.RenderEndTag();


                // The leading window lists every page when there are at most five, otherwise five.
                int mimimum = List.PageCount > PagingSize ? PagingSize : List.PageCount;

                // Few pages, or near the start. With 12 pages and PageNumber 3, indices 0 to 4
                // render plus the last, shown as 1 2 3 4 5 … 12, since labels are index + 1.
                if(List.PageCount <= PagingSize || List.PageNumber < PagingSize)
                {
                    for(int i = 0; i < mimimum; i++)
                    {
                        if(List.PageIndex == i) // current
                        {
                            RenderCurrent(writer, i);
                        }
                        else // normal
                        {
                            RenderAnchor(writer, i);
                        }
                    }

                    if(List.PageCount > PagingSize)
                    {
                        RenderDots(writer);
                        RenderAnchor(writer, List.PageCount-1);
                    }
                }
                else if (List.PageNumber >= PagingSize && (List.PageCount-List.PageNumber+2) > PagingSize)
                {
                    RenderAnchor(writer, 0);
                    RenderDots(writer);

                    // This covers five indices, from PageNumber-3 to PageNumber+1 inclusive.
                    for(int i = List.PageNumber - 3; i < (List.PageNumber + 2); i++)
                    {
                        if(List.PageIndex == i) // current
                        {
                            RenderCurrent(writer, i);
                        }
                        else // normal
                        {
                            RenderAnchor(writer, i);
                        }
                    }

                    if(List.PageCount > PagingSize)
                    {
                        RenderDots(writer);
                        RenderAnchor(writer, List.PageCount-1);
                    }
                }
                else
                {
                    // start
                    RenderAnchor(writer, 0);
                    // Near the end: with 12 pages and PageNumber 11, 12-11+2=3 is at most 5, so
                    // this renders 1 … 8 9 10 11 12.
                    RenderDots(writer);


                    // The last five indices; 12 pages give indices 7 to 11.
                    int fromPage = List.PageCount - PagingSize;
                    for(int i = fromPage; i < List.PageCount; i++)
                    {
                        if(List.PageIndex == i) // current
                        {
                            RenderCurrent(writer, i);
                        }
                        else // normal
                        {
                            RenderAnchor(writer, i);
                        }
                    }
                }

            }

            writer.RenderEndTag();

            // A clearing div follows the pager, also when List is null.
            writer.AddAttribute("class", "clear");
            writer.RenderBeginTag("div");
            writer.RenderEndTag();

        }

        #endregion

        #region Helper Methods

        private void RenderAnchor(HtmlTextWriter writer, int page)
        {
            // Links are query-only, so they keep the current path: "?p=3", or "?a=1&p=3" when
            // other parameters are kept. The label is page + 1.
            string href = string.IsNullOrEmpty(QueryString) ? "?p=" + page : "?" + QueryString + "&p=" + page;
            writer.AddAttribute("href", href);
            writer.RenderBeginTag("a");
            writer.RenderBeginTag("span");
            writer.Write(page + 1);
            writer.RenderEndTag();
            writer.RenderEndTag();
        }

        /// <summary>
        /// Ellipsis between gaps in the page numbers.
        /// </summary>
        private void RenderDots(HtmlTextWriter writer)
        {
            writer.AddAttribute("class", "dots");
            writer.RenderBeginTag("span");
            writer.Write("…");
            writer.RenderEndTag();
        }

        /// <summary>
        /// The current page shows its number without a link.
        /// </summary>
        private void RenderCurrent(HtmlTextWriter writer, int page)
        {
            writer.RenderBeginTag("span");
            writer.Write(page + 1);
            writer.RenderEndTag();
        }

        #endregion
    }
}
