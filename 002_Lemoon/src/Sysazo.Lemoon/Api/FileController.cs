/*
 * Serves the file area of the admin UI: uploading single files or zip archives, listing a folder's
 * files as a JSON paged list, and building context menus for folders and files. The constructor
 * fetches the services from the ServiceLocator once, and every action shares them. Throughout, a
 * parentID of 0 or isSite together with a languageID means the site root for that language rather
 * than a content item. Menu items are enabled from the current user's permissions on the content
 * ID. Delete actions embed a return URL that sends the browser back to the parent after deletion.
 */
using System;
using System.IO;
using System.Web;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

using Sysazo.Core;
using Sysazo.Core.Model;
using Sysazo.Core.Search;
using Sysazo.Core.Security;
using Sysazo.Core.Services;
using Sysazo.Core.Helpers;
using Sysazo.Lemoon.Model;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Helpers;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;

namespace Sysazo.Lemoon.Api {
	[HandleError]
	public class FileController : Controller {
		private ContentService _contentService;
		private SiteService _siteService;
		private Services.PolicyService _policyService;
		private PermissionService _permissionService;

		/// <summary>
		/// One logger for the class, named after its declaring type.
		/// </summary>
		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public FileController() {
			_contentService = ServiceLocator.Get<ContentService>();
			_siteService = ServiceLocator.Get<SiteService>();
			_policyService = ServiceLocator.Get<Services.PolicyService>();
			_permissionService = ServiceLocator.Get<PermissionService>();
		}

		#region Upload file [POST]
		/// <summary>
		/// When form field "checked" is "1" and the file is a .zip, the archive is saved to a new
		/// temp directory and published by ContentHelper.PublishCompressedFile into the target
		/// folder or site, and the directory is then removed. Otherwise the file becomes one binary
		/// content item. Returns "1" whenever nothing throws, including when no file was posted.
		/// </summary>
		public string Upload(int languageID, int parentID) {
			// if files have been uploaded
			if (Request.Files.Count > 0) {
				// Only the first posted file is handled; any others are ignored.
				HttpPostedFileBase file = Request.Files[0];

				// Keeps only the name and extension, dropping any directory part sent with the
				// upload.
				string fileName = Path.GetFileName(file.FileName);

				_log.DebugFormat("Uploading file '{0}', LanguageID: {1}.", file.FileName, languageID);

				// The extension is lowercased first, so ".ZIP" also takes the archive path.
				if (!string.IsNullOrEmpty(Request.Form["checked"]) && Request.Form["checked"] == "1" && Path.GetExtension(fileName).ToLower() == ".zip") {
					_log.DebugFormat("Decompressing zip file '{0}'.", fileName);

					Folder folder = null;
					Site site = null;

					// A parentID of 0 targets the site found by languageID; otherwise a Folder is
					// looked up by parentID.
					if (parentID == 0) {
						site = _siteService.Get(languageID);
					} else {
						folder = _contentService.Get<Folder>(parentID);
					}

					// When neither a site nor a Folder is found, the archive is skipped and the
					// action still returns "1".
					if (folder != null || site != null) {
						// save the archive to a temporary directory
						string tempDir = FileHelper.GetTempDir(true);
						string zipFilePath = Path.Combine(tempDir, fileName);
						Stream input = file.InputStream;

						// Copies the upload to disk in 2048-byte chunks until Read returns 0.
						using (FileStream output = System.IO.File.Create(zipFilePath)) {
							int read;
							byte[] buffer = new byte[2048];
							while ((read = input.Read(buffer, 0, buffer.Length)) > 0) {
								output.Write(buffer, 0, read);
							}
						}

						string description = string.Empty;
						if (!string.IsNullOrEmpty(Request.Form["description"])) {
							// The description arrives URL-encoded and is decoded before use.
							description = Server.UrlDecode(Request.Form["description"]);
						}

						_log.DebugFormat("Publish compressed file. zipFilePath: '{0}'", zipFilePath);
						ContentHelper.PublishCompressedFile(zipFilePath, folder, site, description);

						// A failure to delete the temp directory is swallowed, so the upload still
						// returns "1".
						try {
							_log.DebugFormat("Deletes temporary directory '{0}'.", tempDir);
							Directory.Delete(tempDir, true);
						} catch {
						}
					}
				} else {
					// The file's extension decides which content type ResolveBinaryContent
					// creates; the title is the bare file name.
					var binaryContent = _contentService.ResolveBinaryContent(FileHelper.GetExtension(fileName));
					binaryContent.Title = fileName;
					binaryContent.Stream = file.InputStream;

					_log.DebugFormat("Normal file upload '{0}'", fileName);

					if (!string.IsNullOrEmpty(Request.Form["description"])) {
						binaryContent.Description = Server.UrlDecode(Request.Form["description"]);
					}

					// A file at the site root gets no parent and takes the requested languageID. A
					// file in a folder takes the parent's language when the parent exists, and
					// otherwise keeps whatever ResolveBinaryContent set.
					if (parentID == 0) {
						// folder is the site
						binaryContent.ParentID = null;
						binaryContent.LanguageID = languageID;

						_log.DebugFormat("Normal file upload - parent is site", fileName);
					} else {
						binaryContent.ParentID = parentID;
						// get the parent and inherit its locale
						Content parent = _contentService.Get<Content>(parentID);
						if (parent != null) {
							binaryContent.LanguageID = parent.LanguageID;
						}

						_log.DebugFormat("Normal file upload - Parent ID: {0}", parentID);
					}

					// Insert comes before the permission step, which needs binaryContent.ID.
					_contentService.Insert(binaryContent);

					// check if the folder is a site folder or not
					if (parentID == 0) {
						// folder is the site
						ContentHelper.InheritPermissions(languageID, null, binaryContent.ID);
					} else {
						// folder has a parent
						ContentHelper.InheritPermissions(null, parentID, binaryContent.ID);
					}
				}
			}

			// return success
			return "1";
        }
		#endregion

