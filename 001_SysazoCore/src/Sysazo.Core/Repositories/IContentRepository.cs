/*
 * Declares content storage in which most calls name an item by its ID together with a language ID,
 * so one item is read and changed per language. Versions, per-user drafts, aliases, tree walks
 * (sitemap, descendants and ancestors, with optional depth and menu filters), translations,
 * archive lists and paged searches all build on that pair. The two Move overloads differ in kind:
 * one re-parents an item under a nullable parent ID, the other works between a source and a
 * destination language.
 */
using System;
using System.Collections.Generic;
using Sysazo.Core.Collections;
using Sysazo.Core.Model;
using Sysazo.Core.Search;

namespace Sysazo.Core.Repositories
{
    public interface IContentRepository
    {
        void Delete(int id);

        List<Content> GetAll(List<string> contentTypes, int languageID);

        Content Get(int id, int languageID);

        Content Get(string slug, int languageID);

        Content GetVersion(int id, int languageID, int version);

        List<Content> GetVersions(int id, int languageID);

        Content GetDraft(int id, int languageID, int userID);

        List<string> GetAliases(int contentID, int languageID);

        void SetAliases(int contentID, int languageID, IList<string> aliases);

        List<Content> GetSitemap(int siteID, int languageID, int? depth, DisplayInMenu? displayInMenu);

        List<Content> GetDescendants(int parentID, int languageID, int? depth, DisplayInMenu? displayInMenu);

        List<Content> GetAncestors(int id, int languageID);

        List<Content> GetTranslations(int id);

        void Insert(Content content);

        /// <summary>
        /// The version argument is nullable, so a caller may ask about a blob without naming a
        /// version.
        /// </summary>
        bool IsOnlyReference(Guid blobID, int id, int languageID, int? version);

        void Move(int id, int? parentID);

        void Move(int sourceID, int sourceLanguageID, int destinationLanguageID);

        void Remove(int id);

        void RemoveDraft(int id, int languageID, int userID);

        void RemoveTranslation(int id, int languageID);

        void RemoveVersion(int id, int languageID, int version);

        void Restore(int id);

        ArchiveList GetArchive(ContentQuery query);

        PagedList<Content> Search(ContentQuery query);

        PagedList<Content> Search(DraftQuery query);

        void Update(Content content);

        void UpdateContentType(int id, string contentTypeID);

        /// <summary>
        /// Publish takes the draft Content itself, while RemoveDraft names a draft by item,
        /// language and user.
        /// </summary>
        void Publish(Content draft);
    }
}
