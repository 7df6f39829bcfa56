/*
 * Byte enumeration that picks an editor: TinyMCE or the comment editor.
 */
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Web.UI.Admin.WebControls
{
   public enum EditorType : byte
   {
       TinyMCE,
       Comment
   }
}
