-- Creates the Lemoon tables, the Slug view, the GetVersion procedure and the full-text indexes.
-- Foreign keys are declared only where a delete of the parent must remove its rows (ON DELETE CASCADE).

CREATE TABLE dbo.Site (
    ID int IDENTITY(1,1) NOT NULL,
    SystemName nvarchar(256) NOT NULL,
    FallbackMode tinyint NOT NULL,
    IsDefault bit NOT NULL CONSTRAINT DF_Site_IsDefault DEFAULT (0),
    CONSTRAINT PK_Site PRIMARY KEY (ID)
)

CREATE TABLE dbo.Language (
    ID int IDENTITY(1,1) NOT NULL,
    SiteID int NOT NULL,
    LanguageCode char(2) NOT NULL,
    Title nvarchar(256) NULL,
    Teaser nvarchar(max) NULL,
    DefaultContentID int NULL,
    Template nvarchar(256) NULL,
    IsEnabled bit NOT NULL,
    OrderBy varchar(256) NULL,
    Weight smallint NULL,
    MetaData xml NULL,
    CONSTRAINT PK_Language PRIMARY KEY (ID)
)

CREATE TABLE dbo.Binding (
    ID int IDENTITY(1,1) NOT NULL,
    SiteID int NOT NULL,
    LanguageID int NULL,
    HostName nvarchar(255) NOT NULL,
    CONSTRAINT PK_Binding PRIMARY KEY (ID)
)

CREATE TABLE dbo.Setting (
    SiteID int NULL,
    Name nvarchar(256) NOT NULL,
    Value nvarchar(max) NULL,
    IsSystem bit NOT NULL,
    CONSTRAINT UQ_Setting UNIQUE (SiteID, Name, IsSystem)
)

CREATE TABLE dbo.Extension (
    ID nvarchar(256) NOT NULL,
    Type nvarchar(512) NOT NULL,
    IsEnabled bit NOT NULL,
    IsGenerated bit NOT NULL,
    Section int NULL,
    Weight int NULL,
    Code nvarchar(max) NULL,
    DisplayInMenu tinyint NULL,
    IsSearchable bit NULL,
    IsTaggingEnabled bit NULL,
    Commenting tinyint NULL,
    Template nvarchar(256) NULL,
    OrderBy varchar(256) NULL,
    AllowedChildren nvarchar(max) NULL,
    ExtensionData xml NULL,
    CONSTRAINT PK_Extension PRIMARY KEY (ID)
)

CREATE TABLE dbo.MimeType (
    Extension nvarchar(32) NOT NULL,
    MimeType nvarchar(256) NOT NULL,
    CacheControl nvarchar(256) NULL,
    ContentTypeID nvarchar(256) NULL,
    CONSTRAINT PK_MimeType PRIMARY KEY (Extension)
)

CREATE TABLE dbo.Content (
    ID int IDENTITY(1,1) NOT NULL,
    ParentID int NULL,
    ContentTypeID nvarchar(256) NOT NULL,
    CONSTRAINT PK_Content PRIMARY KEY (ID)
)

CREATE TABLE dbo.Translation (
    ID int IDENTITY(1,1) NOT NULL,
    ContentID int NOT NULL,
    LanguageID int NOT NULL,
    DraftBy int NOT NULL,
    IsTransient bit NOT NULL,
    Slug varchar(256) NOT NULL,
    OrderBy varchar(256) NULL,
    Weight smallint NULL,
    Created datetime NOT NULL,
    CreatedBy int NOT NULL,
    Deleted datetime NULL,
    DeletedBy int NULL,
    Commenting tinyint NULL,
    DisplayInMenu tinyint NULL,
    IsSearchable bit NULL,
    AllowedChildren nvarchar(max) NULL,
    Locked datetime NULL,
    LockedBy int NULL,
    IsPublished bit NOT NULL,
    PublishedFrom datetime NULL,
    PublishedTo datetime NULL,
    Template nvarchar(256) NULL,
    ShortTitle nvarchar(256) NULL,
    Title nvarchar(256) NOT NULL,
    Teaser nvarchar(max) NULL,
    ContentData xml NULL,
    MetaData xml NULL,
    Modified datetime NOT NULL,
    ModifiedBy int NOT NULL,
    ChangeDescription nvarchar(max) NULL,
    SearchText nvarchar(max) NULL,
    BlobID uniqueidentifier NULL,
    CONSTRAINT PK_Translation PRIMARY KEY (ID),
    CONSTRAINT UQ_Translation UNIQUE (ContentID, LanguageID, DraftBy),
    CONSTRAINT FK_Translation_Content FOREIGN KEY (ContentID) REFERENCES dbo.Content (ID) ON DELETE CASCADE
)

