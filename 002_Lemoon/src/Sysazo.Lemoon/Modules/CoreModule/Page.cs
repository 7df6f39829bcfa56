/*
 * Basic content page with a persisted HTML Body, which it turns into a syndication item with HTML
 * content for feeds.
 */
using System;
using Sysazo.Core.Model;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using DataAnnotations = System.ComponentModel.DataAnnotations;

namespace Sysazo.Lemoon.Modules.CoreModule {
    [Serializable]
    [Icon("content")]
    [Render(Name = "Page_Name", Description = "Page_Description", ResourceType = typeof(Resources))]
    [Author("Sysazo Software")]
    [DefaultValues("IsEnabled", true, "IsSearchable", true, "DisplayInMenu", DisplayInMenu.Always,
        "Template", "~/Lemoon/Templates/PageTemplate.aspx",
        "AllowedChildren", new string[] { "Sysazo.Lemoon.Modules.CoreModule.Page", "Sysazo.Lemoon.Modules.CoreModule.Link", "Sysazo.Lemoon.Modules.BlogModule.Blog", "Sysazo.Lemoon.Modules.FormModule.FormHolder" })]

    public class Page : Content {

        [Persisted, Render(Name = "Page_Body_Name", Weight = 10, ResourceType = typeof(Resources))]
        [DataAnnotations.DataType(DataAnnotations.DataType.Html)]
        public string Body { get; set; }

        // Builds the item's title from Title and its content as HTML: the whole Body when showFull
        // is true, otherwise a shortened form.
        public override System.ServiceModel.Syndication.SyndicationItem AutoFeedItem(bool showFull) {
            var body = Body;

            if (!showFull) {
                // If HtmlHelper.HasMore reports a split in Body, Less supplies the shortened Body;
                // otherwise the Teaser is passed through HtmlSafe instead.
                body = HtmlHelper.HasMore(Body) ? HtmlHelper.Less(Body) : HtmlHelper.HtmlSafe(Teaser, true);
            }

            // Only Title and Content are set on the item.
            return new System.ServiceModel.Syndication.SyndicationItem() {
                Title = new System.ServiceModel.Syndication.TextSyndicationContent(Title),
                Content = new System.ServiceModel.Syndication.TextSyndicationContent(body, System.ServiceModel.Syndication.TextSyndicationContentKind.Html)
            };
        }
    }
}
