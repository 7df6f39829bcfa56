/*
 * Content type for a single blog post with an HTML body. Its defaults hide it from menus, enable
 * tagging and set commenting to read-only. AutoFeedItem builds the post's syndication item.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using Sysazo.Core.Model;
using Sysazo.Core.Helpers;

namespace Sysazo.Lemoon.Modules.BlogModule
{
  /// <summary>
  /// A blog entry model
  /// </summary>
  [Author("Sysazo Software")]
  [Render(Name = "BlogEntry_Name", Description = "BlogEntry_Description", ResourceType = typeof(Properties.Resources))]
  [DefaultValues("IsSearchable", true, "DisplayInMenu", DisplayInMenu.Never, "IsEnabled", true, "Template", "~/Lemoon/Templates/BlogEntryTemplate.aspx", "Commenting", Commenting.ReadOnly, "IsTaggingEnabled", true)]
  [Icon("blog-entry")]
  [System.Serializable()]
  public class BlogEntry : Content
  {
    #region Blog entry properties

    [Render(Weight = 10, Name = "BlogEntry_Body_Name", ResourceType = typeof(Properties.Resources))]
    [DataType(DataType.Html)]
    [Persisted]
    public string Body { get; set; }

    #endregion

    /// <summary>
    /// A short item uses what HtmlHelper.Less returns when HtmlHelper.HasMore is true, otherwise
    /// the teaser passed through HtmlSafe. With showFull set, the whole body goes out as HTML.
    /// </summary>
    public override System.ServiceModel.Syndication.SyndicationItem AutoFeedItem(bool showFull)
    {
      string content = this.Body;
      if (!showFull)
      {
        if (HtmlHelper.HasMore(this.Body))
        {
          content = HtmlHelper.Less(this.Body);
        }
        else
        {
          content = HtmlHelper.HtmlSafe(this.Teaser, true);
        }
      }
      return new System.ServiceModel.Syndication.SyndicationItem()
      {
        Title = new System.ServiceModel.Syndication.TextSyndicationContent(this.Title),
        Content = new System.ServiceModel.Syndication.TextSyndicationContent(content, System.ServiceModel.Syndication.TextSyndicationContentKind.Html)
      };
    }
  }
}