CREATE TABLE dbo.Version (
    ContentID int NOT NULL,
    LanguageID int NOT NULL,
    Version int NOT NULL,
    ShortTitle nvarchar(256) NULL,
    Title nvarchar(256) NOT NULL,
    Teaser nvarchar(max) NULL,
    ContentData xml NULL,
    MetaData xml NULL,
    Modified datetime NOT NULL,
    ModifiedBy int NOT NULL,
    ChangeDescription nvarchar(max) NULL,
    SearchText nvarchar(max) NULL,
    BlobID uniqueidentifier NULL,
    CONSTRAINT PK_Version PRIMARY KEY (ContentID, LanguageID, Version),
    CONSTRAINT FK_Version_Content FOREIGN KEY (ContentID) REFERENCES dbo.Content (ID) ON DELETE CASCADE
)

CREATE TABLE dbo.Alias (
    ContentID int NOT NULL,
    LanguageID int NOT NULL,
    Slug nvarchar(256) NOT NULL,
    CONSTRAINT PK_Alias PRIMARY KEY (ContentID, LanguageID, Slug),
    CONSTRAINT FK_Alias_Content FOREIGN KEY (ContentID) REFERENCES dbo.Content (ID) ON DELETE CASCADE
)

CREATE TABLE dbo.Blob (
    ID uniqueidentifier NOT NULL,
    Name nvarchar(256) NOT NULL,
    Size bigint NOT NULL,
    Data varbinary(max) NULL,
    SearchText nvarchar(max) NULL,
    CONSTRAINT PK_Blob PRIMARY KEY (ID)
)

CREATE TABLE dbo.Tag (
    ID int IDENTITY(1,1) NOT NULL,
    LanguageID int NOT NULL,
    Name nvarchar(64) NOT NULL,
    CONSTRAINT PK_Tag PRIMARY KEY (ID)
)

CREATE TABLE dbo.TranslationTag (
    ContentID int NOT NULL,
    LanguageID int NOT NULL,
    DraftBy int NOT NULL,
    TagID int NOT NULL,
    CONSTRAINT PK_TranslationTag PRIMARY KEY (ContentID, LanguageID, DraftBy, TagID),
    CONSTRAINT FK_TranslationTag_Content FOREIGN KEY (ContentID) REFERENCES dbo.Content (ID) ON DELETE CASCADE,
    CONSTRAINT FK_TranslationTag_Tag FOREIGN KEY (TagID) REFERENCES dbo.Tag (ID) ON DELETE CASCADE
)

CREATE TABLE dbo.Comment (
    ID int IDENTITY(1,1) NOT NULL,
    ParentID int NULL,
    ContentID int NOT NULL,
    LanguageID int NOT NULL,
    DraftBy int NOT NULL CONSTRAINT DF_Comment_DraftBy DEFAULT (0),
    Title nvarchar(256) NULL,
    Body nvarchar(max) NOT NULL,
    Created datetime NOT NULL,
    CreatedBy int NOT NULL,
    Modified datetime NOT NULL,
    ModifiedBy int NOT NULL,
    Name nvarchar(256) NULL,
    Email nvarchar(256) NULL,
    Url nvarchar(512) NULL,
    Status tinyint NOT NULL,
    CONSTRAINT PK_Comment PRIMARY KEY (ID),
    CONSTRAINT FK_Comment_Content FOREIGN KEY (ContentID) REFERENCES dbo.Content (ID) ON DELETE CASCADE
)

