/*
 * Runs the admin page that creates, translates or edits one content item in one language. OnInit
 * reads the query string (id, l, action, ctid) and the posted transientID, and resolves the item
 * and its content type. It loads a per-type edit control into the placeholder, checks access for
 * the chosen action, and fills the form from a transient draft, an original-language version, an
 * existing draft or lock copy, or a fresh instance. The button handlers run after OnInit and rely
 * on the fields it set; Save sends the form to AddContent or UpdateContent, and SetErrorMessages
 * maps validation errors back onto the form fields.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using log4net;
using Sysazo.Core.Model;
using Sysazo.Core.Security;
using Sysazo.Core.Services;
using Sysazo.Core.Validation;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Modules.WorkflowModule;
using Sysazo.Lemoon.Services;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Admin._Content
{
    public class Edit : PageBase
    {
        /// <summary>
        /// Comes from the "l" query value, or from the site's language when that value is absent; a
        /// non-numeric "l" leaves it 0 because TryParse writes 0 on failure.
        /// </summary>
        protected int _languageID;
        /// <summary>
        /// The parsed "id" query value; 0 when the value is missing or not a number.
        /// </summary>
        protected int _currentID;
        /// <summary>
        /// Starts equal to _currentID and is reset to 0 on the "add" path, where no item exists
        /// yet.
        /// </summary>
        protected int _currentContentID;
        private ContentType _currentContentType;
        protected string _slug;
        /// <summary>
        /// The switch in OnInit handles "add" and "translate"; any other value, including null,
        /// takes the edit-existing-item path.
        /// </summary>
        protected string _action;
        protected string _contentTypeID;
        private Content _currentContent;
        /// <summary>
        /// The object that UpdateContent copies the form onto. OnInit sets it from a transient
        /// draft, the original-language version, the existing draft or lock result, or a new
        /// instance.
        /// </summary>
        private Content _currentDraft;
        /// <summary>
        /// The per-content-type control hosted in plh; it receives OnLoad with the object being
        /// edited and OnSave with the object being saved.
        /// </summary>
        private EditContentBase _currentCustomPage;
        /// <summary>
        /// Read from the posted form rather than the query string. When it is set, Save updates
        /// that draft instead of inserting new content.
        /// </summary>
        private string _transientID;

        protected Fieldset edit;
        protected TextField title;
        protected TextField menutitle;
        protected TextField teaser;
        protected TagField tags;
        protected System.Web.UI.WebControls.PlaceHolder plh;
        protected Fieldset propertiestab;
        protected Admin.Controls.Properties properties;
        protected Fieldset visibilitytab;
        protected Admin.Controls.Visibility visibility;
        protected Fieldset metadataTab;
        protected Admin.Controls.MetaData metadata;
        protected Fieldset aliases;
        protected Admin.Controls.Alias alias;
        protected Fieldset seotab;
        protected Admin.Controls.SEO seo;
        protected Fieldset feedtab;
        protected Admin.Controls.Feed feed;
        protected Web.UI.Admin.WebControls.Button publish;
        protected Web.UI.Admin.WebControls.LinkButton savedraft;
        protected Web.UI.Admin.WebControls.LinkButton preview;
        protected Web.UI.Admin.WebControls.LinkButton discard;
        protected Web.UI.Admin.WebControls.LinkButton cancel;

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// All setup runs at init, so the dynamically loaded edit control is in the control tree
        /// before postback data and button events are processed.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // The policy check comes before any query value is read or any content is loaded.
            CheckPolicy(Policy.Content);

            MainMenu.Selected = "site";

            BreadCrumbHelper.AddContentBreadCrumbItems(BreadCrumb);

            // Each tab turns off the leave-page confirmation and shows the fieldset whose id
            // matches one of the fields above. OnPreRender finds this first tab again by its text.
            this.TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.Content, OnClick = "LemoonForm.setNeedConfirm(false);LemoonFieldset.ShowTab('edit', this);", IsSelected = true });
            this.TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.Properties, OnClick = "LemoonForm.setNeedConfirm(false);LemoonFieldset.ShowTab('propertiestab', this);" });
            this.TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.Visibility, OnClick = "LemoonForm.setNeedConfirm(false);LemoonFieldset.ShowTab('visibilitytab', this);" });
            this.TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.MetaData, OnClick = "LemoonForm.setNeedConfirm(false);LemoonFieldset.ShowTab('metadataTab', this);" });
            this.TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.Alias, OnClick = "LemoonForm.setNeedConfirm(false);LemoonFieldset.ShowTab('aliases', this);" });
            this.TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.Seo, OnClick = "LemoonForm.setNeedConfirm(false);LemoonFieldset.ShowTab('seotab', this);" });
            this.TabStrip.Items.Add(new Web.UI.Admin.WebControls.MenuItem { Text = Lemoon.Properties.Resources.Feed_Name, OnClick = "LemoonForm.setNeedConfirm(false);LemoonFieldset.ShowTab('feedtab', this);" });

            // Hands the localized leave-page prompt to client script through a hidden field.
            this.Page.ClientScript.RegisterHiddenField("ConfirmLeavePagePhrase", Lemoon.Properties.Resources.ConfirmLeavePage);

            _transientID = Request.Form["transientID"];
            _action = Request.QueryString["action"];
            _contentTypeID = Request.QueryString["ctid"];

            int.TryParse(Request.QueryString["id"], out _currentID);
            _currentContentID = _currentID;

            // get language from query string, else use current language
            if (string.IsNullOrEmpty(Request.QueryString["l"]))
            {
                _languageID = Site.LanguageID;
            }
            else
            {
                int.TryParse(Request.QueryString["l"], out _languageID);
            }

            // Null when no item matches this id and language.
            _currentContent = ContentService.Get<Content>(_currentID, _languageID);

            // An explicit ctid query value takes precedence; otherwise the type comes from the
            // loaded item.
            if (string.IsNullOrEmpty(_contentTypeID) && _currentContent != null)
            {
                // get content type id from the current content
                _contentTypeID = _currentContent.ContentTypeID;
            }

            var contentType = ServiceLocator.Get<Content>(_contentTypeID);

            _currentContentType = ContentTypeService.Get(_contentTypeID);

            // With an unknown content type, the rest of setup is skipped: no edit control is
            // loaded and no access check runs.
            if (_currentContentType == null)
            {
                return;
            }

            title.Label = GetTitleName(_currentContentType);
            // The description holds a link with id "more" that client script can hook.
            title.Description = @"<a id=""more"" href=""javascript:void(0);"">" + Lemoon.Properties.Resources.MoreContentInfo + "</a>";

            string loadErrorMessage;
            _currentCustomPage = LoadContentTypeControl(_contentTypeID, out loadErrorMessage);

            // When the control fails to load, an error paragraph replaces it and setup stops, so
            // no access checks run and no values are loaded.
            if (_currentCustomPage == null)
            {
                plh.Controls.Add(new System.Web.UI.LiteralControl(string.Format("<p class=\"error\">Could not load edit control for {0}: {1}</p>", _contentTypeID, loadErrorMessage)));
                return;
            }
            // Adding the control to plh lets SetErrorMessages find its fields by id.
            plh.Controls.Add(_currentCustomPage);

            if (!_currentContentType.IsTaggingEnabled)
            {
                tags.Visible = false;
            }

            // Becomes nonzero only on the translate path. Afterwards, a value of 0 on add or
            // translate means a fresh instance must be created.
            int originalLanguage = 0;

            if (_action == "add" || _action == "translate")
            {
                // The doubled braces are literal braces for string.Format. If the user declines,
                // the script returns false and no postback happens; if they accept, the leave-page
                // prompt is suppressed.
                publish.OnClientClick = string.Format("if (!window.confirm('{0}')) {{ return false; }} else {{ LemoonForm.setCancelConfirm(true); }}", Lemoon.Properties.Resources.ConfirmPublishNewPage);
            }
            else
            {
                publish.OnClientClick = string.Format("if (!window.confirm('{0}')) {{ return false; }} else {{ LemoonForm.setCancelConfirm(true); }}", Lemoon.Properties.Resources.ConfirmPublishPage);
            }

            switch (_action)
            {
                case "add":
                    this.Heading = string.Format(Lemoon.Properties.Resources.CreatePage, _currentContentType.DisplayName);

                    // Create rights are checked on Content when it exists, and on the site
                    // otherwise.
                    if (Content != null)
                    {
                        CheckAccess(Content, AccessMask.Create);
                    }
                    else
                    {
                        CheckAccess(Site, AccessMask.Create);
                    }

                    _currentContentID = 0;
                    break;

                case "translate":
                    // A site is looked up by the target language id; the heading is only set when
                    // one is found.
                    var site = SiteService.Get(this._languageID);
                    if (site != null)
                    {
                        this.Heading = string.Format(Lemoon.Properties.Resources.TranslatePage, GlobalizationService.GetLanguageName(site.LanguageCode));
                    }

                    if (!string.IsNullOrEmpty(Request.QueryString["originallanguage"]))
                    {
                        int.TryParse(Request.QueryString["originallanguage"], out originalLanguage);
                    }

                    // Falls back to Content's own language. Example: action=translate&l=2 with no
                    // originallanguage, on an item in language 1, loads the language-1 version as
                    // the source.
                    if (originalLanguage == 0)
                    {
                        originalLanguage = Content.LanguageID;
                    }

                    if (originalLanguage != 0)
                    {
                        // The form is prefilled from the source version, and _currentDraft points
                        // at it. Because originalLanguage is nonzero, the later add/translate
                        // branch does not replace it with a fresh instance.
                        var original = ContentService.Get(Content.ID, originalLanguage);
                        if (original != null)
                        {
                            title.Value = original.Title;
                            this.menutitle.Value = original.ShortTitle;
                            teaser.Value = original.TeaserInternal;

                            _currentDraft = original;

                            _currentCustomPage.OnLoad(original);
                            this.properties.LoadProperties(original, true);
                            this.visibility.LoadVisibility(original);
                            this.metadata.LoadMetaData(original.MetaData);
                        }
                    }

                    CheckAccess(Content, AccessMask.Edit);

                    // Commenting options come from the content type, not from the source version.
                    this.properties.LoadCommenting(_currentContentType);
                    break;

                default:
                    preview.Visible = true;
                    this.Heading = string.Format(Lemoon.Properties.Resources.EditPage, _currentContentType.DisplayName);
                    savedraft.Visible = true;
                    preview.Visible = true;

                    // System files should not be edited
                    if (Content.ContentType.Section != ContentSection.Content || !Content.ContentType.Section.HasValue)
                    {
                        throw new HttpException(403, Lemoon.Properties.Resources.WrongTypeException);
                    }

                    bool hasLoadedType = Content.ContentType.IsLoaded;

                    // The edit right is checked before lock status is inspected.
                    CheckAccess(Content, AccessMask.Edit);

                    ContentStatus status = ContentHelper.GetContentStatus(Content);

                    // An item locked by another edit is refused with a 401 rather than opened.
                    if (status == ContentStatus.Locked)
                    {
                        throw new HttpException(401, Lemoon.Properties.Resources.CheckedOutException);
                    }
                    break;
            }

            // A posted transient draft takes precedence over every action. int.Parse throws if
            // transientID is not a number.
            if (!string.IsNullOrEmpty(_transientID))
            {
                var tempTransientContent = ContentService.GetDraft(int.Parse(_transientID), _languageID);
                if (tempTransientContent != null)
                {
                    _currentDraft = tempTransientContent;
                    _currentCustomPage.OnLoad(tempTransientContent);
                }
            }
            else if (string.IsNullOrEmpty(_action))
            {
                var contentEdit = ContentService.GetDraft(_currentContent.ID, _languageID);

                if (contentEdit == null)
                {
                    if (!_currentContent.IsLocked)
                    {
                        SetMessage(Lemoon.Properties.Resources.Info_LockedForEdit, "info", 3000);
                    }
                    contentEdit = ContentService.Lock(_currentContent.ID, _languageID);
                }
                else
                {
                    // The discard button is offered only when a saved draft already exists to
                    // throw away.
                    discard.Visible = true;
                    discard.OnClientClick = string.Format("if (!window.confirm('{0}')) {{ return false; }} else {{ LemoonForm.setCancelConfirm(true); }}", Lemoon.Properties.Resources.ConfirmCancelAndUndoChanges);
                }

                if (contentEdit != null)
                {
                    title.Value = contentEdit.Title;
                    // Tags are shown comma-separated; Save parses them back with
                    // TagService.FromTagString.
                    tags.Value = string.Join(", ", contentEdit.Tags.ToArray());
                    this.menutitle.Value = contentEdit.ShortTitle;
                    teaser.Value = contentEdit.TeaserInternal;
                    _slug = contentEdit.Slug;
                    this.metadata.LoadMetaData(contentEdit);
                    this.alias.LoadAliases(contentEdit);
                    this.seo.LoadSEO(contentEdit);
                    this.feed.LoadFeed(contentEdit);
                    this.properties.LoadProperties(contentEdit, false);
                    this.visibility.LoadVisibility(contentEdit);
                    _currentDraft = contentEdit;

                    _currentCustomPage.OnLoad(contentEdit);
                }
            }
            else
            {
                // On add or translate, the slug comes from Content, or is empty when there is
                // none.
                _slug = Content == null ? string.Empty : Content.Slug;

                // add or translate
                if (originalLanguage == 0)
                {
                    // A new instance of the content type is created only when no source version
                    // was loaded.
                    _currentDraft = ServiceLocator.Get<Content>(_currentContentType.ID);
                    _currentCustomPage.OnLoad(_currentDraft);
                }
            }

            title.Focus();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // After a postback with an invalid title, the Content tab is flagged so the user can
            // see which tab holds the error. Matching is by the tab's localized text.
            if (this.Page.IsPostBack && !title.IsValid)
            {
                foreach (Web.UI.Admin.WebControls.MenuItem item in ((PageBase)this.Page).TabStrip.Items)
                {
                    if (item.Text == Lemoon.Properties.Resources.Content)
                    {
                        item.HasErrors = true;
                    }
                }
            }
        }

        public void savedraft_Click(object sender, EventArgs e)
        {
            // Save may redirect, in which case the discard setup below does not reach the user.
            Save(true);

            discard.Visible = true;
            discard.OnClientClick = string.Format("if (!window.confirm('{0}')) {{ return false; }} else {{ LemoonForm.setCancelConfirm(true); }}", Lemoon.Properties.Resources.ConfirmCancelAndUndoChanges);
        }

        public void publish_Click(object sender, EventArgs e)
        {
            Save(false);
        }

        public void preview_Click(object sender, EventArgs e)
        {
            // The preview runs only after a successful validation and save. The session keys tell
            // the site to render this item's draft.
            if (Save(true))
            {
                Session["Lemoon.Preview"] = PreviewMode.PreviewDraft;
                Session["Lemoon.Preview.ID"] = _currentID;
                Session["Lemoon.Preview.Language"] = _languageID;

                // The popup URL is the app root, "$", the language id, "/" and the slug. Example:
                // root "/", language 2, slug "about" gives "/$2/about". If the popup is blocked,
                // an alert asks the user to allow popups.
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "preview", string.Format(@"
var popup = window.open('{0}${1}/{2}');
if (popup == null || typeof(popup) == 'undefined') {{
    alert('{3}');
}}
else {{
    popup.focus();
}}
", ResolveUrl("~/"), _currentContent.LanguageID, _currentContent.Slug, Lemoon.Properties.Resources.DisablePopupBlockerPreview), true);
            }
        }

        public void discard_Click(object sender, EventArgs e)
        {
            // Drops the draft, then removes the workflow status metadata if present and saves the
            // item, before returning to its overview.
            ContentService.Discard(_currentContent.ID, _languageID);
            if (_currentContent.MetaData["_lemoon_workflow_status"] != null)
            {
                _currentContent.MetaData.Remove("_lemoon_workflow_status");
                ContentService.Update(_currentContent, false);
            }

            Response.Redirect("~/admin/content/default.aspx?id=" + _currentContent.ID);
        }

        public void cancel_Click(object sender, EventArgs e)
        {
            if (_currentContent != null)
            {
                // The lock is released only when no draft exists; a saved draft stays in place on
                // cancel.
                var contentEdit = ContentService.GetDraft(_currentContent.ID, _currentContent.LanguageID);

                if (contentEdit == null)
                {
                    ContentService.Unlock(_currentContent.ID, _currentContent.LanguageID);
                }

                Response.Redirect("~/admin/content/default.aspx?id=" + _currentContent.ID);
            }
            else
            {
                Response.Redirect("~/admin/content/default.aspx");
            }
        }

        /// <summary>
        /// Returns true whenever the page validators pass, even if AddContent or UpdateContent
        /// caught a ValidationException. Add and translate go to AddContent unless a transient
        /// draft exists, in which case that draft is updated. Every other action updates
        /// _currentDraft.
        /// </summary>
        private bool Save(bool isDraft)
        {
            if (this.Page.IsValid)
            {
                try
                {
                    if (_action == "add" || _action == "translate")
                    {
                        if (string.IsNullOrEmpty(_transientID))
                        {
                            AddContent(isDraft);
                        }
                        else
                        {
                            UpdateContent(isDraft);
                        }
                    }
                    else
                    {
                        UpdateContent(isDraft);
                    }
                }
                catch (WorkflowException ex)
                {
                    _log.Debug(string.Format("{0} is in a workflow and was not published for user {1}", ex.Draft.Title, User.Name));
                    Response.Redirect("~/admin/content/default.aspx?id=" + ex.Draft.ID);
                }

                return true;
            }

            // Page validators failed: a general alert is shown and false is returned, so preview
            // does not open.
            SetMessage(Lemoon.Properties.Resources.ValidationError, "alert", 5000);
            return false;
        }

        private void AddContent(bool isDraft)
        {
            Content addContent;

            // A translation is a new instance of the source's type. It takes the target language
            // and copies parent, weight and allowed children from the source.
            if (_action == "translate")
            {
                addContent = ServiceLocator.Get<Content>(_currentContent.ContentTypeID);
                addContent.LanguageID = this._languageID;
                addContent.ParentID = _currentContent.ParentID;
                addContent.Weight = _currentContent.Weight;
                addContent.AllowedChildrenInternal = _currentContent.AllowedChildren;
            }
            else
            {
                addContent = ServiceLocator.Get<Content>(_contentTypeID);

                int languageID = 0;
                // Example: lid=3 creates content in language 3 with no parent set. Without a valid
                // lid, the new item becomes a child of the current content.
                if (!string.IsNullOrEmpty(Request.QueryString["lid"]) && int.TryParse(Request.QueryString["lid"], out languageID))
                {
                    addContent.LanguageID = languageID;
                }
                else
                {
                    addContent.ParentID = _currentContent.ID;
                }
            }

            addContent.Title = title.Value;
            // An empty tag box stores null rather than an empty list.
            addContent.Tags = string.IsNullOrEmpty(tags.Value) ? null : TagService.FromTagString(tags.Value);

            addContent.ShortTitle = menutitle.Value;
            addContent.TeaserInternal = teaser.Value;

            addContent.MetaData = metadata.SetMetaData(addContent);
            seo.SetSEO(addContent);
            feed.SetFeed(addContent);
            properties.SetProperties(addContent);
            visibility.SetVisibility(addContent);
            // The custom control's OnSave runs after the common fields and tab controls are
            // applied, so any property it sets wins.
            _currentCustomPage.OnSave(addContent);

            try
            {
                if (isDraft)
                {
                    // A translation draft takes the source item's id and is marked transient,
                    // which ties it to the existing item until it is published.
                    if (_action == "translate")
                    {
                        addContent.ID = _currentID;
                        addContent.IsTransient = true;
                    }
                    ContentService.SaveDraft(addContent);
                    // Aliases are set after the save; the redirect uses addContent.ID as it stands
                    // after the save.
                    alias.SetAliases(addContent);
                    Response.Redirect("~/admin/content/edit.aspx?id=" + addContent.ID + "&l=" + _languageID);
                }
                else
                {
                    if (_action == "translate")
                    {
                        // Publishing a translation attaches it to the existing item. A new item is
                        // inserted instead, and its permissions are copied afterwards.
                        ContentService.AddTranslation(_currentContent.ID, addContent);
                    }
                    else
                    {
                        ContentService.Insert(addContent);

                        int languageID = 0;
                        if (!string.IsNullOrEmpty(Request.QueryString["lid"]) && int.TryParse(Request.QueryString["lid"], out languageID))
                        {
                            // sets permissions from parent language version of this page, if any
                            ContentHelper.InheritPermissions(languageID, null, addContent.ID);
                        }
                        else
                        {
                            // set permissions from current page
                            ContentHelper.InheritPermissions(null, _currentContent.ID, addContent.ID);
                        }
                    }
                    alias.SetAliases(addContent);
                    Response.Redirect("~/admin/content/default.aspx?id=" + addContent.ID);
                }
            }
            catch (ValidationException ex)
            {
                // No redirect happens, so the form renders again with the errors on its fields.
                SetErrorMessages(ex);
            }
        }

        private void UpdateContent(bool isDraft)
        {
            // Follows the same field order as AddContent, with the custom control's OnSave last.
            _currentDraft.Title = title.Value;
            _currentDraft.Tags = string.IsNullOrEmpty(tags.Value) ? null : TagService.FromTagString(tags.Value);

            _currentDraft.ShortTitle = menutitle.Value;
            _currentDraft.TeaserInternal = teaser.Value;

            _currentDraft.MetaData = metadata.SetMetaData(_currentDraft);
            seo.SetSEO(_currentDraft);
            feed.SetFeed(_currentDraft);
            properties.SetProperties(_currentDraft);
            visibility.SetVisibility(_currentDraft);
            _currentCustomPage.OnSave(_currentDraft);

            try
            {
                // The draft is always saved first; publishing happens only when isDraft is false.
                ContentService.SaveDraft(_currentDraft);
                alias.SetAliases(_currentDraft);

                if (!isDraft)
                {
                    ContentService.Publish(_currentDraft, true);

                    // A transient draft becomes real content when published, so it inherits
                    // permissions from its parent page or, without a parent, from the language
                    // version.
                    if (_currentDraft.IsTransient)
                    {
                        if (_currentDraft.ParentID != null)
                        {
                            // sets permissions from parent page
                            ContentHelper.InheritPermissions(null, _currentDraft.ParentID, _currentDraft.ID);
                        }
                        else
                        {
                            // sets permissions from parent language version of this page, if any
                            ContentHelper.InheritPermissions(_currentDraft.LanguageID, null, _currentDraft.ID);
                        }
                    }

                    Response.Redirect("~/admin/content/default.aspx?id=" + _currentDraft.ID);
                }
                else
                {
                    // A draft save keeps the user on the page with a short info message.
                    SetMessage(Lemoon.Properties.Resources.DraftSavedMessage, "info", 3000);
                }
            }
            catch (ValidationException ex)
            {
                SetErrorMessages(ex);
            }
        }

        /// <summary>
        /// Looks for "&lt;ctid&gt;.ascx" first under ~/lemoon/content/edit, then under
        /// ~/admin/content/edit, and otherwise uses default.ascx. Example: ctid "Article" looks for
        /// "Article.ascx". Any exception, such as a failed cast to EditContentBase, is caught; its
        /// message goes out through error and null is returned.
        /// </summary>
        private EditContentBase LoadContentTypeControl(string contentTypeID, out string error)
        {
            EditContentBase contentTypePage = null;
            error = null;
            try
            {
                string control = contentTypeID + ".ascx";

                // Loading in order: /lemoon/content/edit -> /admin/content/edit -> /admin/content/edit/default
                // This allows us to first load a default control in /lemoon/content/edit, which you can override afterwards
                if (System.IO.File.Exists(Server.MapPath("~/lemoon/content/edit/" + control)))
                {
                    contentTypePage = (EditContentBase)this.LoadControl("~/lemoon/content/edit/" + control);
                }
                else if (System.IO.File.Exists(Server.MapPath("~/admin/content/edit/" + control)))
                {
                    contentTypePage = (EditContentBase)this.LoadControl("~/admin/content/edit/" + control);
                }
                else
                {
                    contentTypePage = (EditContentBase)this.LoadControl("~/admin/content/edit/default.ascx");
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return contentTypePage;
        }

        private void SetErrorMessages(ValidationException ex)
        {
            // The tab controls pick out their own errors first.
            this.properties.SetErrorMessages(ex);
            this.visibility.SetErrorMessages(ex);
            this.seo.SetErrorMessages(ex);
            this.alias.SetErrorMessages(ex);

            // Each error is matched by property name to one of the four common fields, or else to
            // a control with that id inside the edit control.
            foreach (ValidationError validation in ex.Errors)
            {
                IFormField cFormField = null;

                if (validation.PropertyName == "Title")
                {
                    cFormField = this.title;
                }
                else if (validation.PropertyName == "Tags")
                {
                    cFormField = this.tags;
                }
                else if (validation.PropertyName == "ShortTitle")
                {
                    cFormField = this.menutitle;
                }
                else if (validation.PropertyName == "Teaser")
                {
                    cFormField = this.teaser;
                }
                else
                {
                    cFormField = PageHelper.FindControlRecursive(this.plh, validation.PropertyName) as IFormField;
                }

                if (cFormField != null)
                {
                    cFormField.ValidationError = validation.ErrorMessage;
                }
                else
                {
                    // The first error with no matching field shows its own message and ends the
                    // loop, so any later errors are not mapped and the general message is skipped.
                    SetMessage(validation.ErrorMessage, "alert", 5000);
                    return;
                }
            }

            SetMessage(Lemoon.Properties.Resources.ValidationError, "alert", 5000);
        }

        /// <summary>
        /// For a loaded type, a RenderAttribute on the Title property can supply the label. With no
        /// attribute, or when GetName returns null, the label falls back to the default Title
        /// resource; an unloaded type always gets that default.
        /// </summary>
        private string GetTitleName(ContentType contentType)
        {
            if (contentType.IsLoaded)
            {
                Type type = contentType.Type;
                var prop = System.ComponentModel.TypeDescriptor.GetProperties(type).Cast<System.ComponentModel.PropertyDescriptor>().SingleOrDefault(x => x.Name == "Title");
                var render = prop.Attributes.OfType<RenderAttribute>().FirstOrDefault();
                if (render == null)
                {
                    return Lemoon.Properties.Resources.Title;
                }
                return render.GetName() ?? Lemoon.Properties.Resources.Title;
            }

            return Lemoon.Properties.Resources.Title;
        }

        /// <summary>
        /// Uses the same lookup as GetTitleName, but returns the attribute's description, or null
        /// when there is no RenderAttribute.
        /// </summary>
        private string GetTitleDesc(Type type)
        {
            var prop = System.ComponentModel.TypeDescriptor.GetProperties(type).Cast<System.ComponentModel.PropertyDescriptor>().SingleOrDefault(x => x.Name == "Title");
            var render = prop.Attributes.OfType<RenderAttribute>().FirstOrDefault();
            if (render == null)
            {
                return null;
            }
            return render.GetDescription();
        }
    }
}