		#region Get files and folders [GET]

		/// <summary>
		/// Builds a Files-section ContentQuery. At the site root it uses the site's ordering and
		/// language with MaxDepth 0; under a content item it uses that item's ordering, ID and
		/// language with MaxDepth 1. Each result becomes a FileItem with a formatted size, an
		/// absolute URL and a text date. The list is wrapped with query.Count as the total, or 0
		/// when Count is null.
		/// </summary>
		public JsonResult GetFiles(int parentID, int languageID) {
			// initialise query
			ContentQuery query = new ContentQuery();

			// get a reference to the content type service
			var contentTypeService = ServiceLocator.Get<ContentTypeService>();

			// only content in the files section
			query.ContentSection = ContentSection.Files;

			// if the parent is the site, then set some values
			if (parentID == 0) {
				// When no site exists for languageID, the requested languageID is used with no
				// ordering.
				Site site = _siteService.Get(languageID);
				if (site != null) {
					query.OrderBy.Add(site.OrderBy);
					query.LanguageID = site.LanguageID;
				} else {
					query.LanguageID = languageID;
				}

				query.MaxDepth = 0;
			} else {
				// When the parent is not found, the raw parentID is used with no ordering and no
				// language filter.
				Content content = _contentService.Get<Content>(parentID, languageID);

				if (content != null) {
					query.OrderBy.Add(content.OrderBy);
					query.ParentID = content.ID;
					query.LanguageID = content.LanguageID;
				} else {
					// couldn't find the parent, search generally
					query.ParentID = parentID;
				}

				query.MaxDepth = 1;
			}

			// display content related to the parent language

			query.LanguageMode = LanguageMode.Always;
			query.SearchNonSearchable = null; // do not alter the index

			List<FileItem> output = new List<FileItem>();

            foreach (var item in _contentService.Search(query)) {
                var file = item as Document;

                FileItem fileItem = new FileItem();
                fileItem.ID = file.ID;
                fileItem.LanguageID = file.LanguageID;
				fileItem.Slug = file.Slug;
                fileItem.Name = file.Title;
                // Every row carries the application path so the client can build links from it.
                fileItem.RootUrl = SysazoContext.Current.ApplicationPath;
                fileItem.Size = FileHelper.FileSizeAsString(file.Size);
                fileItem.Url = file.Url(true);
                fileItem.CreatedDate = file.Created.ToText();

                output.Add(fileItem);
            }

			// The paged list gets 0 and 0 as its middle arguments, and query.Count is read after
			// Search has run.
			return Json(
							new JsonPagedList<FileItem>(
															new Core.Collections.PagedList<FileItem>(
																										output,
																										0,
																										0,
                                                                                        				query.Count ?? 0)
														),
							JsonRequestBehavior.AllowGet
						);
		}
		#endregion

