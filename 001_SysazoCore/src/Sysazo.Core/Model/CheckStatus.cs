namespace Sysazo.Core.Model
{
    /// <summary>
    /// The result of an installation check; a check that has not run counts as failed.
    /// </summary>
    public enum CheckStatus
    {
        Failed = 0,
        Passed = 1
    }
}
