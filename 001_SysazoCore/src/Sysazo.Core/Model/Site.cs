using System;
using System.ComponentModel.DataAnnotations;
using Sysazo.Core.Collections;
using Sysazo.Core.Search;
using Sysazo.Core.Services;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// One language of a site: the Site row (ID, SystemName, FallbackMode, IsDefault) together with one of its
    /// Language rows (LanguageID and the rest). Services look sites up by LanguageID.
    /// </summary>
    [Serializable]
    public class Site
    {
        public Site()
        {
            OrderBy = new SortItem("Weight", "ASC");
            MetaData = new PersistableDictionary();
        }

        public int ID { get; set; }

        [Required]
        public string SystemName { get; set; }

        public FallbackMode FallbackMode { get; set; }

        public bool IsDefault { get; set; }

        public int LanguageID { get; set; }

        [Required]
        public string LanguageCode { get; set; }

        public string Title { get; set; }

        public string Teaser { get; set; }

        public int? DefaultContentID { get; set; }

        public string Template { get; set; }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// The order of the root items of the site.
        /// </summary>
        public SortItem OrderBy { get; set; }

        public short? Weight { get; set; }

        public PersistableDictionary MetaData { get; set; }

        public bool IsMultiLanguage
        {
            get { return ServiceLocator.Get<SiteService>().GetLanguages(ID).Count > 1; }
        }
    }
}
