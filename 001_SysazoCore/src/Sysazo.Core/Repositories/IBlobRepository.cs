/*
 * Declares blob storage keyed by Guid, plus GetSize returning one long total.
 */
using System;
using Sysazo.Core.Model;

namespace Sysazo.Core.Repositories
{
    public interface IBlobRepository
    {
        Blob Get(Guid id);

        long GetSize();

        void Insert(Blob blob);

        void Update(Blob blob);

        void Remove(Guid id);
    }
}
