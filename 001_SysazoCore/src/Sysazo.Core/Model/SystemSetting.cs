namespace Sysazo.Core.Model
{
    /// <summary>
    /// Settings of the system itself; stored by name (IsSystem = 1).
    /// </summary>
    public enum SystemSetting
    {
        License
    }
}
