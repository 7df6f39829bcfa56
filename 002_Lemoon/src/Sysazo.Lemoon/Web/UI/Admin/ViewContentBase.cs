using Sysazo.Core.Model;

namespace Sysazo.Lemoon.Web.UI.Admin
{
    /// <summary>
    /// Derives from the non-generic base, so Content is typed as plain Content.
    /// </summary>
    public class ViewContentBase : UserControlBase
    {
        /// <summary>
        /// Called when the control is loaded.
        /// </summary>
        /// <param name="content">The content.</param>
        public virtual void OnLoad(Content content)
        {
        }
    }
}
