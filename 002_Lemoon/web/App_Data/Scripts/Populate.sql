-- Rows the code expects to exist: the shared pseudo-site, the system roles, MIME types and the default permissions.

-- Shared pseudo-site and its language (SiteService.SharedID).
SET IDENTITY_INSERT dbo.Site ON
INSERT INTO dbo.Site (ID, SystemName, FallbackMode, IsDefault) VALUES (-1, N'Shared', 0, 0)
SET IDENTITY_INSERT dbo.Site OFF

SET IDENTITY_INSERT dbo.Language ON
INSERT INTO dbo.Language (ID, SiteID, LanguageCode, Title, IsEnabled) VALUES (-1, -1, 'en', N'Shared', 1)
SET IDENTITY_INSERT dbo.Language OFF
GO
-- System user (UserService.AnonymousID): the creator of what visitors post, e.g. comments.
SET IDENTITY_INSERT dbo.[User] ON
INSERT INTO dbo.[User] (ID, Username, Name, Created, IsApproved) VALUES (-1, N'anonymous', N'Anonymous', GETUTCDATE(), 1)
SET IDENTITY_INSERT dbo.[User] OFF
GO
-- System roles (UserService.AnonymousID, AuthenticatedID, EveryoneID, CreatorsID).
SET IDENTITY_INSERT dbo.Role ON
INSERT INTO dbo.Role (ID, Name, Created, Modified) VALUES (-1, N'BUILT-IN\Anonymous', GETUTCDATE(), GETUTCDATE())
INSERT INTO dbo.Role (ID, Name, Created, Modified) VALUES (-2, N'BUILT-IN\Authenticated', GETUTCDATE(), GETUTCDATE())
INSERT INTO dbo.Role (ID, Name, Created, Modified) VALUES (-3, N'BUILT-IN\Everyone', GETUTCDATE(), GETUTCDATE())
INSERT INTO dbo.Role (ID, Name, Created, Modified) VALUES (-4, N'BUILT-IN\Creators', GETUTCDATE(), GETUTCDATE())
SET IDENTITY_INSERT dbo.Role OFF
GO
-- Everyone may read every site (EntityType.Site = 1) and all content (EntityType.Content = 0): AccessMask.Read = 1.
INSERT INTO dbo.AccessControlEntry (EntityType, EntityID, RoleID, UserID, AllowMask, DenyMask) VALUES (1, NULL, -3, NULL, 1, 0)
INSERT INTO dbo.AccessControlEntry (EntityType, EntityID, RoleID, UserID, AllowMask, DenyMask) VALUES (0, NULL, -3, NULL, 1, 0)
GO
-- MIME types by file extension (as FileHelper.GetExtension returns it); uploaded images become Image content.
INSERT INTO dbo.MimeType (Extension, MimeType, ContentTypeID) VALUES ('.bmp', N'image/bmp', N'Sysazo.Lemoon.Modules.CoreModule.Image')
INSERT INTO dbo.MimeType (Extension, MimeType, ContentTypeID) VALUES ('.gif', N'image/gif', N'Sysazo.Lemoon.Modules.CoreModule.Image')
INSERT INTO dbo.MimeType (Extension, MimeType, ContentTypeID) VALUES ('.jpeg', N'image/jpeg', N'Sysazo.Lemoon.Modules.CoreModule.Image')
INSERT INTO dbo.MimeType (Extension, MimeType, ContentTypeID) VALUES ('.jpg', N'image/jpeg', N'Sysazo.Lemoon.Modules.CoreModule.Image')
INSERT INTO dbo.MimeType (Extension, MimeType, ContentTypeID) VALUES ('.png', N'image/png', N'Sysazo.Lemoon.Modules.CoreModule.Image')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.ico', N'image/x-icon')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.svg', N'image/svg+xml')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.tif', N'image/tiff')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.tiff', N'image/tiff')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.css', N'text/css')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.csv', N'text/csv')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.htm', N'text/html')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.html', N'text/html')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.js', N'application/x-javascript')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.txt', N'text/plain')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.xml', N'text/xml')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.pdf', N'application/pdf')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.rtf', N'application/rtf')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.doc', N'application/msword')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.docx', N'application/vnd.openxmlformats-officedocument.wordprocessingml.document')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.xls', N'application/vnd.ms-excel')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.xlsx', N'application/vnd.openxmlformats-officedocument.spreadsheetml.sheet')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.ppt', N'application/vnd.ms-powerpoint')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.pptx', N'application/vnd.openxmlformats-officedocument.presentationml.presentation')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.odt', N'application/vnd.oasis.opendocument.text')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.ods', N'application/vnd.oasis.opendocument.spreadsheet')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.odp', N'application/vnd.oasis.opendocument.presentation')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.zip', N'application/zip')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.gz', N'application/x-gzip')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.tar', N'application/x-tar')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.rar', N'application/x-rar-compressed')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.7z', N'application/x-7z-compressed')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.swf', N'application/x-shockwave-flash')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.mp3', N'audio/mpeg')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.ogg', N'audio/ogg')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.wav', N'audio/wav')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.wma', N'audio/x-ms-wma')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.avi', N'video/x-msvideo')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.flv', N'video/x-flv')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.m4v', N'video/x-m4v')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.mov', N'video/quicktime')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.mp4', N'video/mp4')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.mpeg', N'video/mpeg')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.mpg', N'video/mpeg')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.ogv', N'video/ogg')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.webm', N'video/webm')
INSERT INTO dbo.MimeType (Extension, MimeType) VALUES ('.wmv', N'video/x-ms-wmv')
GO
