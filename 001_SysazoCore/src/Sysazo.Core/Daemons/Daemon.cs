using System;
using Sysazo.Core.Model;
using Sysazo.Core.Properties;
using Sysazo.Core.Services;

namespace Sysazo.Core.Daemons
{
    /// <summary>
    /// An extension that runs in the background every Interval, started by a DaemonExecutor.
    /// </summary>
    [Serializable]
    public abstract class Daemon : Extension
    {
        [NonSerialized]
        private User _runAs;

        /// <summary>
        /// The user the daemon runs as, or null to run as the anonymous user.
        /// </summary>
        [Persisted, Render(Name = "Daemon_RunAsUsername_Name", Description = "Daemon_RunAsUsername_Description", ResourceType = typeof(Resources), Weight = 10)]
        public string RunAsUsername { get; set; }

        /// <summary>
        /// How often the daemon runs; null if it is not run on a schedule.
        /// </summary>
        [Persisted, Render(Name = "Daemon_Interval_Name", Description = "Daemon_Interval_Description", ResourceType = typeof(Resources), Weight = 20)]
        public TimeSpan? Interval { get; set; }

        [Persisted(IsReadOnly = true), Render(Name = "Daemon_LastRun_Name", ResourceType = typeof(Resources), Weight = 30)]
        public DateTime? LastRun { get; set; }

        [Persisted(IsReadOnly = true), Render(Name = "Daemon_Status_Name", ResourceType = typeof(Resources), Weight = 40)]
        public DaemonStatus Status { get; set; }

        /// <summary>
        /// The user named by RunAsUsername.
        /// </summary>
        public User RunAs
        {
            get
            {
                if (RunAsUsername == null)
                {
                    return null;
                }
                if (_runAs == null || _runAs.Username != RunAsUsername)
                {
                    _runAs = UserService.GetByUsername(RunAsUsername);
                }
                return _runAs;
            }
        }

        /// <summary>
        /// Whether the daemon handles queued jobs (Job.Handler is its ID); such daemons override this.
        /// </summary>
        public virtual bool IsHandler
        {
            get { return false; }
        }

        protected UserService UserService
        {
            get { return ServiceLocator.Get<UserService>(); }
        }

        /// <summary>
        /// Does the daemon's work once.
        /// </summary>
        public abstract void Run();
    }
}
