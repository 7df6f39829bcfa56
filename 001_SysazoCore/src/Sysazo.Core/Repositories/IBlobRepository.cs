using System;
using System.Collections.Generic;
using Sysazo.Core.Model;

namespace Sysazo.Core.Repositories
{
    public interface IBlobRepository
    {
        Blob Get(Guid id);

        List<Blob> GetAll();

        long GetSize();

        void Insert(Blob blob);

        void Update(Blob blob);

        void Remove(Guid id);

        void SetSearchText(Guid id, string text);
    }
}
