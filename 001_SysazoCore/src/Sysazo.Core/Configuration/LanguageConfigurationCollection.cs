using System.Configuration;

namespace Sysazo.Core.Configuration
{
    /// <summary>
    /// The &lt;languages&gt; element of the &lt;sysazo&gt; section: &lt;add code="" name="" /&gt; items.
    /// </summary>
    public class LanguageConfigurationCollection : ConfigurationElementCollection
    {
        public LanguageConfiguration this[int index]
        {
            get { return (LanguageConfiguration)BaseGet(index); }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new LanguageConfiguration();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((LanguageConfiguration)element).Code;
        }
    }
}
