using System.Collections.Generic;
using Sysazo.Core.Collections;
using Sysazo.Core.Model;
using Sysazo.Core.Repositories;
using Sysazo.Core.Search;

namespace Sysazo.Core.Services
{
    /// <summary>
    /// The job queue: work queued for a handler (a daemon or plugin, Job.Handler = its ID).
    /// </summary>
    public class JobService
    {
        private readonly IJobRepository _jobRepository;

        public JobService(IJobRepository jobRepository)
        {
            _jobRepository = jobRepository;
        }

        public Job Get(int id)
        {
            return _jobRepository.Get(id);
        }

        /// <summary>
        /// All jobs of the handler.
        /// </summary>
        public List<Job> GetByHandler(string handler)
        {
            return Search(new JobQuery { Handler = handler });
        }

        public PagedList<Job> Search(JobQuery query)
        {
            return _jobRepository.Search(query);
        }

        public void Insert(Job job)
        {
            _jobRepository.Insert(job);
        }

        public void Update(Job job)
        {
            _jobRepository.Update(job);
        }

        /// <summary>
        /// Puts the job back in the queue to be run again.
        /// </summary>
        public void SetPending(Job job)
        {
            job.Started = null;
            job.Finished = null;
            Update(job);
        }

        public void Remove(int id)
        {
            _jobRepository.Remove(id);
        }
    }
}
