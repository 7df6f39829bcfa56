/*
 * Serves dashboards and widgets through a read-through cache. Each getter asks CacheService first,
 * loads from the repository on a miss, and passes what it loaded back to the cache. Each write
 * goes to the repository first and only then notifies the cache, with the same object or ID.
 * Dashboards are cached as one list for all users and filtered on every call. Widgets are cached
 * by their own ID and as lists per dashboard.
 */
using System.Collections.Generic;
using System.Linq;
using Sysazo.Core.Model;
using Sysazo.Core.Repositories;

namespace Sysazo.Core.Services
{
    /// <summary>
    /// The admin dashboards (shared ones have no UserID) and their widgets.
    /// </summary>
    public class DashboardService
    {
        private readonly CacheService _cacheService;
        private readonly IDashboardRepository _dashboardRepository;
        private readonly IWidgetRepository _widgetRepository;

        public DashboardService(CacheService cacheService, IDashboardRepository dashboardRepository, IWidgetRepository widgetRepository)
        {
            _cacheService = cacheService;
            _dashboardRepository = dashboardRepository;
            _widgetRepository = widgetRepository;
        }

        #region Dashboards

        /// <summary>
        /// The shared dashboards.
        /// </summary>
        public List<Dashboard> GetDashboardsByUser()
        {
            // A null user ID selects the dashboards whose UserID is null.
            return GetDashboardsByUser(null);
        }

        /// <summary>
        /// The dashboards of the user, or the shared ones for null, by weight.
        /// </summary>
        public List<Dashboard> GetDashboardsByUser(int? userID)
        {
            // The whole dashboard list is loaded and cached at once, whatever user is asked for.
            var dashboards = _cacheService.OnDashboardsLoad();
            if (dashboards == null)
            {
                dashboards = _dashboardRepository.GetAll();
                _cacheService.OnDashboardsLoaded(dashboards);
            }
            // The nullable comparison means a user gets only their own rows. For example, userID 5
            // matches only UserID 5 and not the shared rows, while null matches only the shared
            // ones.
            return dashboards.Where(x => x.UserID == userID).OrderBy(x => x.Weight).ToList();
        }

        public void InsertDashboard(Dashboard dashboard)
        {
            _dashboardRepository.Insert(dashboard);
            _cacheService.OnDashboardInserted(dashboard);
        }

        #endregion

        #region Widgets

        public Widget GetWidget(int id)
        {
            var widget = _cacheService.OnWidgetLoad(id);
            if (widget == null)
            {
                widget = _widgetRepository.Get(id);
                // The repository result is handed to the cache before returning, so the next call
                // for this ID is served from the cache.
                _cacheService.OnWidgetLoaded(widget);
            }
            return widget;
        }

        public List<Widget> GetWidgetsByDashboard(int dashboardID)
        {
            var widgets = _cacheService.OnWidgetsLoad(dashboardID);
            if (widgets == null)
            {
                // A miss loads the widgets of just this dashboard, and the cache stores them under
                // the dashboard's ID.
                widgets = _widgetRepository.GetByDashboard(dashboardID);
                _cacheService.OnWidgetsLoaded(dashboardID, widgets);
            }
            return widgets;
        }

        public void InsertWidget(int dashboardID, Widget widget)
        {
            // The dashboard ID is set before the insert so that both the stored row and the cache
            // notification carry it.
            widget.DashboardID = dashboardID;
            _widgetRepository.Insert(widget);
            _cacheService.OnWidgetInserted(widget);
        }

        public void UpdateWidget(Widget widget)
        {
            _widgetRepository.Update(widget);
            _cacheService.OnWidgetUpdated(widget);
        }

        public void RemoveWidget(int id)
        {
            _widgetRepository.Remove(id);
            _cacheService.OnWidgetRemoved(id);
        }

        #endregion
    }
}
