/*
 * Names the access policies, one per editorial or administrative area. They run from editorial
 * login and the dashboard through the Manage family for sites, users, roles, settings and more.
 * Values count up from zero in declaration order.
 */
namespace Sysazo.Lemoon.Model
{
    public enum Policy
    {
        EditorialLogin,
        Dashboard,
        Content,
        Files,
        Manage,
        ManageSite,
        ManageUsers,
        ManageRoles,
        ManageContentTypes,
        ManageGlobalPermissionsContent,
        ManageGlobalPermissionsSite,
        ManageRecycleBin,
        ManageSettings,
        ManageDaemons,
        ManagePlugins,
        ManageSysInformation,
        ManageDashboard,
        ManageWorkflow,
        ManageForms
    }
}
