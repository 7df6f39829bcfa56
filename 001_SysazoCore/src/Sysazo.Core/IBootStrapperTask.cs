namespace Sysazo.Core
{
    /// <summary>
    /// Work done when the application starts and stops; BootStrapper finds the implementing classes
    /// in the loaded assemblies and creates them through the container.
    /// </summary>
    public interface IBootStrapperTask
    {
        /// <summary>
        /// Runs as the application starts; Shutdown runs as it stops.
        /// </summary>
        void Startup();

        void Shutdown();
    }
}
