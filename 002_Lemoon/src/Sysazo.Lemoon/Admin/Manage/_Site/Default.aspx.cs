/*
 * Lists every site for administrators who pass the ManageSite policy, one table row per distinct
 * site ID, with bindings, a set-default link, an add-language link and edit links. Init builds the
 * menus and binds the outer repeater, which raises sites_ItemDataBound once per row.
 * Multi-language rows bind a nested repeater whose languages_ItemDataBound handler reads the
 * parent row's CSS class. That class is therefore set before the nested DataBind runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Web.UI.WebControls;

using Sysazo.Core;
using Sysazo.Core.Helpers;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;

namespace Sysazo.Lemoon.Admin.Manage._Site
{
    public partial class Default : Sysazo.Lemoon.Web.UI.Admin.PageBase
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // The policy is checked before any menu or data is built.
            CheckPolicy(Policy.ManageSite, true);

            MainMenu.Selected = "manage";

            BreadCrumb.Items.Add(new MenuItem { Text = Resources.Manage, HRef = "~/admin/manage/" });
            BreadCrumb.Items.Add(new MenuItem { Text = Resources.ManageSites });

            Heading = Resources.ManageSites;

            // Sites
            TabStrip.Items.Add(new MenuItem { Text = Resources.List });
            TabAction = new MenuItem { Text = Resources.AddSite, HRef = "~/admin/manage/site/edit.aspx?action=addsite", IconName = "add" };

            // GetAll can return several entries sharing an ID, so entries are grouped by ID.
            // Entries with ID -1 are dropped.
            var sitegroups = SiteService.GetAll().Where(n=>n.ID != -1).GroupBy(n => n.ID).Select(g => g);

            List<Sysazo.Core.Model.Site> sites = new List<Sysazo.Core.Model.Site>();

            // Only the first entry of each group is kept, so each site ID gives exactly one row.
            // For example, three entries with ID 5 produce a single row.
            foreach (var sitegroup in sitegroups)
            {
                sites.Add(sitegroup.First());
            }

            // Binding during OnInit means sites_ItemDataBound runs during the init phase.
            repsites.DataSource = sites;
            repsites.DataBind();
        }

        /// <summary>
        /// Fills one outer row from its Site: CSS class, bindings cell, action links and name or
        /// title links. The branch taken depends on whether the site is multi-language.
        /// </summary>
        protected void sites_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator items carry no Site, so only data items are handled.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                Sysazo.Core.Model.Site site = (Sysazo.Core.Model.Site)e.Item.DataItem;

                var style = string.Empty;
                // The class is "disabled", " alt", both ("disabled alt") or empty. A disabled site
                // at index 1 gets "disabled alt"; an enabled site at index 0 gets "".
                if (!site.IsEnabled) style += "disabled";
                if (e.Item.ItemIndex % 2 != 0) style += " alt";

                // Foreach row
                HtmlTableRow row = (HtmlTableRow)e.Item.FindControl("row");
                row.Attributes["class"] = style;

                List<string> bindings = SiteService.GetBindings(site.ID).ConvertAll(x => x.HostName);

                if (site.IsDefault)
                {
                    // The default site gets "*" at the front of its list. Its bindings cell is
                    // therefore never empty, and it can never take the error branch.
                    bindings.Insert(0, "*");
                }

                // The no-binding error appears only for a non-default, single-language site with
                // no host names. Multi-language sites instead report missing bindings per language
                // in the nested rows.
                if (bindings.IsNullOrEmpty() && !site.IsDefault && !site.IsMultiLanguage)
                {
                    ((Literal)e.Item.FindControl("bindings")).Text = @"<span class=""error"" title=""" + Resources.NoBindingDescription + @""">" + Resources.NoBinding + "</span>";
                }
                else
                {
                    ((Literal)e.Item.FindControl("bindings")).Text = bindings.Join(", ", x => x);
                }

                // The default site has no set-default link. Other sites get a client-side
                // SetDefaultSite call with their ID, and return false keeps the "#" link from
                // navigating.
                if (!site.IsDefault)
                {
                    ((Literal)e.Item.FindControl("setasdefault")).Text = @"<a href=""#"" onclick=""{onclick}"" title=""{label}""><span class=""icon-12 enable""></span></a>"
                        .NamedFormat(new
                        {
                            onclick = string.Format("SetDefaultSite('{0}');return false;", site.ID),
                            label = Resources.SetAsDefaultSite
                        });
                }

                ((Literal)e.Item.FindControl("addlanguage")).Text = @"<a href=""{href}"" title=""{label}""><span class=""icon-12 add""></span></a>"
                    .NamedFormat(new
                    {
                        href = ResolveUrl(string.Format("~/admin/manage/site/edit.aspx?siteid={0}&action=addlanguage", site.ID)),
                        label = Resources.AddLanguage
                    });

                string editurl = null;

                // Multi-language rows link to the edit page with action=editsite and leave the
                // title and language code to the nested language rows.
                if (site.IsMultiLanguage)
                {
                    
                    editurl = ResolveUrl(string.Format("~/admin/manage/site/edit.aspx?lid={0}&action=editsite", site.LanguageID));

                    ((Literal)e.Item.FindControl("systemname")).Text = string.Format(@"<a href=""{0}"" title=""{1}"">{2}</a>", editurl, Resources.EditSite, HttpUtility.HtmlEncode(site.SystemName));

                    Repeater reploclinks = (Repeater)e.Item.FindControl("languages");

                    // The nested rows are bound only after this row's class was set above.
                    // languages_ItemDataBound copies the "alt" part from that class.
                    reploclinks.DataSource = SiteService.GetLanguages(site.ID);
                    reploclinks.DataBind();

                    ((Literal)e.Item.FindControl("edit")).Text = @"<a href=""{href}"" title=""{label}""><span class=""icon-12 edit""></span></a>"
                        .NamedFormat(new
                        {
                            href = editurl,
                            label = Resources.EditSite
                        });
                }
                else
                {
                    // Single-language rows fill title and language code directly. Their edit link
                    // carries only lid, with no action parameter.
                    editurl = ResolveUrl(string.Format("~/admin/manage/site/edit.aspx?lid={0}", site.LanguageID));

                    ((Literal)e.Item.FindControl("systemname")).Text = string.Format(@"<a href=""{0}"" title=""{1}"">{2}</a>", editurl, Resources.Edit, HttpUtility.HtmlEncode(site.SystemName));
                    ((Literal)e.Item.FindControl("title")).Text = string.Format(@"<a href=""{0}"" title=""{1}"">{2}</a>", editurl, Resources.Edit, HttpUtility.HtmlEncode(site.Title));
                    ((Literal)e.Item.FindControl("languagecode")).Text = site.LanguageCode;

                    ((Literal)e.Item.FindControl("edit")).Text = @"<a href=""{href}"" title=""{label}""><span class=""icon-12 edit""></span></a>"
                        .NamedFormat(new
                        {
                            href = editurl,
                            label = Resources.Edit
                        });
                }
            }
        }

        /// <summary>
        /// Fills one nested language row belonging to a multi-language site.
        /// </summary>
        protected void languages_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                Sysazo.Core.Model.Site site = (Sysazo.Core.Model.Site)e.Item.DataItem;

                // The item's parent is the nested Repeater, whose parent is the outer
                // RepeaterItem. Through it the outer row is found.
                var rowOwner = (RepeaterItem)e.Item.Parent.Parent;

                HtmlTableRow parentRow = (HtmlTableRow)rowOwner.FindControl("row");
                HtmlTableRow row = (HtmlTableRow)e.Item.FindControl("row");

                var style = string.Empty;

                if (!site.IsEnabled) style += "disabled";
                // Only "alt" is inherited from the outer row, so striping follows the parent site
                // row. "disabled" comes from the language's own IsEnabled.
                if (parentRow.Attributes["class"] != null && parentRow.Attributes["class"].Contains("alt"))
                {
                    style += " alt";
                }

                row.Attributes["class"] = style;

                ((Literal)e.Item.FindControl("title")).Text = string.Format(@"<a href=""{0}"" title=""{1}"">{2}</a>"
                        , ResolveUrl(string.Format("~/admin/manage/site/edit.aspx?lid={0}", site.LanguageID))
                        , Resources.Edit
                        , HttpUtility.HtmlEncode(site.Title)
                        );

                // Bindings here are limited to this site ID and language ID.
                List<string> bindings = SiteService.GetBindings(site.ID, site.LanguageID).ConvertAll(x => x.HostName);

                // A non-default language with no bindings of its own shows the error only when the
                // whole site has none. Otherwise its cell is the empty join, i.e. blank.
                if (bindings.IsNullOrEmpty() && !site.IsDefault)
                {
                    if (SiteService.GetBindings(site.ID).IsNullOrEmpty())
                    {
                        ((Literal)e.Item.FindControl("bindings")).Text = @"<span class=""error"" title=""" + Resources.NoBindingDescription + @""">" + Resources.NoBinding + "</span>";
                    }
                    else
                    {
                        ((Literal)e.Item.FindControl("bindings")).Text = bindings.Join(", ", x => x);
                    }
                }
                else
                {
                    ((Literal)e.Item.FindControl("bindings")).Text = bindings.Join(", ", x => x);
                }

                ((Literal)e.Item.FindControl("edit")).Text = @"<a href=""{href}"" title=""{label}""><span class=""icon-12 edit""></span></a>"
                    .NamedFormat(new
                    {
                        href = ResolveUrl(string.Format("~/admin/manage/site/edit.aspx?lid={0}", site.LanguageID)),
                        label = Resources.Edit
                    });
            }
        }
    }
}
