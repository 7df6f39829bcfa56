using System.Collections.Generic;
using Sysazo.Core.Model;

namespace Sysazo.Core.Repositories
{
    /// <summary>
    /// Stores the registered extensions: content types, plugins, daemons and menu items.
    /// </summary>
    public interface IExtensionRepository
    {
        List<Extension> GetAll();

        void Insert(Extension extension);

        void Update(Extension extension);

        void Remove(string id);
    }
}
