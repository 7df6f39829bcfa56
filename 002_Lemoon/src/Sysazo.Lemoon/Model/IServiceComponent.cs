/*
 * Contract for components that expose the application's services, twelve in all, as get-only
 * properties. They range from content, comments and tags through sites, users and permissions to
 * plugins and daemons, so a caller can reach any of them through one object.
 */
using Sysazo.Core.Services;
using Sysazo.Lemoon.Services;

namespace Sysazo.Lemoon.Model
{
    public interface IServiceComponent
    {

        ContentService ContentService { get; }
        CommentService CommentService { get; }
        SettingService SettingService { get; }
        SiteService SiteService { get; }
        UserService UserService { get; }
        ContentTypeService ContentTypeService { get; }
        TagService TagService { get; }
        DashboardService DashboardService { get; }
        PermissionService PermissionService { get; }
        PolicyService PolicyService { get; }
        PluginService PluginService { get; }
        DaemonService DaemonService { get; }
    }
}
