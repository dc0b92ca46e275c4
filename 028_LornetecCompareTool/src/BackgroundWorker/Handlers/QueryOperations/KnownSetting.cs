namespace Lornetec.CompareTool.BackgroundWorker.Handlers.QueryOperations
{
    /// <summary>
    /// Settings a pipe client may name in a get or set request; the request's setting name is
    /// parsed against these member names.
    /// </summary>
    public enum KnownSetting
    {
        OfficeAddinPreferences,
        PersistedViewerValues,
        CustomStatusTags,
        SendStatistics
    }
}
