using System;
using Sysazo.Core.Collections;
using Sysazo.Core.Daemons;
using System.ComponentModel.DataAnnotations;

namespace Sysazo.Core.Model
{
  /// <summary>
  /// Represents job.
  /// </summary>
  [Serializable]
  public class Job
  {
    /// <summary>
    /// Created is UTC. Payload is never null after construction.
    /// </summary>
    public Job()
    {
      Created = DateTime.UtcNow;
      Payload = new PersistableDictionary();
    }

    /// <summary>
    /// Gets the ID of the job.
    /// </summary>
    public int ID { get; internal set; }

    /// <summary>
    /// Gets the when the job was created.
    /// </summary>
    public DateTime Created { get; set; }

    /// <summary>
    /// Gets when the job was started.
    /// </summary>
    public DateTime? Started { get; set; }

    /// <summary>
    /// Gets when the job was finished.
    /// </summary>
    public DateTime? Finished { get; set; }

    /// <summary>
    /// Gets the handler name.
    /// </summary>
    [Required]
    public string Handler { get; set; }

    /// <summary>
    /// Gets the dataset.
    /// </summary>
    public PersistableDictionary Payload { get; internal set; }

    /// <summary>
    /// Gets the number of errors in the job.
    /// </summary>
    public int Errors { get; set; }

    /// <summary>
    /// Gets the status.
    /// </summary>
    public JobStatus Status
    {
      // Finished takes precedence. A job with both Started and Finished set reports Finished, and
      // one with neither set reports Pending.
      get
			{
				if (Finished != null) { return JobStatus.Finished; } 
				if (Started != null) { return JobStatus.Working; }
				return JobStatus.Pending;
			}
    }

    public string Message { get; set; }
  }
}
