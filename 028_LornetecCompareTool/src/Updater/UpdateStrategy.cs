namespace Lornetec.CompareTool.Updater
{
    /// <summary>
    /// Update install behaviour.
    /// </summary>
    public enum UpdateStrategy
    {
        /// <summary>Standard install.</summary>
        Standard,

        /// <summary>Automatic update.</summary>
        AutoUpdate
    }
}