CREATE TABLE dbo.[User] (
    ID int IDENTITY(1,1) NOT NULL,
    Username nvarchar(256) NOT NULL,
    Email varchar(256) NULL,
    Name nvarchar(256) NULL,
    MetaData xml NULL,
    Comment nvarchar(max) NULL,
    IsAdmin bit NOT NULL CONSTRAINT DF_User_IsAdmin DEFAULT (0),
    IsDeleted bit NOT NULL CONSTRAINT DF_User_IsDeleted DEFAULT (0),
    Guid uniqueidentifier NULL,
    ApplicationName nvarchar(256) NULL,
    ProviderName nvarchar(256) NULL,
    ProviderUserKey nvarchar(256) NULL,
    Created datetime NOT NULL,
    IsApproved bit NOT NULL,
    IsLockedOut bit NOT NULL CONSTRAINT DF_User_IsLockedOut DEFAULT (0),
    LastLogin datetime NULL,
    LastSync datetime NULL,
    Password nvarchar(256) NULL,
    CONSTRAINT PK_User PRIMARY KEY (ID)
)

CREATE TABLE dbo.Role (
    ID int IDENTITY(1,1) NOT NULL,
    Name nvarchar(256) NOT NULL,
    Description nvarchar(max) NULL,
    Created datetime NOT NULL,
    Modified datetime NOT NULL,
    MetaData xml NULL,
    Guid uniqueidentifier NULL,
    CONSTRAINT PK_Role PRIMARY KEY (ID)
)

CREATE TABLE dbo.UserRole (
    UserID int NOT NULL,
    RoleID int NOT NULL,
    CONSTRAINT PK_UserRole PRIMARY KEY (UserID, RoleID),
    CONSTRAINT FK_UserRole_Role FOREIGN KEY (RoleID) REFERENCES dbo.Role (ID) ON DELETE CASCADE
)

CREATE TABLE dbo.AccessControlEntry (
    EntityType tinyint NOT NULL,
    EntityID int NULL,
    RoleID int NULL,
    UserID int NULL,
    AllowMask tinyint NOT NULL,
    DenyMask tinyint NOT NULL,
    CONSTRAINT FK_AccessControlEntry_Role FOREIGN KEY (RoleID) REFERENCES dbo.Role (ID) ON DELETE CASCADE
)

CREATE TABLE dbo.Job (
    ID int IDENTITY(1,1) NOT NULL,
    Created datetime NOT NULL,
    Started datetime NULL,
    Finished datetime NULL,
    Handler nvarchar(512) NOT NULL,
    Payload xml NULL,
    Message nvarchar(max) NULL,
    Errors int NOT NULL,
    CONSTRAINT PK_Job PRIMARY KEY (ID)
)

CREATE TABLE dbo.Dashboard (
    ID int IDENTITY(1,1) NOT NULL,
    UserID int NULL,
    Name nvarchar(256) NOT NULL,
    Columns tinyint NOT NULL,
    Weight smallint NULL,
    CONSTRAINT PK_Dashboard PRIMARY KEY (ID)
)

CREATE TABLE dbo.Widget (
    ID int IDENTITY(1,1) NOT NULL,
    DashboardID int NOT NULL,
    Name nvarchar(256) NOT NULL,
    Row smallint NOT NULL,
    Col smallint NOT NULL,
    WidgetData xml NULL,
    CONSTRAINT PK_Widget PRIMARY KEY (ID),
    CONSTRAINT FK_Widget_Dashboard FOREIGN KEY (DashboardID) REFERENCES dbo.Dashboard (ID) ON DELETE CASCADE
)
GO
-- Slugs and aliases by which content is found (SqlContentRepository.Get(slug, languageID)).
CREATE VIEW dbo.Slug AS
SELECT ContentID, LanguageID, Slug FROM dbo.Translation WHERE DraftBy = 0 OR IsTransient = 1
UNION
SELECT ContentID, LanguageID, Slug FROM dbo.Alias
GO
-- Version of the schema; must match the assembly version (major.minor.build).
CREATE PROCEDURE dbo.GetVersion
AS
SELECT '4.0.0'
GO
CREATE FULLTEXT INDEX ON dbo.Translation (SearchText) KEY INDEX PK_Translation
GO
CREATE FULLTEXT INDEX ON dbo.Blob (SearchText) KEY INDEX PK_Blob
GO
CREATE FULLTEXT INDEX ON dbo.Comment (Body) KEY INDEX PK_Comment
GO
