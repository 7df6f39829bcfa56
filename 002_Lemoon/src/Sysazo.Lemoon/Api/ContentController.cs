/*
 * Serves the admin interface's JSON endpoints for content: it fetches single items and children,
 * builds context menus and navigation trees, deletes content and translations, and fills the
 * dashboard lists (updated, latest, form results, drafts, locked items, comments, workflow items
 * and statistics). It also compiles content types posted from the designer, switches the admin
 * language by cookie, and runs cut, copy and paste between requests. All data access goes through
 * services that the constructor resolves from the service locator and keeps in fields. The
 * clipboard lives in Session["clipboard"]. SetClipboard writes it, GetMenu and GetClipboardStatus
 * read it, and ProcessClipboard consumes and clears it, so a paste only works after a cut or copy
 * in the same session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using Sysazo.Core;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Core.Security;
using Sysazo.Core.Services;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Modules.CoreModule;
using Sysazo.Lemoon.Modules.FormModule;
using Sysazo.Lemoon.Modules.WorkflowModule;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Services;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;

namespace Sysazo.Lemoon.Api
{
    /// <summary>
    /// HandleError is the MVC exception filter, so an exception that escapes any action here, such
    /// as one thrown by a service call, is handled by the error view rather than by these JSON
    /// responses.
    /// </summary>
    [HandleError]
    public class ContentController : Controller
    {
        #region Fields

        /// <summary>
        /// Cookie name under which SetLanguage stores the language ID of the site the admin picked.
        /// </summary>
        private const string AdminSiteCookie = "Lemoon.Admin.Site.LanguageID";
        /// <summary>
        /// Service references are assigned only in the constructor and never reassigned, so every
        /// action of one controller instance uses the same service objects.
        /// </summary>
        private ContentService _contentService;
        private ContentTypeService _contentTypeService;
        private CommentService _commentService;
        private UserService _userService;
        private SiteService _siteService;
        /// <summary>
        /// Named after menus but holds the tree service, and every tree action builds its result
        /// with it.
        /// </summary>
        private TreeViewService _menuService;
        private PermissionService _permissionService;
        private PluginService _pluginService;
        private PolicyService _policyService;

        #endregion

        #region Constructor

        /// <summary>
        /// Resolves each service once per controller instance, so the actions never look up
        /// services themselves.
        /// </summary>
        public ContentController()
        {
            _contentService = Sysazo.Core.Services.ServiceLocator.Get<ContentService>();
            _contentTypeService = Sysazo.Core.Services.ServiceLocator.Get<ContentTypeService>();
            _commentService = Sysazo.Core.Services.ServiceLocator.Get<CommentService>();
            _userService = Sysazo.Core.Services.ServiceLocator.Get<UserService>();
            _siteService = Sysazo.Core.Services.ServiceLocator.Get<SiteService>();
            _menuService = Sysazo.Core.Services.ServiceLocator.Get<TreeViewService>();
            _permissionService = Sysazo.Core.Services.ServiceLocator.Get<PermissionService>();
            _pluginService = Sysazo.Core.Services.ServiceLocator.Get<PluginService>();
            _policyService = Sysazo.Core.Services.ServiceLocator.Get<PolicyService>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the content with the given ID as JSON. Json(data) without
        /// JsonRequestBehavior.AllowGet refuses GET requests, so this action and the others here
        /// answer only non-GET calls.
        /// </summary>
        public JsonResult Get(int id)
        {
            return Json(_contentService.Get<Content>(id));
        }

        /// <summary>
        /// Serializes the children list that the content service returns for the given parent ID.
        /// </summary>
        public JsonResult GetChildren(int id)
        {
            return Json(_contentService.GetChildren(id));
        }

        /// <summary>
        /// Builds the context menu for one tree node. Each item is first enabled from the user's
        /// permission on the content ID, then narrowed by the content's lock or translation status,
        /// and finally the node kind picks which items are sent. For example, a node that is
        /// neither the site nor opened with menuType "children" and is Locked gets checkout, cut,
        /// copy, delete and properties disabled, while paste keeps its permission-based state.
        /// </summary>
        public JsonResult GetMenu(int id, int languageID, bool isSite, string menuType)
        {
            var items = new List<MenuItem>();
            var content = _contentService.Get(id);
            var checkoutItem = new MenuItem()
            {
                Text = Resources.Checkout,
                Enabled = _permissionService.HasPermission(EntityType.Content, id, AccessMask.Edit)
            };
            var cutItem = new MenuItem()
            {
                Text = Resources.Cut,
                Enabled = _permissionService.HasPermission(EntityType.Content, id, AccessMask.Delete),
                HRef = "javascript:void(0);",
                OnClick = "LemoonClipboard.cut(" + id + ")"
            };
            var copyItem = new MenuItem()
            {
                Text = Resources.Copy,
                Enabled = _permissionService.HasPermission(EntityType.Content, id, AccessMask.Read),
                HRef = "javascript:void(0);",
                OnClick = "LemoonClipboard.copy(" + id + ")"
            };
            // Paste needs create permission plus a clipboard item cut or copied in the "site"
            // area, so items taken from the file area never enable it here. On the site node it
            // pastes to ID 0, which ProcessClipboard treats as the site root.
            var pasteItem = new MenuItem()
            {
                Text = Resources.Paste,
                Enabled = _permissionService.HasPermission(EntityType.Content, id, AccessMask.Create) && Session["clipboard"] != null &&
                          ((ClipBoardItem)Session["clipboard"]).Area == "site",
                HRef = "javascript:void(0);",
                OnClick = isSite ? "LemoonClipboard.paste(0)" : "LemoonClipboard.paste(" + id + ")",
                ID = "clip_paste"
            };
            var deleteItem = new MenuItem()
            {
                Text = Resources.Delete,
                Enabled = _permissionService.HasPermission(EntityType.Content, id, AccessMask.Delete),
                HRef = "javascript:void(0);"
            };
            var propertiesItem = new MenuItem()
            {
                Text = Resources.Properties,
                Enabled = _permissionService.HasPermission(EntityType.Content, id, AccessMask.Edit),
                HRef = PathHelper.ResolveUrl("~/admin/content/properties.aspx?id=" + id)
            };

            // When the ID matches no content, the items keep only their permission-based state and
            // delete gets no click handler.
            if (content != null)
            {
                switch (ContentHelper.GetContentStatus(content))
                {
                    // Editable only points checkout at the edit page for the content type and
                    // leaves every Enabled flag as the permissions set it.
                    case ContentStatus.Editable:
                        checkoutItem.Text = Resources.Checkout;
                        checkoutItem.HRef = PathHelper.ResolveEditUrl(content.ContentType, false);
                        break;
                    // Locked by the current user: checkout becomes "continue editing" and delete,
                    // properties, copy and cut are switched off. Paste keeps its permission-based
                    // state.
                    case ContentStatus.LockedByMe:
                        checkoutItem.Text = Resources.ContinueEdit;
                        checkoutItem.HRef = PathHelper.ResolveEditUrl(content.ContentType, false);
                        deleteItem.Enabled = false;
                        propertiesItem.Enabled = false;
                        copyItem.Enabled = false;
                        cutItem.Enabled = false;
                        break;
                    // Locked by someone else: checkout is disabled as well, with its link replaced
                    // by a no-op so it cannot navigate.
                    case ContentStatus.Locked:
                        checkoutItem.Enabled = false;
                        checkoutItem.HRef = "javascript:void(0);";
                        deleteItem.Enabled = false;
                        propertiesItem.Enabled = false;
                        copyItem.Enabled = false;
                        cutItem.Enabled = false;
                        break;
                    // Fallback is the most restrictive status: on top of the Locked restrictions,
                    // paste is disabled too.
                    case ContentStatus.Fallback:
                        checkoutItem.Enabled = false;
                        checkoutItem.HRef = "javascript:void(0);";
                        deleteItem.Enabled = false;
                        propertiesItem.Enabled = false;
                        copyItem.Enabled = false;
                        cutItem.Enabled = false;
                        pasteItem.Enabled = false;
                        break;
                    // For Transient content, checkout and delete stay usable only when the content
                    // is in the requested language. For example, content with LanguageID 2 viewed
                    // with languageID 1 loses both.
                    case ContentStatus.Transient:
                        propertiesItem.Enabled = false;
                        copyItem.Enabled = false;
                        cutItem.Enabled = false;
                        pasteItem.Enabled = false;

                        if (content.LanguageID != languageID)
                        {
                            checkoutItem.Enabled = false;
                            checkoutItem.HRef = "javascript:void(0);";
                            deleteItem.Enabled = false;
                        }

                        break;
                }

                // The page to return to after a delete. For content 12 whose parent is 5 this is
                // "admin/content/?id=5". Root-level content in language 1 returns to
                // "admin/site/?lid=1".
                var returnUrl = string.Empty;
                if (content.Parent != null)
                    returnUrl = "admin/content/?id=" + content.Parent.ID;
                else
                    returnUrl = "admin/site/?lid=" + languageID;

                // The {phrase}, {id} and {returnUrl} placeholders are filled from the anonymous
                // object's properties. The doubled braces mark the braces of the JavaScript block,
                // which wraps the deleteContent call in a confirmation dialog.
                deleteItem.OnClick = StringHelper.NamedFormat("if (window.confirm('{phrase}')) {{ deleteContent({id}, Lemoon.RootUrl() + '{returnUrl}') }}", new
                {
                    phrase = Resources.ConfirmDeleteContent,
                    id = id,
                    returnUrl = returnUrl
                });
            }

            // The site node gets only two items: checkout, relabelled Edit and linked to the site
            // edit page, which is hidden without the ManageSite policy, and paste into the root.
            if (isSite)
            {
                checkoutItem.Text = Resources.Edit;
                checkoutItem.HRef = PathHelper.ResolveUrl("~/admin/manage/site/edit.aspx?lid=" + languageID + "&source=site");
                checkoutItem.Visible = _policyService.HasPolicy(Policy.ManageSite);

                items.Add(checkoutItem);
                items.Add(pasteItem);
            }
            else
            {
                items.Add(checkoutItem);

                // Menus opened with type "children" leave out cut, copy and paste, keeping only
                // checkout, delete and properties.
                if (menuType != "children")
                {
                    items.Add(cutItem);
                    items.Add(copyItem);
                    items.Add(pasteItem);
                }

                items.Add(deleteItem);
                items.Add(propertiesItem);
            }

            return Json(items);
        }

        /// <summary>
        /// Shared by both ID-based tree actions. The requested language is replaced by the
        /// content's own language only when the content exists and belongs to the shared site's
        /// language. No selected ID is passed, since the tree is rooted at the given ID.
        /// </summary>
        private TreeViewItem GetTreeInternal(int languageid, int id, string rootPath, string rootPathForSite, bool fileArchive)
        {
            var content = _contentService.Get<Content>(id);
            if (content != null && _siteService.GetShared().LanguageID == content.LanguageID)
                languageid = content.LanguageID;

            return _menuService.GetTree(languageid, id, null, rootPath, rootPathForSite, fileArchive);
        }

        /// <summary>
        /// A languageid of 0 means the language of the current site.
        /// </summary>
        public JsonResult GetTreeWithLanguage(int languageid, int id, string rootPath, string rootPathForSite, bool fileArchive)
        {
            if (languageid == 0)
                languageid = SysazoContext.Current.Site.LanguageID;

            return Json(GetTreeInternal(languageid, id, rootPath, rootPathForSite, fileArchive));
        }

        /// <summary>
        /// Same tree as GetTreeWithLanguage, always starting from the current site's language.
        /// </summary>
        public JsonResult GetTree(int id, string rootPath, string rootPathForSite, bool fileArchive)
        {
            return Json(GetTreeInternal(SysazoContext.Current.Site.LanguageID, id, rootPath, rootPathForSite, fileArchive));
        }

        /// <summary>
        /// Builds the tree for a whole site, with a null root ID. Unlike the ID-based variants, it
        /// passes selectedID through to the tree service.
        /// </summary>
        public JsonResult GetTreeBySite(int languageID, string rootPath, string rootPathForSite, bool fileArchive, int? selectedID)
        {
            return Json(_menuService.GetTree(languageID, null, selectedID, rootPath, rootPathForSite, fileArchive));
        }

        /// <summary>
        /// Always answers "ok". A failure inside SetDefault surfaces as an exception, not as an
        /// error status.
        /// </summary>
        public JsonResult SetDefaultSite(int siteID)
        {
            _siteService.SetDefault(siteID);

            return Json(new JsonResponse
            {
                Status = "ok"
            });
        }

        /// <summary>
        /// With a bulk value, the single contentID is ignored and reused as the parse target for
        /// each comma-separated entry. Entries that are not integers are skipped without error, so
        /// "4,x,7" deletes 4 and 7 and still answers "ok".
        /// </summary>
        public JsonResult Delete(int contentID, string bulk)
        {
            if (string.IsNullOrEmpty(bulk))
            {
                _contentService.Delete(contentID);
            }
            else
            {
                foreach (var id in bulk.Split(','))
                {
                    if (int.TryParse(id, out contentID))
                        _contentService.Delete(contentID);
                }
            }
            return Json(new JsonResponse
            {
                Status = "ok"
            });
        }

        /// <summary>
        /// Removes the translation of the content in the given language and always reports "ok".
        /// </summary>
        public JsonResult RemoveTranslation(int contentID, int languageID)
        {
            _contentService.Remove(contentID, languageID);

            return Json(new JsonResponse
            {
                Status = "ok"
            });
        }

        /// <summary>
        /// Answers Status "1" when the content for the slug is the site's default page or lies
        /// below it, checking the item itself first and then each ancestor. Anything else answers
        /// "0", including a slug with no content or a site without a default page.
        /// </summary>
        public JsonResult HasDefaultPage(string slug)
        {
            var content = _contentService.GetBySlug<Content>(slug);
            if(content != null)
            {
                if (content.ID == content.Site.DefaultContentID && content.Site.DefaultContentID != null)
                    return Json(new JsonResponse { Status = "1" });

                foreach (var ancestor in content.Ancestors)
                {
                    if (ancestor.ID == content.Site.DefaultContentID && content.Site.DefaultContentID != null)
                        return Json(new JsonResponse { Status = "1" });
                }
            }

            return Json(new JsonResponse { Status = "0" });
        }

        /// <summary>
        /// Turns the content type designer's posted form into a setting plus generated code for
        /// each field, then saves and compiles it through DesignHelper.Save. The answer always
        /// carries status, message and name, and name is the identifier derived from the display
        /// name.
        /// </summary>
        public JsonResult SaveContentType()
        {
            var status = "ok";
            var message = string.Empty;
            var name = string.Empty;

            var sb = new StringBuilder();
            short order = 0;

            var setting = new ContentTypeSetting();
            setting.Name = Request.Form["setting_name"];
            setting.DisplayName = Request.Form["setting_displayname"];
            setting.Description = Request.Form["setting_description"];
            setting.Namespace = Request.Form["setting_namespace"];
            setting.LabelAlignment = Request.Form["setting_alignment"];
            setting.Type = Request.Form["setting_formtype"];

            // The display name is required. A form template gets its own message, and nothing is
            // compiled.
            if (string.IsNullOrEmpty(setting.DisplayName))
            {
                if (setting.Type == "form")
                    return Json(new { status = "error", message = Resources.SpecifyNameForFormTemplate, name = string.Empty });

                return Json(new { status = "error", message = Resources.SpecifyNameForContentType, name = string.Empty });
            }

            // The posted setting_name is overwritten: the stored name is always the identifier
            // made from the display name.
            name = CompilationHelper.ToIdentifier(setting.DisplayName);
            setting.Name = name;

            // Each posted fieldindex value is the key of one field's inputs, such as
            // field_{key}_id. order counts the fields from 1 in posted order, while index is the
            // parsed key, or 0 if it is not a number. Posting keys "3" then "1" gives field 3
            // order 1 and field 1 order 2.
            var fields = Request.Form.GetValues("fieldindex");
            var fieldId = string.Empty;
            if (fields != null)
            {
                foreach (var key in fields)
                {
                    order++;
                    short index;
                    short.TryParse(key, out index);
                    fieldId = Request.Form["field_" + key + "_id"];

                    // The first field that fails to build stops the whole save, and the error
                    // names that field's posted ID together with the exception message.
                    try
                    {
                        var field = DesignHelper.CreatePersistedField(Request.Form, index, order);
                        sb.AppendLine(DesignHelper.ToCode(field));
                    }
                    catch (Exception ex)
                    {
                        return Json(new { status = "error", message = string.Format(Resources.ValidationErrorField, fieldId, ex.Message), name = string.Empty });
                    }
                }
            }

            var results = DesignHelper.Save(sb, setting);

            // Only the first five entries of the compiler error collection are listed. The
            // collection can hold warnings as well as errors, and each entry is formatted with its
            // file, line, column and text.
            if (results.Errors.HasErrors)
            {
                status = "error";
                var errors = new StringBuilder();
                errors.Append(Resources.CompilationErrorField);
                var amount = 0;

                foreach (CompilerError ce in results.Errors)
                {
                    errors.AppendFormat(Resources.CompilationErrorLine, ce.FileName, ce.Line, ce.Column, ce.ErrorText);

                    amount++;
                    if (amount == 5)
                        break;
                }

                message = errors.ToString();
            }

            return Json(new { status = status, message = message, name = name });
        }

        /// <summary>
        /// Stores the admin language in a one-year cookie, but only when a site with that language
        /// exists. A new cookie is added if the request has none, otherwise it is replaced. The
        /// redirect happens in every case.
        /// </summary>
        public void SetLanguage(int languageID, string returnUrl)
        {
            var site = _siteService.GetAll().FirstOrDefault(s => s.LanguageID == languageID);

            if (site != null)
            {
                var cookie = new HttpCookie(AdminSiteCookie, site.LanguageID.ToString());
                cookie.Expires = DateTime.Now.AddYears(1);

                if (Request.Cookies[AdminSiteCookie] == null)
                    Response.Cookies.Add(cookie);
                else
                    Response.Cookies.Set(cookie);
            }

            // The return URL arrives encoded. After decoding it is followed only if
            // IsLocalRedirect accepts it, otherwise the user goes to the application root.
            var target = Server.UrlDecode(returnUrl);
            Response.Redirect(IsLocalRedirect(target) ? target : SysazoContext.Current.ApplicationPath);
        }

        private static bool IsLocalRedirect(string url)
        {
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url.Trim(), UriKind.RelativeOrAbsolute, out uri) || uri.IsAbsoluteUri)
                return false;

            return !url.Trim().Replace('\\', '/').StartsWith("//");
        }

        /// <summary>
        /// Puts preview mode, the content ID and the language into the session and returns the slug
        /// in the message. When the content does not exist in that language, the session is left
        /// unchanged.
        /// </summary>
        public JsonResult Preview(int contentID, int languageID)
        {
            var content = _contentService.Get(contentID, languageID);

            if (content != null)
            {
                Session["Lemoon.Preview"] = PreviewMode.Preview;
                Session["Lemoon.Preview.ID"] = contentID;
                Session["Lemoon.Preview.Language"] = languageID;

                return Json(new { status = "ok", message = content.Slug });
            }

            return Json(new JsonResponse
            {
                Status = "error",
                Message = Resources.PageCouldNotBeFound
            });
        }

        /// <summary>
        /// Pages through content ordered by modification date, newest first, including transient
        /// items but excluding non-searchable ones. Only the page settings of the incoming query
        /// are used. In the output, Title carries the slug and Name the content title.
        /// </summary>
        public JsonResult GetUpdated(Sysazo.Core.Search.Query query)
        {
            var contentQuery = new ContentQuery()
            {
                SearchUnPublished = null,
                SearchNonSearchable = false,
                SearchTransient = true,
            };
            contentQuery.PageIndex = query.PageIndex;
            contentQuery.PageSize = query.PageSize;
            contentQuery.OrderBy.Add(new SortItem() { Column = "Modified", Direction = "DESC" });

            var result = new JsonPagedList<Content>(_contentService.Search(contentQuery));

            // An empty result (PageCount 0) answers with a NoResults error rather than an empty
            // page. TotalPageCount repeats PageCount.
            if (result.PageCount > 0)
            {
                return Json(new
                {
                    HasNextPage = result.HasNextPage,
                    HasPreviousPage = result.HasPreviousPage,
                    TotalItemCount = result.TotalItemCount,
                    PageSize = result.PageSize,
                    PageCount = result.PageCount,
                    PageIndex = result.PageIndex,
                    TotalPageCount = result.PageCount,
                    Data = result.Data.Select(x => new
                    {
                        ID = x.ID,
                        Title = x.Slug,
                        Name = x.Title,
                        Url = ContentHelper.AdminUrl(x),
                        Modified = DateHelper.ToText(x.Modified),
                        ModifiedDate = x.Modified.ToString("g")
                    })
                });
            }
            else
            {
                return Json(new JsonResponse { Status = "error", Message = Resources.NoResults });
            }
        }

        /// <summary>
        /// Same search and response shape as GetUpdated, but ordered by creation date and reporting
        /// Added instead of Modified.
        /// </summary>
        public JsonResult GetLatest(Sysazo.Core.Search.Query query)
        {
            var contentQuery = new ContentQuery()
            {
                SearchUnPublished = null,
                SearchNonSearchable = false,
                SearchTransient = true,
            };
            contentQuery.PageIndex = query.PageIndex;
            contentQuery.PageSize = query.PageSize;
            contentQuery.OrderBy.Add(new SortItem() { Column = "Created", Direction = "DESC" });

            var result = new JsonPagedList<Content>(_contentService.Search(contentQuery));

            if (result.PageCount > 0)
            {
                return Json(new
                {
                    HasNextPage = result.HasNextPage,
                    HasPreviousPage = result.HasPreviousPage,
                    TotalItemCount = result.TotalItemCount,
                    PageSize = result.PageSize,
                    PageCount = result.PageCount,
                    PageIndex = result.PageIndex,
                    TotalPageCount = result.PageCount,
                    Data = result.Data.Select(x => new
                    {
                        ID = x.ID,
                        Title = x.Slug,
                        Name = x.Title,
                        Url = ContentHelper.AdminUrl(x),
                        Added = DateHelper.ToText(x.Created),
                        AddedDate = x.Created.ToString("g")
                    })
                });
            }
            else
            {
                return Json(new JsonResponse { Status = "error", Message = Resources.NoResults });
            }
        }

        /// <summary>
        /// Lists only form content: FormContent plus, through Inherit mode, any type derived from
        /// it, newest first. Unlike the two lists above, it does not exclude non-searchable items.
        /// </summary>
        public JsonResult GetFormResults(Sysazo.Core.Search.Query query)
        {
            var contentQuery = new ContentQuery()
            {
                SearchUnPublished = null,
                SearchNonSearchable = null,
                SearchTransient = true,
            };
            contentQuery.ContentTypes.Add(typeof(FormContent).FullName);
            contentQuery.ContentTypeMode = ContentTypeMode.Inherit;

            contentQuery.PageIndex = query.PageIndex;
            contentQuery.PageSize = query.PageSize;
            contentQuery.OrderBy.Add(new SortItem() { Column = "Created", Direction = "DESC" });

            var result = new JsonPagedList<Content>(_contentService.Search(contentQuery));

            if (result.PageCount > 0)
            {
                return Json(new
                {
                    HasNextPage = result.HasNextPage,
                    HasPreviousPage = result.HasPreviousPage,
                    TotalItemCount = result.TotalItemCount,
                    PageSize = result.PageSize,
                    PageCount = result.PageCount,
                    PageIndex = result.PageIndex,
                    TotalPageCount = result.PageCount,
                    Data = result.Data.Select(x => new
                    {
                        ID = x.ID,
                        Title = x.Slug,
                        Name = x.Title,
                        Url = ContentHelper.AdminUrl(x),
                        Added = DateHelper.ToText(x.Created),
                        AddedDate = x.Created.ToString("g")
                    })
                });
            }
            else
            {
                return Json(new JsonResponse { Status = "error", Message = Resources.NoResults });
            }
        }

        /// <summary>
        /// The user and role searches run with CountOnly and are used only for the Count they leave
        /// on the query objects. A null count is reported as 0. Sites with ID -1 are left out of
        /// the site count.
        /// </summary>
        public JsonResult GetStatistics()
        {
            var userQuery = new UserQuery();
            userQuery.CountOnly = true;
            _userService.Search(userQuery);
            var roleQuery = new RoleQuery();
            roleQuery.CountOnly = true;
            _userService.Search(roleQuery);

            return Json(new
            {
                sites = _siteService.GetAll().Where(x => x.ID != -1).ToList().Count,
                contents = _contentService.GetCount(ContentSection.Content),
                filearchive = _contentService.GetCount(ContentSection.Files),
                users = userQuery.Count == null ? 0 : (int)userQuery.Count,
                roles = roleQuery.Count == null ? 0 : (int)roleQuery.Count,
                comments = _commentService.GetCount()
            });
        }

        /// <summary>
        /// Pages through the current user's drafts in the current site's language, ordered by
        /// modification date. Each entry reports the language of its own site.
        /// </summary>
        public JsonResult GetDrafts(Sysazo.Core.Search.Query query)
        {
            var contentQuery = new DraftQuery();
            contentQuery.PageIndex = query.PageIndex;
            contentQuery.PageSize = query.PageSize;
            contentQuery.UserID = SysazoContext.Current.User.ID;
            contentQuery.LanguageID = SysazoContext.Current.Site.LanguageID;
            contentQuery.OrderBy.Add(new SortItem("Modified", "DESC"));
            var result = new JsonPagedList<Content>(_contentService.Search(contentQuery));

            if (result.PageCount > 0)
            {
                return Json(new
                {
                    HasNextPage = result.HasNextPage,
                    HasPreviousPage = result.HasPreviousPage,
                    TotalItemCount = result.TotalItemCount,
                    PageSize = result.PageSize,
                    PageCount = result.PageCount,
                    PageIndex = result.PageIndex,
                    TotalPageCount = result.PageCount,
                    Data = result.Data.Select(x => new
                    {
                        ID = x.ID,
                        LanguageID = x.Site.LanguageID,
                        Title = x.Slug,
                        Name = x.Title,
                        Modified = DateHelper.ToText(x.Created),
                        ModifiedDate = x.Created.ToString("g")
                    })
                });
            }
            else
            {
                return Json(new JsonResponse { Status = "error", Message = Resources.NoResults });
            }
        }

        /// <summary>
        /// Merges the current user's locked content and drafts into one list, then sorts and pages
        /// it here, because the two results come from separate searches.
        /// </summary>
        public JsonResult GetLocked(Sysazo.Core.Search.Query query)
        {
            // get locked
            var contentQuery = new ContentQuery();
            contentQuery.PageIndex = 0;
            contentQuery.PageSize = 0;
            contentQuery.SearchLocked = true;
            contentQuery.LockedByID = SysazoContext.Current.User.ID;
            contentQuery.SearchUnPublished = null;
            contentQuery.SearchNonSearchable = null;
            contentQuery.OrderBy.Add(new SortItem("Modified", "DESC"));
            var lockedResult = _contentService.Search(contentQuery);

            // get drafts
            var draftQuery = new DraftQuery();
            draftQuery.PageIndex = 0;
            draftQuery.PageSize = 0;
            draftQuery.UserID = SysazoContext.Current.User.ID;
            draftQuery.LanguageID = SysazoContext.Current.Site.LanguageID;
            draftQuery.OrderBy.Add(new SortItem("Modified", "DESC"));
            var draftResult = _contentService.Search(draftQuery);

            // merge result
            var list = new List<Content>();
            list.AddRange(draftResult);
            foreach (var x in lockedResult)
            {
                if (!list.Exists(l => l.ID == x.ID))
                    list.Add(x);
            }

            // get the paging correct
            var result = new JsonPagedList<Content>(new PagedList<Content>(list.OrderByDescending(x => x.Locked ?? x.Modified).Skip(query.PageIndex * query.PageSize).Take(query.PageSize).ToList(), query.PageIndex, query.PageSize,list.Count));

            if(result.PageCount > 0)
            {
                return Json(new
                {
                    HasNextPage = result.HasNextPage,
                    HasPreviousPage = result.HasPreviousPage,
                    TotalItemCount = result.TotalItemCount,
                    PageSize = result.PageSize,
                    PageCount = result.PageCount,
                    PageIndex = result.PageIndex,
                    TotalPageCount = result.PageCount,
                    Data = result.Data.Select(x => new
                    {
                        ID = x.ID,
                        Title = x.Slug,
                        Name = x.Title,
                        Modified = DateHelper.ToText(x.Locked ?? x.Modified),
                        ModifiedDate = (x.Locked ?? x.Modified).ToString("g")
                    })
                });
            }
            else
            {
                return Json(new JsonResponse { Status = "error", Message = Resources.NoResults });
            }
        }

        /// <summary>
        /// Pages through comments for the current site's language, newest first. Unlike the content
        /// lists, it checks TotalItemCount for emptiness and sends no TotalPageCount.
        /// </summary>
        public JsonResult GetComments(Sysazo.Core.Search.Query query)
        {
            var commentQuery = new CommentQuery();
            commentQuery.PageIndex = query.PageIndex;
            commentQuery.PageSize = query.PageSize;
            commentQuery.LanguageID = SysazoContext.Current.Site.LanguageID;
            commentQuery.OrderBy.Add(new SortItem("Created", "DESC"));
            var result = new JsonPagedList<Comment>(_commentService.Search(commentQuery));

            if (result.TotalItemCount > 0)
            {
                return Json(new
                {
                    HasNextPage = result.HasNextPage,
                    HasPreviousPage = result.HasPreviousPage,
                    TotalItemCount = result.TotalItemCount,
                    PageSize = result.PageSize,
                    PageCount = result.PageCount,
                    PageIndex = result.PageIndex,
                    Data = result.Data.Select(x => new
                    {
                        ID = x.ID,
                        Title = x.Title,
                        Date = x.Modified.ToString("g"),
                        Name = DateHelper.ToText(x.Modified),
                        By = StringHelper.NamedFormat(Resources.FromNameOnContent, new
                        {
                            userUrl = string.IsNullOrEmpty(x.Name) ? HttpUtility.HtmlEncode(x.CreatedBy.DisplayName) : (string.IsNullOrEmpty(x.Url) ? HttpUtility.HtmlEncode(x.Name) : string.Format("<a href=\"{0}\" title=\"{0}\" rel=\"external nofollow\">{1}</a>", HttpUtility.HtmlAttributeEncode(x.Url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ? x.Url : "http://" + x.Url), HttpUtility.HtmlEncode(x.Name))),
                            contentUrl = string.Format("<a href=\"{0}admin/content/default.aspx?id={1}#c{2}\" title=\"{3}\">{3}</a>", SysazoContext.Current.ApplicationPath, x.ContentID, x.ID, ContentHelper.MenuTitle(x.Content))
                        }),
                        Content = StringHelper.Ellipsis(Sysazo.Core.Helpers.HtmlHelper.StripHtml(x.Body), 200),
                        SimpleStatus = x.Status.ToString().ToLower(),
                        Status = Sysazo.Core.Properties.Resources.ResourceManager.GetString("CommentStatus_" + Enum.GetName(typeof(CommentStatus), x.Status))
                    })
                });
            }
            else
            {
                return Json(new JsonResponse { Status = "error", Message = Resources.NoResults });
            }
        }

        /// <summary>
        /// Collects workflow items that concern the current user: rejected items the user has
        /// locked, and pending items the user may review. Sources are drafts and stored content
        /// carrying the workflow status metadata. If the workflow plugin is missing or disabled,
        /// the action answers with an error.
        /// </summary>
        public JsonResult GetWorkflowItems(int pageIndex, int pageSize)
        {
            var workflowPlugin = _pluginService.Get<WorkflowPlugin>();
            if (workflowPlugin != null && workflowPlugin.IsEnabled)
            {
                var drafts = new DraftQuery();
                var items = _contentService.Search(drafts).Where(x => x.MetaData["_lemoon_workflow_status"] as string == "Pending" || x.MetaData["_lemoon_workflow_status"] as string == "Rejected").ToList();

                var pending = new PersistedValue();
                pending.Name = "_lemoon_workflow_status";
                pending.Value = "Pending";
                var query = new ContentQuery()
                {
                    SearchNonSearchable = null,
                    SearchUnPublished = null,
                    MetaDataValue = pending
                };

                // ToList runs the "Pending" search before the shared pending object is changed to
                // "Rejected" and reused for the second search. Without it, both searches would see
                // the later value.
                items.AddRange(_contentService.Search(query).ToList());

                pending.Value = "Rejected";
                query.MetaDataValue = pending;

                items.AddRange(_contentService.Search(query).ToList());

                // The filter keeps rejected items only if the current user holds their lock, and
                // pending items only if the plugin counts the user as a reviewer. The result is
                // newest first by modification date.
                items = items.Where(x => (x.LockedByID == SysazoContext.Current.User.ID && x.MetaData["_lemoon_workflow_status"] as string == "Rejected") || (workflowPlugin.IsReviewer(x) && x.MetaData["_lemoon_workflow_status"] as string == "Pending")).OrderByDescending(x => x.Modified).Distinct().ToList();

                if (items.Count > 0)
                {
                    // Paging is done here. With 12 items, pageSize 5 and pageIndex 1, a next page
                    // exists because 12 > 10, and items 5 to 9 are returned.
                    bool hasNextPage = (items.Count > pageSize * pageIndex + pageSize);
                    bool hasPrevPage = (pageIndex > 0);

                    items = items.Skip(pageSize * pageIndex).Take(pageSize).ToList();

                    return Json(new
                    {
                        HasNextPage = hasNextPage,
                        HasPreviousPage = hasPrevPage,
                        Data = items.Select(x => new
                        {
                            Url = SysazoContext.Current.ApplicationPath + "admin/content/default.aspx?id=" + x.ID,
                            Title = x.Title,
                            Name = StringHelper.Ellipsis(x.Title, 25),
                            Date = DateHelper.ToText(x.Modified),
                            State = x.MetaData["_lemoon_workflow_status"] as string == "Pending" ? Resources.Pending : Resources.Rejected
                        })
                    });
                }
                else
                {
                    return Json(new JsonResponse { Status = "error", Message = Resources.NoResults });
                }
            }

            return Json(new JsonResponse { Status = "error", Message = "Workflow is not activated" });
        }

        /// <summary>
        /// Outside the file area, the content must exist in the requested language itself,
        /// otherwise the call fails with MoveCopyNoTranslation. A successful call replaces any
        /// earlier clipboard item in the session.
        /// </summary>
        public JsonResult SetClipboard(int languageID, int contentID, string area, bool isCopy)
        {
            var content = _contentService.Get(contentID, languageID);

            if (content != null)
            {
                if (area != "file" && content.LanguageID != languageID)
                {
                    return Json(new JsonResponse
                    {
                        Status = "error",
                        Message = Resources.MoveCopyNoTranslation
                    });
                }

                var item = new ClipBoardItem()
                {
                    ID = content.ID,
                    LanguageID = content.LanguageID,
                    Title = content.Title,
                    Area = area,
                    IsCopy = isCopy,
                    HasChildren = content.Children.Count > 0
                };
                Session["clipboard"] = item;
                return Json(new JsonResponse
                {
                    Status = "ok",
                    Message = string.Format(Resources.AddedToClipboard, content.Title)
                });
            }

            return Json(new JsonResponse { Status = "error", Message = "Error" });
        }

        /// <summary>
        /// Returning null from an action produces an empty response, which is what the client gets
        /// when nothing is on the clipboard.
        /// </summary>
        public JsonResult GetClipboardStatus()
        {
            if (Session["clipboard"] == null)
                return null;

            return Json((ClipBoardItem)Session["clipboard"]);
        }

        /// <summary>
        /// Pastes the session's clipboard item. A contentID of 0 targets the site root, any other
        /// value the given content. The steps are: check the clipboard and the source, refuse
        /// pasting into the source's own subtree, apply allowed child types, check create
        /// permission, then copy or move. The clipboard is cleared after an attempt that gets past
        /// all these checks, even if that attempt throws, but early error returns leave it in
        /// place.
        /// </summary>
        public JsonResult ProcessClipboard(int languageID, int contentID, bool recursive)
        {
            var item = (ClipBoardItem)Session["clipboard"];
            var site = _siteService.Get(languageID);
            var content = contentID == 0 ? null : _contentService.Get(contentID, languageID);
            var response = new JsonResponse();

            if (item == null)
                return Json(new JsonResponse { Status = "error" });

            // The confirmation URL points at the content or file admin page depending on where the
            // item was taken. Its {id} placeholder is filled with the ID of the new or moved
            // content.
            var confirmUrl = SysazoContext.Current.ApplicationPath + (item.Area == "site" ? "admin/content/?id={id}" : "admin/file/?id={id}");

            var source = _contentService.Get(item.ID, item.LanguageID);
            // Fails when the source no longer exists in its language, or when a nonzero
            // destination is not found in the requested language.
            if (source == null || (contentID != 0 && content == null))
                return Json(new JsonResponse { Status = "error" });

            // cannot move or recursively copy into descendants
            if (!item.IsCopy || recursive)
            {
                var contentsToMove = _contentService.GetDescendants(source.ID, source.LanguageID);

                if (contentsToMove.Any(x => x.ID == contentID) || source.ID == contentID)
                    return Json(new JsonResponse { Status = "error", Message = Resources.PageCannotMoveToDescendant });
            }

            var allowedChildrenPlugin = _pluginService.Get<AllowedChildrenPlugin>();
            // not allowed to paste here
            if (allowedChildrenPlugin.IsEnabled && content != null && !allowedChildrenPlugin.GetAllowedChildren(content).Any(x => x.ID == source.ContentTypeID))
                return Json(new JsonResponse { Status = "error", Message = string.Format(Resources.NotAllowedContentType, source.ContentTypeID) });

            try
            {
                if (item.IsCopy)
                {
                    if (recursive)
                    {
                        // A recursive copy is refused if any descendant is in a language other
                        // than the source's.
                        var copyContents = _contentService.GetDescendants(source.ID, source.LanguageID);
                        if (copyContents.Any(x => x.LanguageID != source.LanguageID))
                        {
                            return Json(new JsonResponse { Status = "error", Message = Resources.CopyRecursiveError });
                        }
                    }

                    if (content == null)
                    {
                        // check create permissions at root
                        if (!_permissionService.HasPermission(EntityType.Site, languageID, AccessMask.Create))
                        {
                            return Json(new JsonResponse { Status = "error", Message = Resources.NoCreatePermissionOnDestination });
                        }

                        // The copy is placed at the root of the language given by languageID,
                        // taken from the source's language, and includes descendants when
                        // recursive is set.
                        var newContent = _contentService.CopyToRoot(source.ID, source.LanguageID, languageID, recursive);
                        response.Status = "ok";
                        response.Message = StringHelper.NamedFormat(confirmUrl, new { id = newContent.ID });
                    }
                    else
                    {
                        // check create permissions at new position
                        if (!_permissionService.HasPermission(EntityType.Content, content.ID, AccessMask.Create))
                        {
                            return Json(new JsonResponse { Status = "error", Message = Resources.NoCreatePermissionOnDestination });
                        }

                        var newContent = _contentService.Copy(source.ID, source.LanguageID, content.ID, recursive);
                        response.Status = "ok";
                        response.Message = StringHelper.NamedFormat(confirmUrl, new { id = newContent.ID });
                    }
                }
                else
                {
                    if (content == null)
                    {
                        // check create permissions at root
                        if (!_permissionService.HasPermission(EntityType.Site, languageID, AccessMask.Create))
                        {
                            return Json(new JsonResponse { Status = "error", Message = Resources.NoCreatePermissionOnDestination });
                        }

                        // move to root
                        var newContent = _contentService.MoveToRoot(source.ID, site.ID);
                        response.Status = "ok";
                        response.Message = StringHelper.NamedFormat(confirmUrl, new { id = newContent.ID });
                    }
                    else
                    {
                        // check create permissions at new position
                        if (!_permissionService.HasPermission(EntityType.Content, content.ID, AccessMask.Create))
                        {
                            return Json(new JsonResponse { Status = "error", Message = Resources.NoCreatePermissionOnDestination });
                        }

                        var newContent = _contentService.Move(source.ID, content.ID);
                        response.Status = "ok";
                        response.Message = StringHelper.NamedFormat(confirmUrl, new { id = newContent.ID });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from copying or moving becomes an error response carrying the
                // exception message. The clipboard is still cleared below.
                response = new JsonResponse { Status = "error", Message = ex.Message };
            }

            Session["clipboard"] = null;
            return Json(response);
        }

        /// <summary>
        /// Describes one field type for the designer. The type name arrives with underscores in
        /// place of dots, so "A_B_C" is resolved as "A.B.C" with Type.GetType, which needs a name
        /// it can resolve. The response holds the field's HTML and name, its design properties and
        /// the designer markup for the given index.
        /// </summary>
        public JsonResult GetFieldProperties(string fieldTypeID, int index)
        {
            fieldTypeID = fieldTypeID.Replace("_", ".");
            var field = new DesignField()
            {
                FieldType = Type.GetType(fieldTypeID)
            };
            var result = new FieldValue();
            result.html = field.Attribute.Html;
            result.name = field.Name;

            foreach (var item in DesignHelper.GetDesignProperties(Type.GetType(fieldTypeID)))
            {
                // Each design property reports its name and design type. A missing action is sent
                // as an empty string.
                result.properties.Add(new FieldProperty { Name = item.Name, Type = item.Attribute.DesignType, Action = item.Attribute.Action == null ? "" : item.Attribute.Action });
            }

            result.designerHtml = DesignHelper.GetFieldHtml(result, field, index);

            return Json(result);
        }

        #endregion
    }
}
