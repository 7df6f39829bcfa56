using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;
using LicenseServer;
using log4net;
using Sysazo.Core.Model;

namespace Sysazo.Core.Services
{
    /// <summary>
    /// The licence: stored as license XML in the system setting License. The licence server issues
    /// licences for keys and signs them; a licence is valid while it has not expired and the server
    /// accepts its signature.
    /// </summary>
    public class LicenseService
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly Regex _keyFormat = new Regex(@"^[0-9A-Z]{5}(-[0-9A-Z]{5}){3}$", RegexOptions.IgnoreCase);
        private readonly SettingService _settingService;
        private readonly ILicenseServer _licenseServer;

        public LicenseService(SettingService settingService, ILicenseServer licenseServer)
        {
            _settingService = settingService;
            _licenseServer = licenseServer;
        }

        /// <summary>
        /// The stored licence, or null.
        /// </summary>
        public License Get()
        {
            var xml = _settingService.GetSystemSetting<string>(SystemSetting.License);
            return string.IsNullOrEmpty(xml) ? null : new License(XElement.Parse(xml));
        }

        public bool IsValid(License license)
        {
            return license != null
                && (license.Expires == null || license.Expires > DateTime.UtcNow)
                && _licenseServer.Verify(license.ToXml().ToString());
        }

        /// <summary>
        /// Whether the key has the form of a licence key (XXXXX-XXXXX-XXXXX-XXXXX).
        /// </summary>
        public bool VerifyKey(string key)
        {
            return key != null && _keyFormat.IsMatch(key);
        }

        /// <summary>
        /// Asks the licence server for a licence for the key and stores it; null when refused.
        /// </summary>
        public License Register(string key)
        {
            return Store(_licenseServer.Register(key));
        }

        /// <summary>
        /// Asks the licence server for the current licence of the stored key and stores it; null when refused.
        /// </summary>
        public License Update()
        {
            var license = Get();
            return license == null ? null : Store(_licenseServer.Update(license.Key));
        }

        /// <summary>
        /// The query string that identifies the licence to the support site.
        /// </summary>
        public string GetSupportQueryString()
        {
            var license = Get();
            return license == null ? string.Empty : "?key=" + HttpUtility.UrlEncode(license.Key);
        }

        private License Store(string xml)
        {
            if (xml == null)
            {
                _log.Warn("The licence server refused the request.");
                return null;
            }

            _settingService.SetSystemSetting(SystemSetting.License, xml);
            return new License(XElement.Parse(xml));
        }
    }
}
