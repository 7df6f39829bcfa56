namespace Sysazo.Core.Model
{
    /// <summary>
    /// An object that can return a copy of itself that shares no mutable state with the original.
    /// </summary>
    public interface IDeepCloneable
    {
        object DeepClone();
    }
}
