/*
 * Edits the feed settings that a content item keeps in its metadata under keys starting with
 * "_lemoon_feed_". OnInit fills the choices for feed types and format. LoadFeed copies the stored
 * metadata into the fields. SetFeed writes the fields back over any earlier feed keys.
 */
using System.Collections.Generic;
using System.Linq;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Modules.CoreModule;
using Sysazo.Lemoon.Web.UI;
using Sysazo.Lemoon.Web.UI.WebControls;
using P = Sysazo.Lemoon.Properties;
using ListItem = Sysazo.Lemoon.Web.UI.WebControls.ListItem<string>;

namespace Sysazo.Lemoon.Admin.Controls
{
    public class Feed : UserControlBase
    {
        protected TextField title;
        protected TextField description;
        protected Web.UI.Admin.WebControls.ContentField image;
        protected CheckBoxesField feeds;
        protected BooleanField showfull;
        protected RadioButtonsField format;

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            var options = new List<ListItem>();
            // Every FeedType except "Custom" is offered. Its label comes from the resource named
            // "Feed_Type_" plus the enum name, and the enum name is used as the value.
            foreach (var name in System.Enum.GetNames(typeof(FeedType)).Where(x => x != "Custom"))
            {
                options.Add(new ListItem(P.Resources.ResourceManager.GetString("Feed_Type_" + name), name));
            }
            feeds.Items = options;

            format.Items = new List<ListItem>()
            {
                new ListItem(P.Resources.Feed_Format_Atom, "atom"),
                new ListItem(P.Resources.Feed_Format_Rss, "rss")
            };
        }

        public void LoadFeed(Content content)
        {
            // A field is filled only when its key holds a value, so missing keys leave the field
            // at its default.
            if (content.MetaData.Get<string>("_lemoon_feed_title") != null)
            {
                title.Value = content.MetaData.Get<string>("_lemoon_feed_title");
            }
            if (content.MetaData.Get<string>("_lemoon_feed_description") != null)
            {
                description.Value = content.MetaData.Get<string>("_lemoon_feed_description");
            }
            if (content.MetaData.Get<ContentRef>("_lemoon_feed_image") != null)
            {
                image.Value = content.MetaData.Get<ContentRef>("_lemoon_feed_image");
            }

            // Stored feed types are converted to enum names so they match the option values set up
            // in OnInit.
            feeds.Value = ContentHelper.Feeds(content).ConvertAll<string>(x => System.Enum.GetName(typeof(FeedType), x));
            if (!string.IsNullOrEmpty(ContentHelper.FeedFormat(content)))
            {
                format.Value = ContentHelper.FeedFormat(content);
            }

            showfull.Value = ContentHelper.FeedShowsFull(content);
        }

        public void SetFeed(Content content)
        {
            // The matching keys are copied into a list first, because keys cannot be removed from
            // the collection while it is being enumerated. This clears any feed key these fields
            // no longer set.
            var feedkeys = content.MetaData.Keys.Where(x => x.StartsWith("_lemoon_feed_")).ToList();
            foreach (var key in feedkeys)
            {
                content.MetaData.Remove(key);
            }

            content.MetaData["_lemoon_feed_title"] = title.Value;
            content.MetaData["_lemoon_feed_description"] = description.Value;
            content.MetaData["_lemoon_feed_image"] = image.Value;
            // The checked names are parsed back into FeedType values. They round-trip because the
            // options were built from the enum names.
            content.MetaData["_lemoon_feed_types"] = feeds.Value.ConvertAll<FeedType>(x => (FeedType)System.Enum.Parse(typeof(FeedType), x));
            content.MetaData["_lemoon_feed_format"] = format.Value;
            content.MetaData["_lemoon_feed_full"] = showfull.Value;
        }
    }
}
