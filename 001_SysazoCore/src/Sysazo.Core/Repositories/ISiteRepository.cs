/*
 * Declares site storage: list, insert, update, remove and make one site the default by ID, plus
 * adding and removing languages and checking whether a language has content.
 */
using System.Collections.Generic;
using Sysazo.Core.Model;

namespace Sysazo.Core.Repositories
{
    public interface ISiteRepository
    {
        List<Site> GetAll();

        bool HasContent(int languageID);

        void Insert(Site site);

        void AddLanguage(Site site);

        void Remove(int id);

        void RemoveLanguage(int languageID);

        void SetDefault(int id);

        void Update(Site site);
    }
}