		#region Get menu for folder [GET]

		/// <summary>
		/// Builds the context menu for a folder, or with isSite for the site root of languageID.
		/// Create permission enables new folder, upload and paste; Edit enables edit; Delete
		/// enables cut and delete. The site root shows new folder, upload, edit and paste, while a
		/// folder adds cut and delete.
		/// </summary>
		public JsonResult GetMenu(int id, int languageID, bool isSite) {
			// create the menu
			List<MenuItem> output = new List<MenuItem>();
            var currentContent = _contentService.Get(id);

            MenuItem newFolder = new MenuItem() {
                                                    Text = Resources.CreateFolder, 
                                                    HRef = ("~/admin/file/folder.aspx?id=" + id.ToString() + "&action=add").ResolveUrl(), 
                                                    Enabled = _permissionService.HasPermission(EntityType.Content, id, AccessMask.Create)
	        };
            MenuItem fileUpload = new MenuItem() {
                                                    Text = Resources.UploadFile, 
                                                    HRef = ("~/admin/file/upload.aspx?id=" + id.ToString()).ResolveUrl(), 
                                                    Enabled = _permissionService.HasPermission(EntityType.Content, id, AccessMask.Create)
            };

            MenuItem edit = new MenuItem() {
                                                    HRef = ("~/admin/file/folder.aspx?id=" + id.ToString()).ResolveUrl(), 
                                                    Text = Resources.Checkout, 
                                                    Enabled = _permissionService.HasPermission(EntityType.Content, id, AccessMask.Edit)
            };

            MenuItem cut = new MenuItem() {
                                                    Text = Resources.Cut, 
                                                    Enabled = _permissionService.HasPermission(EntityType.Content, id, AccessMask.Delete), 
                                                    HRef = "javascript:void(0);", 
                                                    OnClick = "LemoonClipboard.cut(" + id.ToString() + ")"
            };
            // Paste also needs a session clipboard item whose Area is "file"; at the site root it
            // pastes into target 0.
            MenuItem paste = new MenuItem() {
                                                    Text = Resources.Paste, 
                                                    Enabled = _permissionService.HasPermission(EntityType.Content, id, AccessMask.Create) && (Session["clipboard"] != null && ((ClipBoardItem)Session["clipboard"]).Area == "file"), 
                                                    HRef = "javascript:void(0);", 
                                                    OnClick = (isSite ? "LemoonClipboard.paste(0)" : "LemoonClipboard.paste(" + id.ToString() + ")"), 
                                                    ID = "clip_paste"
            };
            MenuItem delete = new MenuItem() {
                                                    Text = Resources.Delete, 
                                                    Enabled = _permissionService.HasPermission(EntityType.Content, id, AccessMask.Delete), 
                                                    HRef = "javascript:void(0);"
            };

            string returnUrl;
			// Delete gets an OnClick only when the content exists. For example, id 7 with parent 3
			// returns to admin/file/?id=3, and content without a parent returns to the listing for
			// languageID.
			if (currentContent != null) {
				returnUrl = string.Empty;

				if (currentContent.Parent != null) {
                    returnUrl = "admin/file/?id={id}".NamedFormat(new { id = currentContent.ParentID});
				} else {
                    returnUrl = "admin/file/?lid={languageid}".NamedFormat(new { languageid = languageID });
				}

                delete.OnClick = "if (window.confirm('{phrase}')) {{ deleteContent({id}, Lemoon.RootUrl() + '{returnUrl}') }}".NamedFormat(new { phrase = Resources.ConfirmDeleteFolder, id = id, returnUrl = returnUrl });
            }

            
			// The site root has no content id, so its links use lid; edit opens the site settings
			// and is visible only with the ManageSite policy.
			if (isSite) {
				newFolder.HRef = ("~/admin/file/folder.aspx?action=add&lid={languageid}").NamedFormat(new { languageid = languageID }).ResolveUrl();
				fileUpload.HRef = ("~/admin/file/upload.aspx?lid={languageid}".NamedFormat(new { languageid = languageID }).ResolveUrl());
				edit.Text = Resources.Edit;
				edit.HRef = ("~/admin/manage/site/edit.aspx?lid=" + languageID.ToString() + "&source=site").ResolveUrl();
				edit.Visible = _policyService.HasPolicy(Model.Policy.ManageSite);

				output.Add(newFolder);
				output.Add(fileUpload);
				output.Add(edit);
				output.Add(paste);
			} else {
				output.Add(newFolder);
				output.Add(fileUpload);
				output.Add(edit);
				output.Add(cut);
				output.Add(paste);
				output.Add(delete);
			}

			// since this result will be bound on the client, we need to use the built in Microsoft JSON serializer
			return Json(output, JsonRequestBehavior.AllowGet);
		}
		#endregion

