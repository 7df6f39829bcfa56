/*
 * Enforces which content types may sit under a parent. The insert, copy and move hooks call
 * CheckAllowedChildren, which throws with a localized message when the child's type is not
 * accepted. The accepted list is the parent's own AllowedChildren if it has any, else its content
 * type's. Each name is resolved through BootStrapper and matched with IsAssignableFrom, so
 * subclasses also pass. GetAllowedChildren applies the same rule to list the loaded, enabled
 * content types a parent can take.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Sysazo.Core.Model;
using Sysazo.Core.Plugins;
using Sysazo.Core;
using Sysazo.Core.Helpers;
using Sysazo.Core.Collections;

namespace Sysazo.Lemoon.Modules.CoreModule
{
  [Author("Sysazo Software")]
  [Render(Description = "AllowedChildrenPlugin_Description", ResourceType = typeof(Properties.Resources))]
  [DefaultValues("IsEnabled", true)]
  [System.Serializable()]
  public class AllowedChildrenPlugin : Plugin
  {
    public void OnContentInsert(Content inserted)
    {
      // Only new content, with ID 0, is checked; updates pass through, and content with no parent
      // is accepted.
      if (inserted.ID == 0)
      {
        Content parent = (inserted.ParentID == null ? null : base.ContentService.Get<Content>((int)inserted.ParentID));

        CheckAllowedChildren(parent, inserted, true);
      }
    }

    public void OnContentCopy(Content source, Content destination)
    {
      // The destination is treated as the new parent and the source as the child.
      CheckAllowedChildren(destination, source, true);
    }

    public void OnContentMove(Content source, Content destination)
    {
      CheckAllowedChildren(destination, source, true);
    }

    internal bool CheckAllowedChildren(Content parent, Content child, bool throws)
    {
      if (parent == null)
        return true;

      // This special case is for a Form Content for a form module, hence is the bypass in place
      if (parent is Modules.FormModule.FormHolder && child is Modules.FormModule.FormContent)
        return true;

      // Parent has ability to override with its own allowed children, if any
      IList<string> allowedChildren = parent.AllowedChildren.IsNullOrEmpty() ? parent.ContentType.AllowedChildren ?? new List<string>() : parent.AllowedChildren;
      // Names that resolve to null are skipped, and an empty list accepts nothing. For example, a
      // parent listing only BlogEntry rejects a Blog child.
      List<Type> allowed = allowedChildren.ToList().ConvertAll<Type>(a => BootStrapper.GetExtensionType(a));

      foreach (Type a in allowed)
      {
        if (a != null && a.IsAssignableFrom(child.GetType()))
        {
          return true;
        }
      }

      if (throws)
      {
        throw new Exception(string.Format(Properties.Resources.AllowedChildrenPlugin_IsNotAllowed, child.ContentType.DisplayName, parent.Title));
      }

      return false;
    }

    public List<ContentType> GetAllowedChildren(Content content)
    {
      // Parent has ability to override with its own allowed children, if any
      IList<string> allowedChildren = content.AllowedChildren.IsNullOrEmpty() ? content.ContentType.AllowedChildren ?? new List<string>() : content.AllowedChildren;
      List<Type> allowed = allowedChildren.ToList().ConvertAll<Type>(a => BootStrapper.GetExtensionType(a));

      var q1 = ContentTypeService.GetAll().Where(p => p.IsLoaded && p.IsEnabled);
      var q2 = q1.Where(p => allowed.Exists(a => a != null && a.IsAssignableFrom(p.Type)));
      return q2.ToList();
    }
  }
}
