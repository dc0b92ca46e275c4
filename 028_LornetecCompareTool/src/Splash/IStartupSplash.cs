namespace Lornetec.CompareTool.Splash
{
    /// <summary>
    /// Splash shown during start-up until the main UI is ready.
    /// </summary>
    public interface IStartupSplash
    {
        /// <summary>
        /// Sets the status text inside of the splash.
        /// </summary>
        /// <param name="status"></param>
        /// <returns>Whether the status could be set.</returns>
        bool TrySetStatus( string status );

        /// <summary>
        /// Closes the splash screen window.
        /// </summary>
        void Close( string reason );
    }
}
