// Stand-in for System.DirectoryServices.AccountManagement.PrincipalContext (Active Directory): there is no
// directory here, so connecting to a domain fails as it does when no domain controller answers.
namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Domain = 1
    }

    public class PrincipalContext
    {
        public PrincipalContext(ContextType contextType, string name, string userName, string password)
        {
            throw new PrincipalServerDownException("The server could not be contacted.");
        }
    }

    public class PrincipalServerDownException : SystemException
    {
        public PrincipalServerDownException(string message)
            : base(message)
        {
        }
    }
}
