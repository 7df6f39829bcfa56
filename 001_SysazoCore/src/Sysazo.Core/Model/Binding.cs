using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using Sysazo.Core.Services;

namespace Sysazo.Core.Model
{
	/// <summary>
	/// Represents a host name to site mapping. If <see cref="LanguageID"/> is null,
	/// the first language of the site is used.
	/// </summary>
	[Serializable]
	[System.Diagnostics.DebuggerDisplay("{HostName}")]
	public class Binding : IDeepCloneable
	{
		/// <summary>
		/// Not serialized, so after deserialization the site is looked up again from SiteID or
		/// LanguageID on first access.
		/// </summary>
		[NonSerialized]
		private Site _site;

		public Binding()
		{
		}

        public Binding(string hostName)
        {
            this.HostName = hostName;
        }

		public int ID { get; internal set; }

		public int SiteID { get; internal set; }

		public int? LanguageID { get; internal set; }

		public Site Site
		{
			get
			{
				// Looked up once and cached. A null result is not cached, so the lookup repeats on
				// each access until it finds a site.
				if (_site == null)
					_site = LanguageID == null
						? ServiceLocator.Get<SiteService>().GetLanguages(SiteID).FirstOrDefault()
						: ServiceLocator.Get<SiteService>().Get(LanguageID.Value);

				return _site;
			}
		}

		/// <summary>
		/// Gets or sets a host name. This can be an IP address or a fully qualified host name.
		/// </summary>
		[Required, StringLength(255), RegularExpression("^(((([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5]))|((?i:(([a-z0-9]|[a-z0-9][-a-z0-9]*[a-z0-9])\\.)*([a-z]|[a-z][-a-z0-9]*[a-z0-9]))))$")]
		public string HostName { get; set; }

		public object DeepClone()
		{
			return MemberwiseClone();
		}
	}
}
