using System;
using System.Collections.Generic;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// Default values of an extension given as name/value pairs, e.g. [DefaultValues("IsEnabled", true, "Template", "...")].
    /// </summary>
    [Serializable, AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class DefaultValuesAttribute : Attribute
    {
        public DefaultValuesAttribute(params object[] nameValuePairs)
        {
            Values = new Dictionary<string, object>();

            for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
            {
                Values[(string)nameValuePairs[i]] = nameValuePairs[i + 1];
            }
        }

        public Dictionary<string, object> Values { get; private set; }
    }
}
