namespace Sysazo.Core.Model
{
    /// <summary>
    /// One check made before installing the database.
    /// </summary>
    public class InstallationCheck
    {
        public string Text { get; set; }

        public CheckStatus Status { get; set; }

        public string FailureMessage { get; set; }
    }
}
