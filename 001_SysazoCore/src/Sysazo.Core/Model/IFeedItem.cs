using System.ServiceModel.Syndication;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// An item that can be published in a feed.
    /// </summary>
    public interface IFeedItem
    {
        SyndicationItem AutoFeedItem(bool showFull);
    }
}
