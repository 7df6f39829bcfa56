using System.Configuration;

namespace Sysazo.Core.Configuration
{
    /// <summary>
    /// An admin theme: a folder under ~/admin/theme/.
    /// </summary>
    public class ThemeConfiguration : ConfigurationElement
    {
        [ConfigurationProperty("name", DefaultValue = "default")]
        public string Name
        {
            get { return (string)this["name"]; }
        }
    }
}
