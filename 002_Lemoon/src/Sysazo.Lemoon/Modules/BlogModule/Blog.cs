/*
 * Content type for a blog, with a tagline, an image reference and an HTML body, each marked
 * Persisted. DefaultValues lists name/value pairs, here ordering by Created descending and
 * allowing only BlogEntry as a child type, which AllowedChildrenPlugin enforces. AutoFeedItem
 * turns the blog into one syndication feed item.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using Sysazo.Core.Model;
using Sysazo.Core.Helpers;

namespace Sysazo.Lemoon.Modules.BlogModule
{
  /// <summary>
  /// A blog model.
  /// </summary>
  [Author("Sysazo Software")]
  [Render(Name = "Blog_Name", Description = "Blog_Description", ResourceType = typeof(Properties.Resources))]
  [DefaultValues("OrderBy", "Created DESC", "IsSearchable", true, "DisplayInMenu", DisplayInMenu.Always, "IsEnabled", true, "Template", "~/Lemoon/Templates/BlogTemplate.aspx", "AllowedChildren", new string[] { "Sysazo.Lemoon.Modules.BlogModule.BlogEntry" })]
  [Icon("blog")]
  [System.Serializable()]
  public class Blog : Content
  {
    #region Container properties

    [Render(Weight = 10, Name = "Blog_TagLine_Name", Description = "Blog_TagLine_Description", ResourceType = typeof(Properties.Resources))]
    [Persisted]
    public string TagLine { get; set; }

    [Render(Weight = 20, Name = "Blog_Image_Name", ResourceType = typeof(Properties.Resources))]
    [DataType("File")]
    [Persisted]
    public ContentRef Image { get; set; }

    [Render(Weight = 30, Name = "Blog_Body_Name", ResourceType = typeof(Properties.Resources))]
    [DataType(DataType.Html)]
    [Persisted]
    public string Body { get; set; }

    #endregion

    // With showFull set, the whole body is used. Otherwise the feed gets what HtmlHelper.Less
    // returns when HtmlHelper.HasMore is true, or else the teaser passed through HtmlSafe. The
    // title is sent as plain text and the content as HTML.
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
