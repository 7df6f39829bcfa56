/*
 * Job states Pending, Working and Finished, with explicit values 0 to 2.
 */
namespace Sysazo.Core.Model
{
    public enum JobStatus
    {
        Pending = 0,
        Working = 1,
        Finished = 2
    }
}
