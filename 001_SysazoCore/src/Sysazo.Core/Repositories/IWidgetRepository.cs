/*
 * Declares widget storage: get, insert, update and remove by ID, and list the widgets of one
 * dashboard.
 */
using System.Collections.Generic;
using Sysazo.Core.Model;

namespace Sysazo.Core.Repositories
{
    public interface IWidgetRepository
    {
        Widget Get(int id);

        List<Widget> GetByDashboard(int dashboardID);

        void Insert(Widget widget);

        void Remove(int id);

        void Update(Widget widget);
    }
}
