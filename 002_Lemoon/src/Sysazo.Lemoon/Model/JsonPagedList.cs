/*
 * JsonResponse carries a status and a message. JsonPagedList adds one page of items from a
 * PagedList plus its paging figures, which the constructor copies once into properties only the
 * class itself can set, so the object serializes as a flat snapshot.
 */
using System.Collections.Generic;
using Sysazo.Core.Collections;

namespace Sysazo.Lemoon.Model
{
  public class JsonResponse
  {
    public JsonResponse() { }

    public string Status { get; set; }

    public string Message { get; set; }
  }

  public class JsonPagedList<T> : JsonResponse
  {
    public JsonPagedList(PagedList<T> list)
    {      
      this.Data = list;

      // IsFirstPage and IsLastPage are simply the negations of HasPreviousPage and HasNextPage.
      this.IsFirstPage = !list.HasPreviousPage;

      this.IsLastPage = !list.HasNextPage;

      this.HasPreviousPage = list.HasPreviousPage;

      this.HasNextPage = list.HasNextPage;

      this.PageCount = list.PageCount;

      this.PageIndex = list.PageIndex;

      this.PageNumber = list.PageNumber;

      this.PageSize = list.PageSize;

      this.TotalItemCount = list.TotalItemCount;
    }

    public IList<T> Data { get; set; }
    public bool IsFirstPage { get; private set; }
    public bool IsLastPage { get; private set; }
    public bool HasPreviousPage { get; private set; }
    public bool HasNextPage { get; private set; }
    public int PageCount { get; private set; }
    public int PageIndex { get; private set; }
    public int PageNumber { get; private set; }
    public int PageSize { get; private set; }
    public int TotalItemCount { get; private set; }
  }
}
