// Stand-in for System.DirectoryServices.AccountManagement.PrincipalContext (Active Directory). The domain is a
// directory file, ActiveDirectory.xml in the data directory (App_Data):
//   <directory domain="example">
//     <user sam="jdoe" name="John Doe" email="jdoe@example.com" description="..." guid="..." enabled="true" />
//     <group name="Writers" description="..." guid="..."><member sam="jdoe" /></group>
//   </directory>
// A context of that domain (or of no named domain: the machine's own) answers from the file, read anew each
// time; without the file, or for another domain, connecting fails as it does when no domain controller answers.
using System.IO;
using System.Xml.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Domain = 1
    }

    public class PrincipalContext
    {
        private readonly string _file;

        public PrincipalContext(ContextType contextType, string name, string userName, string password)
        {
            var folder = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
            _file = Path.Combine(folder, "ActiveDirectory.xml");
            if (!File.Exists(_file) || (!string.IsNullOrEmpty(name) && !string.Equals(name, (string)XElement.Load(_file).Attribute("domain"), StringComparison.OrdinalIgnoreCase)))
            {
                throw new PrincipalServerDownException("The server could not be contacted.");
            }
        }

        internal XElement Directory
        {
            get { return XElement.Load(_file); }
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
