/*
 * The states shown in a daemon's read-only, persisted Status property.
 */
namespace Sysazo.Core.Daemons
{
    public enum DaemonStatus
    {
        Ready,
        Running,
        Failed
    }
}
