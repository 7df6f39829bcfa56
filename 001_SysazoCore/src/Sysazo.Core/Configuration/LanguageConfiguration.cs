using System.Configuration;

namespace Sysazo.Core.Configuration
{
    /// <summary>
    /// A language of the admin interface.
    /// </summary>
    public class LanguageConfiguration : ConfigurationElement
    {
        /// <summary>
        /// The two-letter culture code, e.g. "en".
        /// </summary>
        [ConfigurationProperty("code", IsKey = true)]
        public string Code
        {
            get { return (string)this["code"]; }
        }

        /// <summary>
        /// The name shown to the user, in the language itself.
        /// </summary>
        [ConfigurationProperty("name")]
        public string Name
        {
            get { return (string)this["name"]; }
        }
    }
}