		#region Get menu for file [GET]

		/// <summary>
		/// Builds the file context menu in a fixed order: edit needs Edit permission, delete and
		/// move need Delete, permissions needs Administer, and revisions needs Read.
		/// </summary>
		public JsonResult GetMenuFile(int id, int languageID) {
			// create the menu
			List<MenuItem> output = new List<MenuItem>();
			Content currentContent = _contentService.Get(id);

			MenuItem edit = new MenuItem() {
                                                HRef = ("~/admin/file/edit.aspx?id=" + id.ToString()).ResolveUrl(), 
                                                Text = Resources.Edit, 
                                                Enabled = _permissionService.HasPermission(EntityType.Content, id, AccessMask.Edit)
            };
            MenuItem delete = new MenuItem() {
                                                Text = Resources.Delete, 
                                                Enabled = _permissionService.HasPermission(EntityType.Content, id, AccessMask.Delete),
                                                HRef = "javascript:void(0);"
            };
            MenuItem move = new MenuItem() {
                                                Text = Resources.Move, 
                                                Enabled = _permissionService.HasPermission(EntityType.Content, id, AccessMask.Delete),
                                                HRef = ("~/admin/file/move.aspx?id=" + id.ToString() + "&action=file").ResolveUrl()
            };
            MenuItem permissions = new MenuItem() {
                                                Text = Resources.Permissions, 
                                                Enabled = _permissionService.HasPermission(EntityType.Content, id, AccessMask.Administer),
                                                HRef = ("~/admin/content/permissions.aspx?id=" + id.ToString() + "&action=file").ResolveUrl()
            };

            MenuItem revisions = new MenuItem() {
                                                Text = Resources.Revisions,
                                                Enabled = _permissionService.HasPermission(EntityType.Content, id, AccessMask.Read),
                                                HRef = ("~/admin/file/revisions.aspx?id=" + id.ToString()).ResolveUrl()
            };

            string returnUrl;
			if (currentContent != null) {
				// After deletion the browser returns to the list view when the files tab is
				// "list", otherwise to the file's parent folder.
				if (PageHelper.GetFilesTab() == "list") {
					returnUrl = "admin/file/list.aspx";
				} else {
                    returnUrl = "admin/file/?id={id}".NamedFormat(new { id = currentContent.ParentID });
				}

                delete.OnClick = "if (window.confirm('{phrase}')) {{ Lemoon.DeleteContent({id}, Lemoon.RootUrl() + '{returnUrl}') }}".NamedFormat(new { phrase = Resources.ConfirmDeleteFile, id = id, returnUrl = returnUrl });
            }

			output.Add(edit);
			output.Add(delete);
			output.Add(move);
			output.Add(permissions);
			output.Add(revisions);

			return Json(output, JsonRequestBehavior.AllowGet);
		}
		#endregion

		#region File Objects

		/// <summary>
		/// Row shape returned by GetFiles; size and created date are already formatted as strings.
		/// </summary>
		private class FileItem {
			#region Properties

			public int ID { get; set; }
			public int LanguageID { get; set; }
			public string Slug { get; set; }
			public string Name { get; set; }
			public string RootUrl { get; set; }
			public string Size { get; set; }
			public string CreatedDate { get; set; }
			public string Url { get; set; }
			#endregion
		}
		#endregion
	}
}
