using System;
using System.Diagnostics;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// A named value as it is stored (a setting, or one persisted property).
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{Name} = {Value}")]
    public class PersistedValue
    {
        public string Name { get; set; }

        public object Value { get; set; }

        public Type ValueType
        {
            get { return Value == null ? null : Value.GetType(); }
        }
    }
}
