/*
 * Builds the admin main menu from registered extensions. On load it keeps only the menu-item
 * extensions that the current user's policies allow, orders them by weight, and adds one MenuItem
 * child for each. Render then writes those children by hand as a list of links with icon spans,
 * marks the item whose icon class equals Selected, and ends with a clearing div.
 */
using System;
using System.Linq;
using System.Web.UI;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Menus;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
    public class MainMenu : WebControlBase
    {
        private readonly ExtensionService _extensionService;

        public MainMenu()
        {
            _extensionService = ServiceLocator.Get<ExtensionService>();
        }

        /// <summary>
        /// Compared with each item's CssClass, which holds the extension's Icon, not with its text
        /// or link. For example, Selected = "content" marks the item whose Icon is "content".
        /// </summary>
        public string Selected { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // An extension with no weight sorts as 10000, so it comes after weighted ones below
            // that value. OrderBy is stable, so ties keep the order GetExtensions returned. A null
            // Policy shows the item to everyone.
            var menuExtensions = _extensionService.GetExtensions()
                .Where(x => x is MenuItemExtension)
                .OrderBy(x => x.Weight ?? 10000)
                .Cast<MenuItemExtension>()
                .Where(x => x.Policy == null || PolicyService.HasPolicy(x.Policy.Value));

            foreach (var mi in menuExtensions.ToList().ConvertAll(x => new MenuItem { Text = x.DisplayName, Description = x.Description, HRef = x.Link, CssClass = x.Icon, Shortcut = x.Shortcut }))
            {
                Controls.Add(mi);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteBeginTag("ul");
            writer.Write(HtmlTextWriter.TagRightChar);
            // Each child is cast to MenuItem here, so only MenuItem controls may be added to this
            // control.
            foreach (var menuItem in Controls)
            {
                writer.WriteBeginTag("li");
                if (((MenuItem)menuItem).CssClass == Selected)
                {
                    writer.WriteAttribute("class", "selected");
                }
                writer.Write(HtmlTextWriter.TagRightChar);
                writer.WriteBeginTag("a");
                if (menuItem != null && !String.IsNullOrEmpty(((MenuItem)menuItem).HRef))
                {
                    writer.WriteAttribute("href", ResolveUrl(((MenuItem)menuItem).HRef));
                }

                writer.Write(HtmlTextWriter.TagRightChar);
                writer.WriteBeginTag("span");
                // An empty icon yields just "icon-32"; Icon "site" yields "icon-32 site".
                writer.WriteAttribute("class", String.IsNullOrEmpty(((MenuItem)menuItem).CssClass) ? "icon-32" : "icon-32 " + ((MenuItem)menuItem).CssClass);
                writer.Write(HtmlTextWriter.TagRightChar);
                writer.WriteEndTag("span");
                writer.Write(((MenuItem)menuItem).Text);
                writer.WriteEndTag("a");

                writer.WriteEndTag("li");
            }
            writer.WriteEndTag("ul");

            writer.WriteBeginTag("div");
            writer.WriteAttribute("class", "clear");
            writer.Write(HtmlTextWriter.TagRightChar);
            writer.WriteEndTag("div");
        }
    }
}
