/*
 * Declares a read-only source that returns the whole list of MIME types.
 */
using System.Collections.Generic;
using Sysazo.Core.Model;

namespace Sysazo.Core.Repositories
{
    public interface IMimeTypeRepository
    {
        List<MimeType> Get();
    }
}
