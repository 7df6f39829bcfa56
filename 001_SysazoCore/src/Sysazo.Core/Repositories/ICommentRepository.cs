using System.Collections.Generic;
using Sysazo.Core.Collections;
using Sysazo.Core.Model;
using Sysazo.Core.Search;

namespace Sysazo.Core.Repositories
{
    public interface ICommentRepository
    {
        Comment Get(int id);

        List<Comment> GetChildren(int parentID);

        int GetCount();

        List<Comment> GetByContent(int contentID, int languageID);

        void Insert(Comment comment);

        void Remove(int id);

        PagedList<Comment> Search(CommentQuery query);

        void Update(Comment comment);
    }
}
