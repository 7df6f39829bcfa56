// Stand-in for the contract of the vendor's licence server (a web service that issues and signs licences).
namespace LicenseServer
{
    public interface ILicenseServer
    {
        /// <summary>Issues a signed licence (license XML) for the key; null when refused.</summary>
        string Register(string key);

        /// <summary>Issues the current signed licence (license XML) for the key; null when refused.</summary>
        string Update(string key);

        /// <summary>Whether the licence (license XML) carries the server's valid signature.</summary>
        bool Verify(string license);
    }
}
