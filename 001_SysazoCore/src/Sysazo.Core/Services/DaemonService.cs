/*
 * Manages daemon extensions through the inherited extension service, narrowing lookups to the
 * Daemon type, and guards changes to the account a daemon runs as. Update compares the incoming
 * daemon with the stored one, and when the run-as username changes to a non-null value it requires
 * a password that authenticates the new RunAs user before the base Update stores the daemon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sysazo.Core.Daemons;
using Sysazo.Core.Repositories;
using System.Reflection;

namespace Sysazo.Core.Services {
	using log4net;
	using global::Sysazo.Core.Model;

    public class DaemonService : ExtensionService {
        private readonly UserService _userService;
		/// <summary>
		/// This constructor will be used if you are trying to inject from Unity IoC.
		/// </summary>
		/// <param name="cacheService"></param>
		/// <param name="extensionRepository"></param>
	    public DaemonService(CacheService cacheService, IExtensionRepository extensionRepository, UserService userService) : base(cacheService, extensionRepository) {
	        _userService = userService;
	    }

        public Daemon Get(string id) {
			return Get<Daemon>(id);
        }

        public List<Daemon> GetAll() {
			return GetExtensions().Where(x => x is Daemon).Cast<Daemon>().ToList();
        }

		public void Update(Daemon daemon) {
			// A null password means this overload throws whenever the run-as username changes to a
			// non-null value.
			Update(daemon, null);
		}

        public void Update(Daemon daemon, string password) {
            var currentDaemon = Get(daemon.ID);

            if (daemon.RunAsUsername != null && daemon.RunAsUsername != currentDaemon.RunAsUsername) {
                if (string.IsNullOrEmpty(password))
                    throw new InvalidOperationException("To change the user running the daemon you must supply a password.");

                // A null result from Authenticate counts as a failed login, and a missing RunAs
                // user fails the same way.
                if (daemon.RunAs == null || _userService.Authenticate(daemon.RunAs.Username, password) == null) {
                    throw new ArgumentException("Incorrect username and/or password.");
                }
            }
            base.Update(daemon);
        }

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
