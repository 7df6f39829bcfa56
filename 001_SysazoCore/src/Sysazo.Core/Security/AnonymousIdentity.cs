using System;
using System.Security.Principal;

namespace Sysazo.Core.Security
{
    /// <summary>
    /// The identity of a user that is not signed in.
    /// </summary>
    [Serializable]
    public class AnonymousIdentity : IIdentity
    {
        public string AuthenticationType
        {
            get { return string.Empty; }
        }

        public bool IsAuthenticated
        {
            get { return false; }
        }

        public string Name
        {
            get { return string.Empty; }
        }
    }
}
