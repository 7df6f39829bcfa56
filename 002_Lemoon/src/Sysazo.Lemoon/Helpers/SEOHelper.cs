/*
 * Provides extension methods that read SEO values from the metadata of Content and Site objects
 * through MetaData.Get<T>. Content exposes a meta description, keywords, a priority and a change
 * frequency. Site exposes a description, keywords and an analytics ID. Each value lives under one
 * of the fixed key constants, which both code that stores and code that reads these values must
 * share.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Sysazo.Lemoon.Web;
using Sysazo.Lemoon.Web.UI.WebControls;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Services;


namespace Sysazo.Lemoon.Helpers
{
	public static class SEOHelper
	{
		/// <summary>
		/// Values are stored under these exact strings, so renaming a key would make existing
		/// metadata unreachable through these helpers.
		/// </summary>
		public const string MetaDescriptionKey = "_lemoon_seo_metadescription";
		public const string MetaKeywordsKey = "_lemoon_seo_metakeywords";
		public const string PriorityKey = "_lemoon_seo_priority";
		public const string ChangeFrequencyKey = "_lemoon_seo_changefrequency";
		public const string AnalyticsIDKey = "_lemoon_seo_analyticsid";


		public static string MetaDescription(this Content content)
		{
			return content.MetaData.Get<string>(MetaDescriptionKey);
		}

		public static string MetaDescription(this Site site)
		{
			return site.MetaData.Get<string>(MetaDescriptionKey);
		}

		public static string MetaKeywords(this Content content)
		{
			return content.MetaData.Get<string>(MetaKeywordsKey);
		}

		public static string MetaKeywords(this Site site)
		{
			return site.MetaData.Get<string>(MetaKeywordsKey);
		}

		public static string AnalyticsID(this Site site)
		{
			return site.MetaData.Get<string>(AnalyticsIDKey);
		}



		/// <summary>
		/// The priority is read as a nullable double, unlike the other values, which are read as
		/// strings.
		/// </summary>
		public static double? Priority(this Content content)
		{
			return content.MetaData.Get<double?>(PriorityKey);
		}

		public static string ChangeFrequency(this Content content)
		{
			return content.MetaData.Get<string>(ChangeFrequencyKey);
		}
	}
}
