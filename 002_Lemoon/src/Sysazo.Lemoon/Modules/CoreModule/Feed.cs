/*
 * Content type describing a feed: what it draws on (a syndication root, a search phrase and tags,
 * optional minimum and maximum depth) and how it is shown (Atom or RSS formatter, full or
 * shortened items). It is enabled, searchable and always shown in menus by default, and each new
 * instance starts with FeedType set to Custom.
 */
using System;
using System.ComponentModel;
using System.Web.Mvc;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Model;
using DataAnnotations = System.ComponentModel.DataAnnotations;
using Sysazo.Lemoon.Properties;
using Sysazo.Core.Helpers;


namespace Sysazo.Lemoon.Modules.CoreModule {
    [Serializable]
    [Author("Sysazo Software")]
    [Icon("feed")]
    [DefaultValues("IsEnabled", true, "IsSearchable", true, "DisplayInMenu", DisplayInMenu.Always)]
    [Render(Name = "Feed_Name", Description = "Feed_Description", ResourceType = typeof(Resources))]
    public class Feed : Content {

        public Feed() {
            // FeedType is internal and, unlike the other properties, carries no Persisted
            // attribute.
            this.FeedType = FeedType.Custom;
        }

        [DataAnnotations.UIHint("MultilineText")]
        [Persisted, Render(Name = "Feed_Description_Name", Description = "Feed_Description_Description", ResourceType = typeof(Resources), Weight = 10)]
        public string Description { get; set; }
        [Persisted, Render(Name = "Feed_Image_Name", Description = "Feed_Image_Description", ResourceType = typeof(Resources), Weight = 10)]
        public ContentRef Image { get; set; }
        [Persisted, Render(Name = "Feed_SyndicationRoot_Name", Description = "Feed_SyndicationRoot_Description", ResourceType = typeof(Resources), Weight = 20)]
        public ContentRef SyndicationRoot { get; set; }
        [Persisted, Render(Name = "Feed_SearchPhrase_Name", Description = "Feed_SearchPhrase_Description", ResourceType = typeof(Resources), Weight = 30)]
        public string SearchPhrase { get; set; }
        [Persisted, Render(Name = "Feed_SearchTags_Name", Description = "Feed_SearchTags_Description", ResourceType = typeof(Resources), Weight = 40)]
        public string SearchTags { get; set; }
        [Persisted, Render(Name = "Feed_MinDepth_Name", Description = "Feed_MinDepth_Description", ResourceType = typeof(Resources), Weight = 45)]
        public int? MinDepth { get; set; }
        [Persisted, Render(Name = "Feed_MaxDepth_Name", Description = "Feed_MaxDepth_Description", ResourceType = typeof(Resources), Weight = 50)]
        public int? MaxDepth { get; set; }

        #region Presentation
        [Persisted, Render(Name = "Feed_Formatter_Name", Description = "Feed_Formatter_Description", ResourceType = typeof(Resources), Weight = 60)]
        [DefaultValue("atom")]
        [DataAnnotations.UIHint("Radio", null, "Atom", "atom", "Rss", "rss")]
        public string Formatter { get; set; }

        [Persisted, Render(Name = "Feed_ShowFull_Name", Description = "Feed_ShowFull_Description", ResourceType = typeof(Resources), Weight = 70)]
        public bool ShowFull { get; set; }
        #endregion

        internal FeedType FeedType { get; set; }
    }
}
