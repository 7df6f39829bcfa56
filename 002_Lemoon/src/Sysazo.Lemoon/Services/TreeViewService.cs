/*
 * Builds the admin navigation tree for either a whole site or the subtree under one content item,
 * expanding only the path down to the selected item. GetTree loads the top-level content, resolves
 * and checks the selection, loads each ancestor's children and links the loaded objects into one
 * chain. It then hands each top-level item to MakeTreeView, which converts content into
 * TreeViewItem nodes recursively and only descends into selected or ancestor items. The same code
 * serves page trees and file-archive trees, switched by fileArchive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Sysazo.Core.Services;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Core.Model;
using System.Security.Principal;
using log4net;
using System.Reflection;

namespace Sysazo.Lemoon.Services
{
    internal class TreeViewService
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ContentService _contentService;
        private readonly SiteService _siteService;

        public TreeViewService(ContentService contentService, SiteService siteService)
        {
            _contentService = contentService;
            _siteService = siteService;
        }

        /// <summary>
        /// With languageID alone the result is a site node whose ID is the site's LanguageID. With
        /// rootID the result is the converted root item, which is null if MakeTreeView filters it
        /// out. languageID is read through .Value or a cast in both modes, so it has to be set even
        /// when rootID is given.
        /// </summary>
        public TreeViewItem GetTree(int? languageID, int? rootID, int? selectedID, string rootPath, string rootPathForSite, bool fileArchive)
        {
            IList<Content> rootContent = null;

            Site rootSite = !languageID.HasValue ? null : _siteService.Get(languageID.Value);

            if (languageID.HasValue && !rootID.HasValue)
            {
                // Make whole sitemap tree to languageID
                if (rootSite != null)
                {
                    rootContent = _contentService.GetSitemap(rootSite.ID, languageID.Value, 2, DisplayInMenu.ShowAlways);
                    rootContent = rootContent.AsHierarchy();
                }
            }
            else if (rootID.HasValue)
            {
                // Make tree from root, else whole sitemap gets published
                Content rootNode = _contentService.Get<Content>(rootID.Value, languageID.Value);
                rootContent = new List<Content>() { rootNode };
                // Without an explicit selection the root itself is selected, so its children get
                // expanded.
                if (!selectedID.HasValue)
                    selectedID = rootNode?.ID;
            }
            else
                throw new ArgumentException("LanguageID or RootID must be specified.");

            Content selectedContent = selectedID.HasValue ? _contentService.Get<Content>(selectedID.Value, languageID.Value) : null;

            if (selectedContent != null)
            {
                // Only one level is climbed; a hidden parent stays selected here and is then
                // skipped by MakeTreeView, which drops items hidden from the menu.
                if (selectedContent.ParentID != null &&
                    (selectedContent.DisplayInMenu & DisplayInMenu.ShowAlways) != DisplayInMenu.ShowAlways)
                {
                    // Selected node is hidden in menu - select parent node instead
                    selectedContent = _contentService.Get((int)selectedContent.ParentID, (int)languageID);
                }
            }
            

            // Is selected node within selected site (should still work out!)
            if (selectedContent != null)
            {
                var selectedSite = _siteService.Get(selectedContent.LanguageID);

                // A selection from another site is cleared, and so is any selection when rootSite
                // is null. Either way, nothing below the top level gets expanded.
                if (selectedSite == null || rootSite == null || selectedSite.ID != rootSite.ID)
                {
                    // Selected node not within selected site - chose site root instead.
                    selectedContent = null;
                }
            }

            // Make list of ancestor nodes up to rootID
            IList<Content> ancestors = selectedContent != null ? _contentService.GetAncestors(selectedContent.ID, (int)languageID) : new List<Content>();

            // remove ancestors that are of type document
            ancestors = ancestors.Where(x => !(x is Document)).ToList();

            // The code treats ancestors as ordered from the top down. Leading entries are removed
            // until rootID is reached, so ancestors[0] becomes the root; for example, ancestors 1,
            // 5, 9 with rootID 5 leave 5, 9. If rootID is not among them, the list ends up empty.
            if (rootID != null)
            {
                for (int i = 0; i < ancestors.Count; i++)
                {
                    if (ancestors[i].ID == rootID)
                        break;

                    ancestors.RemoveAt(i);
                    i--;
                }
            }

            if (selectedContent != null)
            {
                // Child lists come from separate GetDescendants calls, so the entry in a parent's
                // list is not the object whose children were just loaded. The swaps below put the
                // loaded objects into their parents' lists.
                var allNodesToBeMade = _contentService.GetDescendants(selectedContent.ID, (int)languageID, 2, DisplayInMenu.ShowAlways);
                selectedContent.ChildrenInternal = allNodesToBeMade.AsHierarchy(selectedContent.ID);

                for (int i = 0; i < ancestors.Count; i++)
                {
                    allNodesToBeMade = _contentService.GetDescendants(ancestors[i].ID, (int)languageID, 2, DisplayInMenu.ShowAlways);
                    ancestors[i].ChildrenInternal = allNodesToBeMade.AsHierarchy(ancestors[i].ID);

                    // Exchange nodes children of ancestor's exchange with selected content
                    // which contains latest version of children
                    if (ancestors[i].ID == selectedContent.ParentID)
                    {
                        for (int j = 0; j < ancestors[i].ChildrenInternal.Count; j++)
                        {
                            if (ancestors[i].ChildrenInternal[j].ID == selectedContent.ID)
                            {
                                ancestors[i].ChildrenInternal[j] = selectedContent;
                                break;
                            }
                        }
                        // Break in order not to run exchange selectedContent for ALL ancestors
                        // we're only interested in parent node's children
                        // this will implicitly change all ancestor's children
                        break;
                    }
                }

                // for each ancestor, update any child nodes that also was
                // an ancestor with the (latest version of the) ancestor
                for (int i = 0; i < ancestors.Count; i++)
                {
                    // The last ancestor has no successor to link. For the others, the child with
                    // the next ancestor's ID is swapped for that ancestor, and ParentID is reset
                    // to the previous ancestor. For example, chain 3→7→12 gives 7 the ParentID 3
                    // and 12 the ParentID 7.
                    if (i != ancestors.Count - 1)
                    {
                        for (int j = 0; j < ancestors[i].ChildrenInternal.Count; j++)
                        {
                            if (ancestors[i].ChildrenInternal[j].ID == ancestors[i + 1].ID)
                            {
                                ancestors[i].ChildrenInternal[j] = ancestors[i + 1];
                                break;
                            }
                        }
                    }

                    if (i != 0)
                        ancestors[i].ParentID = ancestors[i - 1].ID;
                }

                // Update top-level nodes to reflect ancestors and selected
                for (int i = 0; i < rootContent.Count; i++)
                {
                    // Replacing the matching top-level entry hangs the whole chain off
                    // rootContent. A selected item that is itself top-level is checked before the
                    // first ancestor, and only the first match is replaced.
                    if (selectedContent != null &&
                        rootContent[i].ID == selectedContent.ID)
                    {
                        rootContent[i] = selectedContent;
                        break;
                    }
                    else if (ancestors.Count > 0 &&
                        rootContent[i].ID == ancestors[0].ID)
                    {
                        rootContent[i] = ancestors[0];
                        break;
                    }
                }
            }

            if (languageID.HasValue && !rootID.HasValue)
            {
                string sitemapLink = string.Empty;

                // A caller template gets both {id} and {languageid} filled with the site's
                // LanguageID; otherwise the site or file admin page is used, depending on
                // fileArchive.
                if (!string.IsNullOrEmpty(rootPathForSite))
                    sitemapLink = rootPathForSite.NamedFormat(new { id = rootSite.LanguageID, languageid = rootSite.LanguageID });
                else
                { 
                    sitemapLink = Helpers.PathHelper.ResolveUrl("~/admin/site/default.aspx?lid={id}");
                    if (fileArchive)
                        sitemapLink = Helpers.PathHelper.ResolveUrl("~/admin/file/default.aspx?lid={id}");
                }
                // if unit page is root then select this
                bool forceSelectPage = false;
                // An "lid" query value equal to this site's LanguageID selects the site node
                // itself and clears selectedID, so no content node is highlighted. An unparsable
                // value becomes 0.
                if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["lid"]))
                {
                    int forceLanguageId;
                    int.TryParse(HttpContext.Current.Request.QueryString["lid"], out forceLanguageId);
                    forceSelectPage = rootSite.LanguageID.Equals(forceLanguageId);
                }

                if(forceSelectPage)
                    selectedID = null; 
                else if (selectedContent != null)                
                    selectedID = selectedContent.ID;

                // Only top-level items are filtered to folders here; deeper levels are filtered by
                // section inside MakeTreeView.
                if (fileArchive)
                {
                    // Remove all non-folders
                    rootContent = rootContent.Where(x => x is Folder).ToList();
                }

                TreeViewItem rootNode;
                // HasChildren reflects the top-level list before MakeTreeView drops hidden or
                // wrong-section items. The title reads like "Main [en]".
                rootNode = new TreeViewItem() { ID = rootSite.LanguageID, HasChildren = rootContent.Count != 0, Title = String.Format("{0} [{1}]", rootSite.SystemName, rootSite.LanguageCode), Link = sitemapLink, CssClass = "site", Icon = "site", IsSelected = forceSelectPage };
                // Make TreeViewItem list from contentnode list
                foreach (Content node in rootContent)
                {
                    var item = MakeTreeView(node, ancestors, selectedID, rootPath, (int)languageID, fileArchive);
                    if (item != null) rootNode.Children.Add(item);
                }

                return rootNode;
            }
            else
            {
                // Do this if rootID is specified
                return MakeTreeView(rootContent[0], ancestors, selectedID, rootPath, (int)languageID, fileArchive);
            }
        }


        // Creates tree of contentnodes and compares to source ancestors list
        // If node is member of ancestors list, children for that node is created as well.
        private TreeViewItem MakeTreeView(Content content, IList<Content> ancestors, int? selectedID, string rootPath, int languageID, bool fileArchive)
        {
            // if not folder (unit) type in a tree meant for files/images
            // if folder (unit) in content/page then exclude
            if (fileArchive && content.ContentType.Section != ContentSection.Folders || !fileArchive && content.ContentType.Section != ContentSection.Content)
                return null;

            // Included in menu?
            if ((content.DisplayInMenu & DisplayInMenu.ShowAlways) != DisplayInMenu.ShowAlways)
                return null;

            TreeViewItem node = new TreeViewItem() { ID = content.ID, CssClass = null };
            node.Title = content.ShortTitle ?? StringHelper.Ellipsis(content.Title, 64);
            node.IsSelected = content.ID == selectedID;
            node.Icon = content.ContentType.Icon ?? content.ContentType.Name.ToLower();

            node.LanguageID = content.LanguageID;

            node.Message = string.Empty;
            // The helper returns a pair: index 0 becomes the CSS class and index 1 the status
            // message.
            string[] statusAttributes = Helpers.ContentHelper.GetStatusAttributes(content, languageID);
            node.CssClass = statusAttributes[0];
            node.Message = statusAttributes[1];

            // In page trees, an item from another language is tagged with its site's code, e.g.
            // "About [sv]".
            if (content.LanguageID != languageID && !fileArchive)
                node.Title = node.Title + " [" + content.Site.LanguageCode + "]";

            // rootPath is a named template whose {id}, {lid} and {slug} are filled from the item,
            // so "edit.aspx?id={id}" with ID 42 becomes "edit.aspx?id=42". With no template the
            // node gets no link.
            if (!string.IsNullOrEmpty(rootPath))
                node.Link = rootPath.NamedFormat(new
                {
                    id = node.ID,
                    lid = content.LanguageID,
                    slug = content.Slug
                });

            if (!content.ChildrenInternal.IsNullOrEmpty())
            {
                // This counts visible children even when they are not expanded, so a collapsed
                // node still shows it has children. The section filter is not applied to this
                // count.
                node.HasChildren = content.ChildrenInternal.Any(x => (x.DisplayInMenu & DisplayInMenu.ShowAlways) == DisplayInMenu.ShowAlways);
                // Look for children if node is selected, no ancestors are given
                // or node is an ancestor node
                if (node.IsSelected || ancestors == null || ancestors.Any(a => a.ID == node.ID))
                {
                    foreach (Content childContent in content.ChildrenInternal)
                    {
                        // Recursion passes along the same ancestors and selection, so expansion
                        // continues only along the selected path; children that are filtered out
                        // return null and are skipped.
                        TreeViewItem childNode = MakeTreeView(childContent, ancestors, selectedID, rootPath, languageID, fileArchive);
                        if (childNode != null)
                        {
                            node.Children.Add(childNode);
                        }
                    }
                }
            }
            return node;
        }
    }
}
