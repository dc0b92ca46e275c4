/*
 * Declares the shared library location as a machine policy string under the Bind\Library key.
 */
using Lornetec.Settings;
using Lornetec.Settings.Policy;

namespace Lornetec.Bind.Engine.Settings;

/// <summary>Location of the shared library used for publishing, set by machine policy.</summary>
public static class BindLibraryRegistry
{
    private static readonly SettingsNamespace Ns = new("Bind\\Library");

    /// <summary>
    /// Loaded at the Policy tier with an empty-string default, and carries a presentation label
    /// because it is a text value.
    /// </summary>
    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "LibraryLocation",
        ExplainTextKey = "LibraryLocation_Explain",
        PresentationLabelKey = "LibraryLocation_Label",
        PolicyName = "LibraryLocation")]
    public static readonly StringSetting Location =
        Ns.LoadString("Location", "", TierScope.Policy);
}
