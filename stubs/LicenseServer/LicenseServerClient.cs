// Stand-in for the client of the vendor's licence server, which cannot be reached: it refuses every
// request. It issues no licence and accepts no signature.
namespace LicenseServer
{
    public class LicenseServerClient : ILicenseServer
    {
        public string Register(string key)
        {
            return null;
        }

        public string Update(string key)
        {
            return null;
        }

        public bool Verify(string license)
        {
            return false;
        }
    }
}
