namespace Lornetec.CompareRunner
{
    /// <summary>
    /// Represents default author names in redlines (when there are no named authors in either document)
    /// </summary>
    public enum RedlineDefaultAuthorOptions
    {
        /// <summary>
        /// Only used if Redline is created with no REST setting - set to LastModifiedBy
        /// </summary>
        Default,

        /// <summary>
        /// Use the name of document author who made the last modification (this is the default matching desktop applications).
        /// </summary>
        LastModified,

        /// <summary>
        /// Always use one default name for both new and deleted text.
        /// </summary>
        DocumentAuthor,

        /// <summary>
        /// Always use the default name for deleted text, and a custom name for inserted text (not currently supported in the desktop UI).
        /// </summary>
        Custom,

        /// <summary>
        /// Always use the local OS user name
        /// </summary>
        OfficeUserName,

        /// <summary>
        /// Always use the local OS user initials
        /// </summary>
        OfficeUserInitials,
    }
}
