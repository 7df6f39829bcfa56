using System.Collections.Generic;
using Sysazo.Core.Model;

namespace Sysazo.Core.Repositories
{
    /// <summary>
    /// Stores the host names bound to sites and languages.
    /// </summary>
    public interface IBindingRepository
    {
        List<Binding> GetAll();

        void Insert(Binding binding);

        void Remove(int id);
    }
}
