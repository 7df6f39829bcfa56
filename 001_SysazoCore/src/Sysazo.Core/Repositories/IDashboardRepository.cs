using System.Collections.Generic;
using Sysazo.Core.Model;

namespace Sysazo.Core.Repositories
{
    public interface IDashboardRepository
    {
        List<Dashboard> GetAll();

        void Insert(Dashboard dashboard);

        void Remove(int id);

        void Update(Dashboard dashboard);
    }
}
