using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Unity;
using Sysazo.Core.Model;

namespace Sysazo.Core.Repositories
{
    /// <summary>
    /// A storage back end: installs and checks its database and registers its repositories.
    /// </summary>
    public interface IRepositoryProvider
    {
        void Install();

        List<InstallationCheck> GetInstallationChecks();

        bool IsInstalled { get; }

        Version Version { get; }

        long TotalSize { get; }

        void Initialize(NameValueCollection settings);

        void Register(IUnityContainer container);
    }
}
