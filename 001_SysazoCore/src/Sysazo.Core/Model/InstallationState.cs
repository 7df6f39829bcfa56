namespace Sysazo.Core.Model
{
    /// <summary>
    /// Whether the database still has to be installed.
    /// </summary>
    public enum InstallationState
    {
        Required = 0,
        Complete = 1
    }
}
