/*
 * Declares job storage: get, insert, update and remove by integer ID, and paged search by
 * JobQuery.
 */
using Sysazo.Core.Collections;
using Sysazo.Core.Model;
using Sysazo.Core.Search;

namespace Sysazo.Core.Repositories
{
    public interface IJobRepository
    {
        Job Get(int id);

        PagedList<Job> Search(JobQuery query);

        void Insert(Job job);

        void Remove(int id);

        void Update(Job job);
    }
}
