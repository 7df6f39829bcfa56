/*
 * Declares dashboard storage: list every dashboard and insert a new one.
 */
using System.Collections.Generic;
using Sysazo.Core.Model;

namespace Sysazo.Core.Repositories
{
    public interface IDashboardRepository
    {
        List<Dashboard> GetAll();

        void Insert(Dashboard dashboard);
    }
}
