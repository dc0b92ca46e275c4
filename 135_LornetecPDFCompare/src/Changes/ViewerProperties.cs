/*
 * Wraps the viewer's repeating-character setting; Defaults builds a fresh instance with None on
 * each access.
 */
namespace Lornetec.PDF.Compare.Changes;

using System;
using System.Runtime.Serialization;

[Serializable]
[DataContract]
public class ViewerProperties
{
    private RepeatingChars myRepeatingChars;
    /// <summary>
    /// None is the enum's zero value, so with EmitDefaultValue false it is left out of the output.
    /// </summary>
    [DataMember(Name = "repeatingChars", EmitDefaultValue = false, IsRequired = false)]
    public RepeatingChars RepeatingChars
    {
        get => myRepeatingChars;
        private set => myRepeatingChars = value;
    }

    public ViewerProperties(RepeatingChars repeatingChars)
    {
        RepeatingChars = repeatingChars;
    }

    public static ViewerProperties Defaults => new ViewerProperties(RepeatingChars.None);
}
