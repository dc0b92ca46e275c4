namespace Lornetec.CompareRunner
{
    /// <summary>
    /// Behaviour of track changes mode when Word opens and saves a document file
    /// </summary>
    public enum RedlineTrackChangesBehaviour
    {
        /// <summary>
        /// Behaviour is unknown - this is the default in compare results earlier than v8.0, and in v8.0 only if the rest setting is not changed from default
        /// Reretrieving the comparison has the side effect of setting Open behaviour after opening the document.
        /// </summary>
        Unknown,

        /// <summary>
        /// Track changes is permanently enabled regardless of settings in each file.  This is the behaviour in v7.0 and earlier.
        /// Any time we open a file in word we will turn track changes off - this preserves undo, and should be safe because tracked changes should have the same status in the original and modified files.
        /// If the modified file already contains tracked changes, their status should not be changed. Checking track changes status at the time each file is opened in compare is sufficient for this, because we always set the track changes status to off when opening, so when saving it will still be off in the original file and on for the modified file, regardless of what was stored in the file.
        /// </summary>
        Open,

        /// <summary>
        /// In v8.0 enables track changes on save as well as on open unless the document already contains tracked changes in which case it is unchanged - this is the new behaviour.
        /// </summary>
        Save,
    }
}
