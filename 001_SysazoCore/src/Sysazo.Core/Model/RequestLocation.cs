namespace Sysazo.Core.Model
{
    /// <summary>
    /// The part of the application the current request is for; NotSpecified is the public site.
    /// </summary>
    public enum RequestLocation
    {
        Unknown = 0,
        NotSpecified,
        Admin,
        Installation,
        Upgrade,
        Login,
        Logout,
        Messages,
        StaticFile,
        EmbeddedResource
    }
}
