namespace Sysazo.Lemoon.Web.UI.WebControls
{
    /// <summary>
    /// A form field that lets the user pick among list items.
    /// </summary>
    public interface IListField<T>
    {
    }
}
