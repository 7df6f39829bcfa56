/*
 * Plain data record for one clipboard entry: IDs, area, title, copy flag and child flag.
 */
namespace Sysazo.Lemoon.Model
{
  public class ClipBoardItem
  {
    public int ID { get; set; }

    public int LanguageID { get; set; }

    public string Area { get; set; }

    public bool IsCopy { get; set; }

    public string Title { get; set;}

    public bool HasChildren { get; set; }
  }
}
