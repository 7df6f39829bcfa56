namespace Sysazo.Core.Model
{
    /// <summary>
    /// Whether a change applies to the item, its descendants or both.
    /// </summary>
    public enum RecursionMethod
    {
        ItemOnly = 1,
        DescendantsOnly = 2,
        ItemAndDescendants = 3
    }
}
