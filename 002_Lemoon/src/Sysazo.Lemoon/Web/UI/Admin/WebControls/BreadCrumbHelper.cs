/*
 * Extension methods that fill a BreadCrumb with the trail for an admin page. Each one adds a root
 * item for the current site, labelled with its system name and language code. When the context has
 * a Content item, it then adds one linked item per ancestor from the content service and a closing
 * item for the content itself. The methods differ in which admin pages the links point to and in
 * how the trail ends. They append to Items, so calling one twice repeats the trail.
 */
namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    using System;

    using Sysazo.Core;
    using Sysazo.Core.Model;
    using Sysazo.Lemoon.Helpers;

    public static class BreadCrumbHelper
    {
        public static void AddContentBreadCrumbItems(this BreadCrumb menu)
        {
            // The root label has the form name [code], so a site named Main with language code en
            // reads Main [en] and links to the site page for that language ID.
            menu.Items.Add(new MenuItem
                               {
                                   Text = String.Format("{0} [{1}]", menu.Site.SystemName, menu.Site.LanguageCode),
                                   HRef = "~/admin/site/default.aspx?lid=" + menu.Site.LanguageID
                               });

            if (menu.Content != null)
            {
                var page = "default.aspx";

                // When the content tab in use is list, ancestor links go to list.aspx instead of
                // default.aspx.
                if (PageHelper.GetContentTab() == "list")
                {
                    page = "list.aspx";
                }

                // Ancestors are fetched for the content's ID in the language of the current
                // context site and are added in the order GetAncestors returns them; each label
                // uses ShortTitle and falls back to Title when it is null.
                foreach (var item in menu.ContentService.GetAncestors(menu.Content.ID, SysazoContext.Current.Site.LanguageID))
                {
                    menu.Items.Add(new MenuItem
                                       {
                                           Text = (item.ShortTitle ?? item.Title),
                                           HRef = "~/admin/content/" + page + "?id=" + item.ID
                                       });
                }

                // This item has no HRef, so BreadCrumb renders it disabled as the end of the
                // trail.
                menu.Items.Add(new MenuItem
                                   {
                                       Text = (menu.Content.ShortTitle ?? menu.Content.Title)
                                   });
            }
        }

        public static void AddCommentBreadCrumbItems(this BreadCrumb menu)
        {
            menu.Items.Add(new MenuItem
                               {
                                   Text = String.Format("{0} [{1}]", menu.Site.SystemName, menu.Site.LanguageCode),
                                   HRef = "~/admin/site/default.aspx?lid=" + menu.Site.LanguageID
                               });

            if (menu.Content != null)
            {
                foreach (var item in menu.ContentService.GetAncestors(menu.Content.ID, SysazoContext.Current.Site.LanguageID))
                {
                    menu.Items.Add(new MenuItem
                                       {
                                           Text = (item.ShortTitle ?? item.Title),
                                           HRef = "~/admin/content/default.aspx?id=" + item.ID
                                       });
                }

                // Here the content item stays a link back to its page, and an unlinked ... item
                // closes the trail instead.
                menu.Items.Add(new MenuItem
                                   {
                                       Text = (menu.Content.ShortTitle ?? menu.Content.Title),
                                       HRef = "~/admin/content/default.aspx?id=" + menu.Content.ID
                                   });

                menu.Items.Add(new MenuItem
                                   {
                                       Text = "..."
                                   });
            }
        }

        public static void AddFileBreadCrumbItems(this BreadCrumb menu)
        {
            // The file trail's root and ancestor links point to the file admin pages rather than
            // the site and content pages.
            menu.Items.Add(new MenuItem
                               {
                                   Text = String.Format("{0} [{1}]", menu.Site.SystemName, menu.Site.LanguageCode),
                                   HRef = "~/admin/file/default.aspx?lid=" + menu.Site.LanguageID
                               });

            if (menu.Content != null)
            {
                foreach (var item in menu.ContentService.GetAncestors(menu.Content.ID, SysazoContext.Current.Site.LanguageID))
                {
                    menu.Items.Add(new MenuItem
                                       {
                                           Text = (item.ShortTitle ?? item.Title),
                                           HRef = "~/admin/file/default.aspx?id=" + item.ID
                                       });
                }

                menu.Items.Add(new MenuItem
                {
                    Text = (menu.Content.ShortTitle ?? menu.Content.Title)
                });
            }
        }
    }
}
