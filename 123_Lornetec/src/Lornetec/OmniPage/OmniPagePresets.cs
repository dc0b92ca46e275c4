namespace Lornetec.OmniPage
{
    /// <summary>Various presets for OmniPage.</summary>
    public enum OmniPagePresets
    {
        /// <summary>
        /// Neither preset changes conversion behaviour in the converter shown.
        /// </summary>
        Convert2EditableDoc,
        ExtractContent2Doc
    }
}
