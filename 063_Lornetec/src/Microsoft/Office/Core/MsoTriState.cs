using System.Runtime.InteropServices;

namespace Microsoft.Office.Core;


/// <summary>
/// Specifies the state of the object.
/// </summary>
[TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoTriState")]
public enum MsoTriState
{
    /// <summary>
    /// The specified value is true.
    /// </summary>
    msoTrue = -1,
    /// <summary>
    /// The specified value is false.
    /// </summary>
    msoFalse = 0,
    /// <summary>
    /// The custom property for the document was set to true using the Item[] method of the CustomDocumentProperties collections object or the add method of the _CustomProperty object.
    /// </summary>
    msoCTrue = 1,
    /// <summary>
    /// Toggles the state of the specified feature.
    /// </summary>
    msoTriStateToggle = -3,
    /// <summary>
    /// Specifies that the object is in an indeterminate state.
    /// </summary>
    msoTriStateMixed = -2,
}
