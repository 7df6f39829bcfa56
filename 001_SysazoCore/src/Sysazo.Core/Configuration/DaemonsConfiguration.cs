using System;
using System.Configuration;

namespace Sysazo.Core.Configuration
{
    /// <summary>
    /// The &lt;daemons&gt; element of the &lt;sysazo&gt; section.
    /// </summary>
    public class DaemonsConfiguration : ConfigurationElement
    {
        /// <summary>
        /// How often each daemon executor checks whether its daemon is due.
        /// </summary>
        [ConfigurationProperty("interval", DefaultValue = "00:01:00")]
        public TimeSpan Interval
        {
            get { return (TimeSpan)this["interval"]; }
        }
    }
}
