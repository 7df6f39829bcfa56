namespace Sysazo.Core.Model
{
    /// <summary>
    /// A reference to a stored object; <see cref="Key"/> is the value kept in the data store.
    /// </summary>
    public interface IRef
    {
        string Key { get; set; }

        object Value { get; }
    }
}
