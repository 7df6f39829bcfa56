/*
 * Gives a component its current content, typed as TContent, along with its site and user.
 */
using Sysazo.Core.Model;

namespace Sysazo.Lemoon.Model
{
    public interface IContextComponent<TContent>
        where TContent : Content
    {
        TContent Content { get; }
        Site Site { get; }
        User User { get; }
    }
}
