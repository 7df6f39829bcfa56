/*
 * Holds preview settings; a new instance starts with mode None and the current UTC time, and its
 * other members are null or false.
 */
using System;
namespace Sysazo.Core.Model
{
  public class Preview
  {
    public Preview()
    {
      Mode = PreviewMode.None;
      Date = DateTime.UtcNow;
    }
    public PreviewMode Mode { get; set; }
    public int? ID { get; internal set; }
    public int? LanguageID { get; internal set; }
    public DateTime? Date { get; internal set; }
    public bool AsAnonymous { get; internal set; }
    public bool UnPublished { get; internal set; }
  }
}
