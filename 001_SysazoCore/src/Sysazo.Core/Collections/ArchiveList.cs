using System;
using System.Collections.Generic;
using System.Linq;

namespace Sysazo.Core.Collections
{
    /// <summary>
    /// The number of content items created on each day.
    /// </summary>
    public class ArchiveList : Dictionary<DateTime, int>
    {
        public ArchiveList(IDictionary<DateTime, int> archive)
            : base(archive)
        {
        }

        /// <summary>
        /// The number of items on all days.
        /// </summary>
        public int GetCount()
        {
            return Values.Sum();
        }
    }
}
