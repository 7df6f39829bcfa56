/*
 * Runs one daemon on a one-shot timer that re-arms itself after each tick, so ticks never overlap.
 * Each tick reloads the daemon by ID and runs it when it is enabled, loaded, has an interval, is
 * not marked Running and that interval has passed since its last run. Start arms the timer, and
 * Stop takes the callback's lock, so it waits for a tick in progress.
 */
using System;
using System.Reflection;
using System.Security.Principal;
using Sysazo.Core.Configuration;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using System.Threading;
using log4net;

namespace Sysazo.Core.Daemons
{
  public class DaemonExecutor
  {
    private readonly DaemonService _daemonService;
    private readonly UserService _userService;
    private Daemon _daemon;
    private readonly int _pollInterval;
    private readonly Timer _timer;
    private string _appDir;
    private bool _stopped;

    private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

    public DaemonExecutor(Daemon daemon)
    {
      // Captured on the constructing thread and written back into the context before each run from
      // the timer thread.
      _appDir = SysazoContext.Current.ApplicationDirectory;
      _daemon = daemon;
      _daemonService = ServiceLocator.Get<DaemonService>();
      _userService = ServiceLocator.Get<UserService>();
      _pollInterval = (int)SysazoConfiguration.Current.Daemons.Interval.TotalMilliseconds;
      // Created disarmed; the daemon ID is the state handed to Callback, which reloads the daemon
      // by that ID on every tick.
      _timer = new Timer(Callback, daemon.ID, Timeout.Infinite, Timeout.Infinite);
    }

    public void Start()
    {
      // A daemon saved as Running would be skipped by every tick, so its status is reset and saved
      // before the timer is armed.
      if (_daemon.Status != DaemonStatus.Ready) { _daemon.Status = DaemonStatus.Ready; _daemonService.Update(_daemon); }

      _timer.Change(_pollInterval, Timeout.Infinite);
      _log.DebugFormat("{0} started", _daemon.Name);
    }

    public void Stop()
    {
      lock (_timer)
      {
        _stopped = true;
        _timer.Change(Timeout.Infinite, Timeout.Infinite);
        _timer.Dispose();
      }
      _log.DebugFormat("{0} stopped", _daemon.Name);
    }

    private void Callback(object state)
    {
      lock (_timer)
      {
        if (_stopped) return;
        _daemon = _daemonService.Get((string)state);

        if (_daemon != null && _daemon.IsEnabled && _daemon.IsLoaded && _daemon.Interval != null && _daemon.Status != DaemonStatus.Running)
        {
          // Example: a last run at 10:00 with a one-hour interval runs at the first tick after
          // 11:00, so a start can lag by up to one poll interval.
          if (_daemon.LastRun == null || DateTime.UtcNow > _daemon.LastRun.Value.Add(_daemon.Interval.Value))
          {
            try
            {
              SysazoContext.Current.ApplicationDirectory = _appDir;
              SysazoContext.Current.ApplicationPath = "/";
              SysazoContext.Current.ContentFilter = Model.ContentFilter.Unpublished;
              SysazoContext.Current.RequestLocation = Model.RequestLocation.Admin;
              _daemon.Status = DaemonStatus.Running;
              _daemonService.Update(_daemon);
              _log.DebugFormat("{0} is {1}", _daemon.Name, _daemon.Status);

              Impersonate();

              _daemon.Run();
              _daemon.Status = DaemonStatus.Ready;
              _log.DebugFormat("{0} is {1}", _daemon.Name, _daemon.Status);
            }
            catch (Exception ex)
            {
              // LastRun is still stamped in the finally block, so a failed daemon is retried once
              // its interval has passed again.
              _daemon.Status = DaemonStatus.Failed;
              _log.DebugFormat("{0} has {1}", _daemon.Name, _daemon.Status);
              _log.Error(_daemon.ID + " threw an exception.", ex);
            }
            finally
            {
              _daemon.LastRun = DateTime.UtcNow;
              _daemonService.Update(_daemon);
            }
          }
        }
        // Re-armed even when the daemon was skipped; a stopped executor returns early and never
        // reaches this.
        _timer.Change(_pollInterval, Timeout.Infinite);
      }
    }

    private void Impersonate()
    {
      if (_daemon.RunAs != null) { _daemon.RunAs.Identity = new GenericIdentity(_daemon.RunAs.Username, "Daemon"); }
      SysazoContext.Current.User = _daemon.RunAs ?? UserService.GetAnonymous();
    }
  }
}
