namespace Sysazo.Lemoon.Model
{
    /// <summary>
    /// Marks a page, control or master page that works within the current request's content, site and user.
    /// </summary>
    public interface IContextComponent
    {
    }
}
