namespace Lornetec.Docx.ChangeList.Provenance;

/// <summary>
/// The structural side of a visible token that sits outside its source run's XML range.
/// </summary>
public enum TokenSourcePoint
{
    /// <summary>The token is <see cref="TokenSourceKind.Run"/>-backed and sits inside its source range.</summary>
    None,

    /// <summary>
    /// Before and After apply only to tokens that sit outside their source run's XML range.
    /// </summary>
    Before,

    After,
}
