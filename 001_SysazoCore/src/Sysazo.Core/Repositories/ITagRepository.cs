/*
 * Declares tag storage: read or replace the tag names of a content item, rank the top tags with
 * optional filters and a count, and rename or remove a tag within one language.
 */
using System.Collections.Generic;
using Sysazo.Core.Model;

namespace Sysazo.Core.Repositories
{
    public interface ITagRepository
    {
        List<string> Get(Content content);

        IList<Tag> GetTopTags(int? contentID, int? languageID, IList<ContentType> contentTypes, int? count);

        void Remove(int languageID, string name);

        void Rename(int languageID, string oldName, string newName);

        void Set(Content content, IList<string> tags);
    }
}
