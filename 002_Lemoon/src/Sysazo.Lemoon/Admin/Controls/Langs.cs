/*
 * Renders a row of links, one for each configured language, separated by " | ". Each link reloads
 * the current page with the same query string and "_lang" set to that language's code. The link
 * for the current UI language is marked with the "disabled" class.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web.UI;
using Sysazo.Core.Configuration;
using Sysazo.Core.Helpers;

namespace Sysazo.Lemoon.Admin.Controls
{
	public class Langs : UserControl
	{
		#region ---[ Rendering ]-----------------------------------------------------------------
		protected override void Render(System.Web.UI.HtmlTextWriter writer)
		{
			base.Render(writer);

			// The two-letter ISO code of the thread's UI culture is compared case-insensitively
			// with each configured code.
			var current = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;			
			var i = 0;

			foreach (LanguageConfiguration lang in SysazoConfiguration.Current.Languages)
			{
				// i counts the links already written, so the separator goes only between links.
				if (i++ != 0)
				{
					writer.Write(" | ");
				}

				writer.WriteBeginTag("a");
				// For example, on "?id=5&_lang=en" the link for code "sv" becomes
				// "?id=5&_lang=sv".
				writer.WriteAttribute("href", "?" + ToQueryString(Params, "_lang", lang.Code));
				if (current.Equals(lang.Code, System.StringComparison.OrdinalIgnoreCase))
				{
					writer.WriteAttribute("class", "disabled");
				}
				writer.Write('>');
				writer.Write(lang.Name);
				writer.WriteEndTag("a");
			}
		}
		#endregion


		protected IEnumerable<KeyValuePair<string, string>> Params
		{
			get
			{
				var query = new List<KeyValuePair<string, string>>();
				foreach (var key in Request.QueryString.AllKeys)
				{
					// Any existing "_lang" is dropped so the link adds exactly one, and entries
					// without a name are skipped.
					if (!string.IsNullOrEmpty(key) && !key.Equals("_lang", System.StringComparison.OrdinalIgnoreCase))
					{
						query.Add(new KeyValuePair<string, string>(key, Request.QueryString[key]));
					}
				}
				return query;
			}
		}


		/// <summary>
		/// extra is read in consecutive name/value pairs and appended after the existing
		/// parameters. Every name and value is URL-encoded before the pairs are joined with
		/// "&amp;".
		/// </summary>
		protected string ToQueryString(IEnumerable<KeyValuePair<string, string>> parameters, params object[] extra)
		{
			var parms = parameters.ToList();
			for (var i = 0; i < extra.Length; i += 2)
			{
				parms.Add(new KeyValuePair<string, string>(extra[i].ToString(), extra[i + 1].ToString()));
			}
			return parms.Join("&", x => Server.UrlEncode(x.Key) + "=" + Server.UrlEncode(x.Value));
		}
	}
}
