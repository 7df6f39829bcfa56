/*
 * Admin page that creates a site, adds a language to an existing site, edits one site language, or
 * edits site-wide settings, depending on the action, lid and siteid query values. OnInit loads the
 * site entry for lid and decides which tabs and fields show. On the first request it also fills
 * the form from the stored entry, and it sets the _showMetaData and _showCustomSettings flags that
 * Save_Click reads again. Save_Click checks names, writes fields, metadata keys and host bindings
 * from posted alias values, then redirects. delete_Click removes a language unless it is a lone
 * default site or still owns root content.
 */
using System;
using System.Linq;
using System.Threading;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Services;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Web.UI.WebControls;
using Environment = System.Environment;
using Fieldset = Sysazo.Lemoon.Web.UI.Admin.WebControls.Fieldset;
using MenuItem = Sysazo.Lemoon.Web.UI.Admin.WebControls.MenuItem;
using Button = Sysazo.Lemoon.Web.UI.Admin.WebControls.Button;
using LinkButton = Sysazo.Lemoon.Web.UI.Admin.WebControls.LinkButton;
using Content = Sysazo.Core.Model.Content;
using Page = Sysazo.Lemoon.Modules.CoreModule.Page;
using System.Collections.Generic;

using Sysazo.Core;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Modules;
using Sysazo.Lemoon.Modules.CoreModule;

namespace Sysazo.Lemoon.Admin.Manage._Site
{
    public class Edit : PageBase
    {
        /// <summary>
        /// Query value that picks the mode: "addlanguage", "editsite", or anything else for
        /// creating or editing by lid.
        /// </summary>
        private string _action;
        /// <summary>
        /// The lid query value. It stays 0 when missing or not a number, and 0 in the default mode
        /// means a new site is being created.
        /// </summary>
        private int _languageID;
        /// <summary>
        /// The siteid query value. When adding a language it is used to read the site's existing
        /// languages.
        /// </summary>
        private int _siteID;
        /// <summary>
        /// Site entry loaded by lid in OnInit. It may be null when lid matches nothing, and
        /// Save_Click replaces it with the newly added or inserted record.
        /// </summary>
        private Site _site;
        /// <summary>
        /// Cleared in OnInit for site-wide editing of a multi-language site. Both the editsite load
        /// and the editsite save check it before touching metadata.
        /// </summary>
        private bool _showMetaData = true;
        /// <summary>
        /// Cleared in OnInit when the custom settings tab is not shown. The default save branch
        /// then skips SaveSettings.
        /// </summary>
        private bool _showCustomSettings = true;

        protected Fieldset edit;
        protected TextField sitename;
        protected TextField name;
        protected PlaceHolder languageprop;
        protected SelectField languages;
        protected ContentField rootpage;
        protected FolderField defaultUploadFolder;
        protected SelectField defaulttemplate;
        protected BooleanField enabled;
        protected HtmlGenericControl fallbackMode;
        protected CheckBox fallbackcontent;
        protected CheckBox fallbackbinary;
        protected CheckBox fallbackcontainer;
        protected HtmlGenericControl sort;
        protected Repeater sitesort;
        protected Fieldset seo;
        protected TextareaField metakeywords;
        protected TextareaField metadescription;
        protected TextField analyticsid;
        protected Fieldset bindings;
        protected HtmlGenericControl f;
        protected Repeater bindingsRep;
        protected Literal e;
        protected Fieldset customTab;
        protected Sysazo.Lemoon.Admin.controls.CustomSettings customSettings;
        protected Fieldset metadatatab;
        protected Sysazo.Lemoon.Admin.Controls.MetaData metadata;
        protected Button save;
        protected LinkButton delete;
        protected Anchor cancel;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            CheckPolicy(Policy.ManageSite, true);

            _action = Request.QueryString["action"];

