/*
 * Declares comment storage: get, insert, update and remove by integer ID, and paged search driven
 * by a CommentQuery.
 */
using Sysazo.Core.Collections;
using Sysazo.Core.Model;
using Sysazo.Core.Search;

namespace Sysazo.Core.Repositories
{
    public interface ICommentRepository
    {
        Comment Get(int id);

        void Insert(Comment comment);

        void Remove(int id);

        PagedList<Comment> Search(CommentQuery query);

        void Update(Comment comment);
    }
}
