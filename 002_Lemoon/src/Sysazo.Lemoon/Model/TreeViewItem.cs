/*
 * Node for a tree view, holding its title, IDs, link, styling and child nodes. The constructor
 * starts each node with an empty child list, unselected, without children and with an empty
 * message.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Sysazo.Lemoon.Model
{
  [DebuggerDisplay("ID = {ID}, Title = {Title}")]
  public class TreeViewItem
  {
    public TreeViewItem()
    {
      this.Children = new List<TreeViewItem>();
      this.IsSelected = false;
      this.HasChildren = false;
      this.Message = string.Empty;
    }

    public string Title { get; set; }

    public int ID { get; set; }

    public int LanguageID { get; set; }

    public string Message { get; set; }

    public string Link { get; set; }

    public IList<TreeViewItem> Children { get; set; } 

    public bool HasChildren { get; set; }

    public bool IsSelected { get; set; }

    public bool IsOpen
    {
      get
      {
        // True only when HasChildren is set and children are loaded; a node flagged HasChildren
        // with an empty list reads as closed.
        if (this.HasChildren && this.Children.Count > 0)
        {
          return true;
        }
        else
        {
          return false;
        }
      }
    }

    public string CssClass { get; set; }

    public string Icon { get; set; }
  }
}