            // TryParse leaves 0 on a missing or bad value, so both IDs default to 0.
            Int32.TryParse(Request.QueryString["lid"], out _languageID);
            Int32.TryParse(Request.QueryString["siteid"], out _siteID);

            // The lookup uses the language ID, so _site is one language entry. Its ID is used for
            // site-wide calls and its LanguageID for per-language calls below.
            _site = SiteService.Get(_languageID);

            MainMenu.Selected = "manage";

            TabStrip.Items.Add(new MenuItem { Text = Resources.Edit, OnClick = "LemoonFieldset.ShowTab('edit', this);" });

            // The SEO tab is left out for site-wide editing, which matches seo.Visible = false in
            // the editsite case.
            if (_action != "editsite")
			{
                TabStrip.Items.Add(new MenuItem { Text = Resources.Seo, OnClick = "LemoonFieldset.ShowTab('seo', this);" });
			}

			TabStrip.Items.Add(new MenuItem { Text = Resources.Bindings, OnClick = "LemoonFieldset.ShowTab('bindings', this);" });

            // Custom settings need a loaded site, and either site-wide editing or a site with a
            // single language. In any other case the flag is cleared so the save does not write
            // them.
            if (_site != null && (_action == "editsite" || !_site.IsMultiLanguage))
            {
                TabStrip.Items.Add(new MenuItem { Text = Resources.CustomSettings, OnClick = "LemoonFieldset.ShowTab('customTab', this);" });
                customSettings.LoadSettings(_site.ID);
            }
            else
            {
                _showCustomSettings = false;
            }

			// A multi-language site edited site-wide gets no metadata tab.
			if(_action == "editsite" && _site.IsMultiLanguage)
			{
				_showMetaData = false;
			}
			else
			{
				TabStrip.Items.Add(new MenuItem { Text = Resources.MetaData, OnClick = "LemoonFieldset.ShowTab('metadatatab', this);" });
			}

            BreadCrumb.Items.Add(new MenuItem { Text = Resources.Manage, HRef = "~/admin/manage/default.aspx" });
            BreadCrumb.Items.Add(new MenuItem { Text = Resources.ManageSites, HRef = "~/admin/manage/site/default.aspx" });

            // Sets the breadcrumb, the description and field visibility per mode. For example,
            // with no action and lid=5 on a multi-language site, the page becomes "edit language"
            // and the delete button asks to confirm deleting a language.
            switch (_action)
            {
                case "addlanguage":
                    BreadCrumb.Items.Add(new MenuItem { Text = Resources.AddLanguage });
                    edit.Description = Resources.AddLanguageDescription;
                    rootpage.Visible = false;
                    delete.Visible = false;
                    break;
                case "editsite":
                    BreadCrumb.Items.Add(new MenuItem { Text = Resources.EditSite });
                    edit.Description = Resources.EditSiteDescription;
                    fallbackMode.Visible = true;
                    languageprop.Visible = false;
                    rootpage.Visible = false;
                    delete.Visible = false;
                    name.Visible = false;
                    seo.Visible = false;
                    if (_site.IsMultiLanguage)
                    {
                        sort.Visible = true;
                        sitesort.DataSource = SiteService.GetLanguages(_site.ID);
                        sitesort.DataBind();
                    }
                    break;
                default:
                    if (_languageID != 0)
                    {
                        if (_site.IsMultiLanguage)
                        {
                            BreadCrumb.Items.Add(new MenuItem { Text = Resources.EditLanguage });
                            edit.Description = Resources.EditLanguageDescription;
                            // The resource text is placed inside a JavaScript string literal for
                            // the browser's confirm dialog.
                            delete.OnClientClick =
                                string.Format("return confirm('{0}');", Resources.ConfirmDeleteLanguage);
                        }
                        else
                        {
                            BreadCrumb.Items.Add(new MenuItem { Text = Resources.EditSite });
                            edit.Description = Resources.EditSiteDescription;
                            delete.OnClientClick =
                                string.Format("return confirm('{0}');", Resources.ConfirmDeleteSite);
                        }
                    }
                    else
                    {
                        BreadCrumb.Items.Add(new MenuItem { Text = Resources.AddSite });
                        edit.Description = Resources.CreateSiteDescription;
                        delete.Visible = false;
                        rootpage.Visible = false;
                    }
                    break;
            }

