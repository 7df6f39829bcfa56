using System.Configuration;

namespace Sysazo.Core.Configuration
{
    /// <summary>
    /// The &lt;sysazo&gt; section of the application's configuration file.
    /// </summary>
    public class SysazoConfiguration : ConfigurationSection
    {
        public const string SectionName = "sysazo";

        private static SysazoConfiguration _current;

        /// <summary>
        /// The configured section, or one with the default values when the file has none.
        /// </summary>
        public static SysazoConfiguration Current
        {
            get { return _current ?? (_current = (SysazoConfiguration)ConfigurationManager.GetSection(SectionName) ?? new SysazoConfiguration()); }
        }

        /// <summary>
        /// Whether users sign in with their Windows account instead of the membership provider.
        /// </summary>
        [ConfigurationProperty("windowsAuthentication", DefaultValue = false)]
        public bool WindowsAuthentication
        {
            get { return (bool)this["windowsAuthentication"]; }
        }

        /// <summary>
        /// The URL segment files are served under.
        /// </summary>
        [ConfigurationProperty("filePath", DefaultValue = "file")]
        public string FilePath
        {
            get { return (string)this["filePath"]; }
        }

        /// <summary>
        /// The URL segment image thumbnails are served under.
        /// </summary>
        [ConfigurationProperty("thumbPath", DefaultValue = "thumb")]
        public string ThumbPath
        {
            get { return (string)this["thumbPath"]; }
        }

        [ConfigurationProperty("daemons")]
        public DaemonsConfiguration Daemons
        {
            get { return (DaemonsConfiguration)this["daemons"]; }
        }

        /// <summary>
        /// The admin theme.
        /// </summary>
        [ConfigurationProperty("theme")]
        public ThemeConfiguration Theme
        {
            get { return (ThemeConfiguration)this["theme"]; }
        }

        /// <summary>
        /// The admin theme that holds the files the current theme lacks.
        /// </summary>
        [ConfigurationProperty("defaultTheme")]
        public ThemeConfiguration DefaultTheme
        {
            get { return (ThemeConfiguration)this["defaultTheme"]; }
        }

        /// <summary>
        /// The languages of the admin interface; the first is the default.
        /// </summary>
        [ConfigurationProperty("languages")]
        public LanguageConfigurationCollection Languages
        {
            get { return (LanguageConfigurationCollection)this["languages"]; }
        }
    }
}
