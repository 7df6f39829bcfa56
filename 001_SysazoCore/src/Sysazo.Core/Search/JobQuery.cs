using Sysazo.Core.Model;

namespace Sysazo.Core.Search
{
    /// <summary>
    /// A search of the jobs, newest first (null filters: all).
    /// </summary>
    public class JobQuery : Query
    {
        public string Handler { get; set; }

        public JobStatus? Status { get; set; }
    }
}