			// The heading is the last breadcrumb item's text, so this must run after the switch
			// has added that item.
			Heading = BreadCrumb.Items[BreadCrumb.Items.Count - 1].Text;

            // Filled on every request, not only the first, and ordered by each entry's value.
            languages.Items = GlobalizationService.GetAllLanguages().OrderBy(x => x.Value).Select(x => new ListItem<string>(x.Value, x.Key)).ToList();

            if (!Page.IsPostBack)
            {

                defaulttemplate.Items = TemplateHelper.GetTemplates().Select(x => new ListItem<string>(x.Value, x.Key)).ToList();
                // The blank first entry lets the site have no default template.
                defaulttemplate.Items.Insert(0, new ListItem<string>(string.Empty, string.Empty));

                // For a new site or a new language, the selector starts on the thread culture's
                // language. With a siteid, the system name is copied from the first existing
                // language so the new language shares it.
                if (_action == "addlanguage" || _languageID == 0)
                {
                    SetDefaultLanguage();
                    if (_siteID != 0)
                    {
                        var siteLanguages = SiteService.GetLanguages(_siteID);
                        if (siteLanguages.Count > 0)
                        {
                            sitename.Value = siteLanguages[0].SystemName;
                        }
                    }
                }

                if (_site != null)
                {
                    languages.Value = _site.LanguageCode;
                    switch (_action)
                    {
                        case "editsite":
                            sitename.Value = _site.SystemName;
                            // Each box tests one flag bit. For example, a mode holding
                            // LanguageContent and LanguageBinary checks the content and binary
                            // boxes and leaves container unchecked.
                            fallbackcontent.Checked = (_site.FallbackMode & FallbackMode.LanguageContent) == FallbackMode.LanguageContent;
                            fallbackcontainer.Checked = (_site.FallbackMode & FallbackMode.LanguageContainer) == FallbackMode.LanguageContainer;
                            fallbackbinary.Checked = (_site.FallbackMode & FallbackMode.LanguageBinary) == FallbackMode.LanguageBinary;
                            // A null language ID asks for the site-wide bindings, the same scope
                            // that Save_Click writes for editsite.
                            bindingsRep.DataSource = SiteService.GetBindings(_site.ID, null);
                            bindingsRep.DataBind();

							if (_showMetaData)
							{
								metadata.LoadMetaData(_site.MetaData);
							}

                            break;
                        default:
                            if (_languageID != 0)
                            {
                                metadescription.Value = SEOHelper.MetaDescription(_site);
                                metakeywords.Value = SEOHelper.MetaKeywords(_site);
								analyticsid.Value = SEOHelper.AnalyticsID(_site);
                                sitename.Value = _site.SystemName;
                                name.Text = _site.Title;
                                enabled.Value = _site.IsEnabled;
                                defaulttemplate.Value = _site.Template;
                                // The root page picker is filled only when the site has a default
                                // content ID.
                                if (_site.DefaultContentID != null) rootpage.Value = new ContentRef
                                    {
                                        LanguageID = _site.LanguageID,
                                        ID = _site.DefaultContentID.Value
                                    };
                                // A multi-language site shows the bindings of this language, and a
                                // single-language site shows its site-wide ones. This mirrors the
                                // scope chosen when saving at the default branch.
                                bindingsRep.DataSource = SiteService.GetBindings(_site.ID,
                                                                                 _site.IsMultiLanguage
                                                                                     ? _site.LanguageID
                                                                                     : (int?) null);
                                bindingsRep.DataBind();

								metadata.LoadMetaData(_site.MetaData);

                                // The upload folder is kept in metadata under a fixed key, and the
                                // save branches write the same key back.
                                defaultUploadFolder.Value = _site.MetaData.Get<ContentRef>("_lemoon_defaultuploadfolder");

                                // When the page was opened from the site view, cancel returns
                                // there for this language instead of to the site list.
                                if (Request.QueryString["source"] == "site")
                                {
                                    cancel.HRef = ResolveUrl("~/admin/site/?lid=" + _site.LanguageID);
                                }
                            }
                            else
                            {
                                edit.Title = Resources.AddSite;
                                edit.Description = Resources.CreateSiteDescription;
                            }
                            break;
                    }
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Registered under the key "lemoon.alias", so the include is emitted once per page.
            Page.ClientScript.RegisterClientScriptInclude("lemoon.alias", ResolveUrl("~/admin/js/lemoon.alias.js"));
        }

		protected void Save_Click(object sender, EventArgs e)
		{
			// Nothing is saved when validators fail; the form is shown again.
			if(!Page.IsValid)
				return;

			Content newContent = null;

			switch (_action)
			{
				case "addlanguage":
					// Adding a language the site already has is refused with a field error.
					if(SiteService.GetLanguages(_siteID).SingleOrDefault(x => x.LanguageCode == languages.Value) != null)
					{
						languages.ValidationError = Resources.LanguageAlreadyExists;
						return;
					}

	                // The new language reuses the root content of the site's first language. This
	                // is read before AddLanguage, and it expects the site to have at least one
	                // language.
	                int? containerID = SiteService.GetLanguages(_siteID)[0].DefaultContentID;

			        _site = SiteService.AddLanguage(_siteID, languages.Value);
                    _site.SystemName = sitename.Value;
				    _site.Title = name.Value;
                    _site.IsEnabled = enabled.Value;
				    _site.Template = defaulttemplate.Value;
                    _site.DefaultContentID = containerID;
                    _site.MetaData = metadata.SetMetaData(_site.MetaData);
                    _site.MetaData["_lemoon_defaultuploadfolder"] = defaultUploadFolder.Value;
                    _site.MetaData["_lemoon_seo_metadescription"] = metadescription.Value;
                    _site.MetaData["_lemoon_seo_metakeywords"] = metakeywords.Value;
					_site.MetaData["_lemoon_seo_analyticsid"] = analyticsid.Value;
					// If saving bindings throws, the other form values are still stored by the
					// Update in the catch. The page then stays on the form with the binding error
					// shown.
					try
					{
						SiteService.SetBindings(_site.ID, _site.LanguageID, GetBindings());
					}
					catch(Exception)
					{
						SiteService.Update(_site);
						SetBindingError();
						return;
					}
                    SiteService.Update(_site);
					break;
				case "editsite":
					// The system name must differ, ignoring case, from every other site entry
					// whose ID differs from this one.
					foreach (var site in SiteService.GetAll())
					{
						if (_site.ID != site.ID && site.SystemName.ToLower().Equals(sitename.Text.ToLower()))
						{
							sitename.ValidationError = Resources.SystemNameAlreadyExists;
							return;
						}
					}

				    // Builds the mode from the boxes. For example, content and binary checked
				    // gives LanguageContent | LanguageBinary.
				    var fbacktemp = FallbackMode.None;
                    if (fallbackcontent.Checked) fbacktemp |= FallbackMode.LanguageContent; 
                    if (fallbackcontainer.Checked) fbacktemp |= FallbackMode.LanguageContainer;
                    if (fallbackbinary.Checked) fbacktemp |= FallbackMode.LanguageBinary; 

					_site.SystemName = sitename.Value;
                    _site.FallbackMode = fbacktemp;
					try
					{
						// A null language makes these bindings apply to the whole site.
						SiteService.SetBindings(_site.ID, null, GetBindings());
					}
					catch (Exception)
					{
						SetBindingError();
						return;
					}
					SiteService.Update(_site);

					// Posted "site" values arrive in display order and get weights 1, 2, 3 and so
					// on; only changed weights are saved. For example, posted "7","3" gives site 7
					// weight 1 and site 3 weight 2. A non-numeric value is skipped but still uses
					// up a position.
					short sortid = 0;
					foreach (var sid in Request.Form.GetValues("site") ?? new string[0])
					{
						sortid++;
						int id;
						if(int.TryParse(sid, out id))
						{
							var s = SiteService.Get(id);
							if(s != null && (s.Weight == null || s.Weight != sortid))
							{
								s.Weight = sortid;
								SiteService.Update(s);
							}
						}
					}

					if(_showMetaData)
					{
						// Metadata is written in a second Update, and only when its tab was shown.
						_site.MetaData = metadata.SetMetaData(_site.MetaData);
						SiteService.Update(_site);
					}

				    // In site-wide editing, custom settings are saved without checking
				    // _showCustomSettings.
				    customSettings.SaveSettings(_site.ID);
					break;
				default:
					if (_languageID != 0)
					{
						foreach (var site in SiteService.GetAll())
						{
							if (_site.ID != site.ID && site.SystemName.ToLower().Equals(sitename.Text.ToLower()))
							{
								sitename.ValidationError = Resources.SystemNameAlreadyExists;
								return;
							}
						}

						_site.SystemName = sitename.Value;
						_site.Title = name.Value;
						// Editing an existing language can change its language code as well as its
						// other fields.
						_site.LanguageCode = languages.Value;
						_site.DefaultContentID = rootpage.ContentID;
						_site.Template = defaulttemplate.Value;
						_site.IsEnabled = enabled.Value;
						_site.MetaData = metadata.SetMetaData(_site.MetaData);
                        _site.MetaData["_lemoon_defaultuploadfolder"] = defaultUploadFolder.Value;
                        _site.MetaData["_lemoon_seo_metadescription"] = metadescription.Value;
                        _site.MetaData["_lemoon_seo_metakeywords"] = metakeywords.Value;
						_site.MetaData["_lemoon_seo_analyticsid"] = analyticsid.Value;
						try
						{
							// A multi-language site stores bindings for this language only, and a
							// single-language site stores them site-wide.
							SiteService.SetBindings(_site.ID, !_site.IsMultiLanguage? (int?)null : _site.LanguageID, GetBindings());
						}
						catch(Exception)
						{
							SetBindingError();
							return;
						}
						SiteService.Update(_site);

						if(_showCustomSettings)
						{
						    customSettings.SaveSettings(_site.ID);
						}
					}
					else
					{
						// A new site's system name must differ, ignoring case, from every existing
						// entry. The error is shown on the title field.
						foreach (var site in SiteService.GetAll())
						{
							if (site.SystemName.ToLower().Equals(sitename.Text.ToLower()))
							{
								name.ValidationError = Resources.SystemNameAlreadyExists;
								return;
							}
						}

						_site = new Site
						            {
						                IsEnabled = enabled.Value,
						                SystemName = sitename.Text,
						                Title = name.Text,
						                LanguageCode = languages.Value,
						                Template = defaulttemplate.Value
						            };

						// The root page is created after Insert and takes _site.LanguageID from
						// the inserted record. Its new ID is then written back with a second
						// Update.
						SiteService.Insert(_site);

						newContent = new Page
						{
						    LanguageID = _site.LanguageID,
						    Title = Resources.RootPage,
						    ParentID = null
						};
					    ContentService.Insert(newContent);
                        _site.DefaultContentID = newContent.ID;
						_site.MetaData = metadata.SetMetaData(_site.MetaData);
                        _site.MetaData["_lemoon_defaultuploadfolder"] = defaultUploadFolder.Value;
                        _site.MetaData["_lemoon_seo_metadescription"] = metadescription.Value;
                        _site.MetaData["_lemoon_seo_metakeywords"] = metakeywords.Value;
						_site.MetaData["_lemoon_seo_analyticsid"] = analyticsid.Value;
						SiteService.Update(_site);

						// Bindings are saved last. If they fail, the site and its root page
						// already exist and only the binding error is shown.
						try
						{
							SiteService.SetBindings(_site.ID, null, GetBindings());
						}
						catch(Exception)
						{
							SetBindingError();
							return;
						}
					}
					break;
			}

			// Returns to the site view for this language when the page was opened from there, and
			// otherwise to the site list.
			if(Request.QueryString["source"] == "site")
			{
				Response.Redirect("~/admin/site/default.aspx?lid=" + _site.LanguageID);
			}
			else
			{
				Response.Redirect("~/admin/manage/site/default.aspx");
			}
		}


		protected void delete_Click(object sender, EventArgs e)
		{
			// Looks the entry up by the lid value. If nothing is found, the click does nothing.
			Site s = SiteService.Get(_languageID);

            if (s != null)
            {
				// The default site cannot be deleted while it has only one language.
				if(s.IsDefault && !s.IsMultiLanguage)
				{
				    SetMessage(Resources.CannotDeleteDefaultSite, "alert");
					return;
				}

				// Deletion is refused only when a returned root belongs to this language. For
				// example, roots of other languages alone let it go on.
				var content = ContentService.GetRoots(s.ID, _languageID);
                if (content.Count > 0)
                {
					bool found = false;
					foreach (var c in content)
					{
						if(c.LanguageID == _languageID)
						{
							found = true;
						}
					}

					if (found)
					{
                        SetMessage(Resources.SiteNotEmpty, "alert");
						return;
					}
                }

				// Any failure in RemoveLanguage is reported to the user as the site not being
				// empty.
				try
				{
					SiteService.RemoveLanguage(s.LanguageID);
				}
				catch(Exception)
				{
					SetMessage(Resources.SiteNotEmpty, "alert");
					return;
				}

                Response.Redirect("~/admin/manage/site/");
            }
		}

        /// <summary>
        /// Each non-empty posted "alias" value becomes a binding with that host name, in form
        /// order. No alias fields gives an empty list.
        /// </summary>
        private List<Binding> GetBindings()
        {
            var bindings = new List<Binding>();

            if (Request.Form.GetValues("alias") != null)
            {
                for (int i = 0; i < Request.Form.GetValues("alias").Length; i++)
                {
                    if (!string.IsNullOrEmpty(Request.Form.GetValues("alias")[i]))
                    {
                        bindings.Add(new Binding
                                         {
											 HostName = Request.Form.GetValues("alias")[i]
                                         });
                    }
                }
            }

            return bindings;
        }

        private void SetDefaultLanguage()
        {
            try
            {
                // Uses the current culture's two-letter language name in lower case. Any exception
                // falls back to "en".
                languages.Value = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower();
            }
            catch
            {
                languages.Value = "en";
            }
        }

		/// <summary>
		/// Marks the bindings tab as having errors, styles field f and puts the message in literal
		/// e. It rebinds the repeater with the posted aliases so they are shown again, and stops at
		/// the first tab whose text matches.
		/// </summary>
		private void SetBindingError()
		{
			foreach (MenuItem menuItem in TabStrip.Items)
			{
				if (menuItem.Text == Resources.Bindings)
				{
					menuItem.HasErrors = true;
					f.Attributes.Add("class", "field error");
					e.Text = string.Format("<div class=\"info\" style=\"margin-left:160px\">{0}</div>", Resources.BindingAlreadyExist);
					bindingsRep.DataSource = GetBindings();
					bindingsRep.DataBind();
					SetMessage(Resources.ValidationError, "alert", 5000);
					break;
				}
			}
		}
    }
}
