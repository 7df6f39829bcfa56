using System.Collections.Generic;
using Sysazo.Core.Model;

namespace Sysazo.Core.Repositories
{
    public interface IMimeTypeRepository
    {
        MimeType Get(string extension);

        List<MimeType> Get();

        void Insert(MimeType mimetype);

        void Remove(string extension);

        void Update(MimeType mimetype);
    }
}
