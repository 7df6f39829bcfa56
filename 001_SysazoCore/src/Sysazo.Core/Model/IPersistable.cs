using Sysazo.Core.Collections;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// An object whose [Persisted] properties are stored as a <see cref="PersistableDictionary"/>.
    /// </summary>
    public interface IPersistable
    {
        void Load(PersistableDictionary values);
    }
}
