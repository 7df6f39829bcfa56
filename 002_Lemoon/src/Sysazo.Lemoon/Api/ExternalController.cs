/*
 * Fetches a remote XML feed by URL, works out whether it is Atom or RSS, and returns one page of
 * its items as JSON. GetFeed picks a set of four element names for the feed kind, then reads each
 * item's date, title, link and summary through those names. Every exception, a status other than
 * OK, or a feed with no items ends in one JSON object with Status "error" and whatever message was
 * gathered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

using Sysazo.Core.Helpers;
using Sysazo.Core.Search;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Helpers;

namespace Sysazo.Lemoon.Api {
    [HandleError]
    public class ExternalController: Controller {
		#region Request: GET

		/// <summary>
		/// Returns the feed title, a 30-character short title, the page count and the items of
		/// zero-based page pageIndex. For example, 45 items with pageSize 10 give 5 pages, and
		/// pageIndex 2 skips 20 items and takes items 21 to 30.
		/// </summary>
		public JsonResult GetFeed(int pageIndex, int pageSize, string source) {
			HttpWebRequest request = null;
			HttpWebResponse response = null;
			string title = string.Empty;
			string errorMessage = string.Empty;

			bool isRSS = false;
			string[] itemNames = null;
			// Shared out variable for both TryParse calls in the projection below; each call sets
			// it before it is read.
			DateTime date;

			try {
				request = (HttpWebRequest)WebRequest.Create(source);
				// A five-second timeout; when it expires an exception is thrown, and the catch
				// turns it into the error message.
				request.Timeout = 5000;
				response = (HttpWebResponse)request.GetResponse();

				// Only an OK status is parsed; any other status that does not throw falls through
				// to the error response with an empty message.
				if (response.StatusCode == HttpStatusCode.OK) {
					XmlReader reader = XmlReader.Create(response.GetResponseStream());

					// The reader is disposed here; the response itself is closed in the finally
					// block.
					using (reader) {
						// load the xml
						XDocument doc = XDocument.Load(reader);

						// if xml is loaded
						if (doc != null) {
							// get the default namespace for this document
							XNamespace ns = doc.Root.GetDefaultNamespace();

							// find the items
							List<XElement> items = doc.Descendants(ns + "entry").Select(f => f).ToList();

							// if the items are not found, this may be an RSS feed
							if (items.Count() == 0) {
								// Atom entry elements are tried first, and RSS item elements only
								// when no entry exists, both under the root's default namespace.
								items = doc.Descendants(ns + "item").Select(f => f).ToList();
								isRSS = true;
							}

							// if we've found some items, continue
							if (items.Count() > 0) {

								// itemNames holds the date, title, link and summary element names
								// in that order, and the projection reads them by index 0 to 3.
								if (isRSS) {
                                    // RSS feed
									itemNames = new string[4] { "pubDate", "title", "link", "description" };

									// define title xpath for rss
                                    XElement titleElement = doc.Root.XPathSelectElement("channel/title");
									// The RSS title is read by an XPath with no namespace, and the
									// source URL is used when channel/title is absent.
									title = titleElement != null ? titleElement.Value : source;
								} else {
                                    // atom feed
									itemNames = new string[4] { "published", "title", "link", "summary" };

									// define title xpath for atom
									XElement titleElement = doc.Root.Element(ns + "title");
									title = titleElement != null ? titleElement.Value : source;
								}

								// Rounds up so that a partial last page counts: 45 items over a
								// pageSize of 10 is 4.5, giving 5 pages.
								int pages = (int)Math.Ceiling((double)items.Count() / pageSize);

                                // The link prefers an href attribute (Atom) over element text
                                // (RSS). The content falls back to a "content" element, has its
                                // HTML stripped and is cut to 200 characters. A parsable date is
                                // formatted with "g" and with ToText, an unparsable one is
                                // returned raw, and each missing element becomes an empty string.
                                return Json(new  {
                                                    title = title,
                                                    title_short = title.Ellipsis(30),
                                                    pages = pages,
                                                    items = items.Skip(pageIndex * pageSize).Take(pageSize).Select(feed => new {
                                                                                                                                    title = feed.Element(ns + itemNames[1]) != null ? feed.Element(ns + itemNames[1]).Value : string.Empty,
                                                                                                                                    link = feed.Element(ns + itemNames[2]) != null ? (string)feed.Element(ns + itemNames[2]).Attribute("href") ?? feed.Element(ns + itemNames[2]).Value : string.Empty,
                                                                                                                                    content = feed.Element(ns + itemNames[3]) != null
                                                                                                                                              ? feed.Element(ns + itemNames[3]).Value.StripHtml().Ellipsis(200)
                                                                                                                                              : (feed.Element(ns + "content") != null ? feed.Element(ns + "content").Value.StripHtml().Ellipsis(200) : string.Empty),
                                                                                                                                    date = feed.Element(ns + itemNames[0]) != null 
                                                                                                                                        ? (DateTime.TryParse(feed.Element(ns + itemNames[0]).Value, out date)
                                                                                                                                            ? date.ToString("g")
                                                                                                                                            : feed.Element(ns + itemNames[0]).Value)
                                                                                                                                        : string.Empty,
                                                                                                                                    date_text = feed.Element(ns + itemNames[0]) != null
                                                                                                                                                ? (DateTime.TryParse(feed.Element(ns + itemNames[0]).Value, out date) 
                                                                                                                                                    ? date.ToText() 
                                                                                                                                                    : feed.Element(ns + itemNames[0]).Value)
                                                                                                                                                : string.Empty
                                                                                                                                    })
                                                });
                            } else {
                                // Reached when the document has neither entry nor item elements.
                                errorMessage = "No items found.";
                            }
                        }
					}  // end using
				}
			} catch(Exception e) {
				errorMessage = e.Message;
			} finally {
				// Closing in finally releases the connection whether the method returned, found
				// nothing or threw.
				if(response!=null)
					response.Close();
			}

            // Single exit for every failure path; the message is empty when the status was not OK.
            return Json(new JsonResponse { Status = "error", Message = errorMessage });
        }
        #endregion
    }
}
