using System;

namespace Sysazo.Core.Model
{
  /// <summary>
  /// Represents the icon for a taxonomy, content, or section.
  /// </summary>
  [Serializable, AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
  public class IconAttribute : Attribute
  {
    /// <summary>
    /// Only one icon is allowed per class.
    /// </summary>
    public IconAttribute(string icon)
    {
      Icon = icon;
    }

    public string Icon { get; private set; }
  }
}
