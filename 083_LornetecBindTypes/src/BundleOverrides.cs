namespace Lornetec.Bind.Types;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>Optional caption / party-list / court / claim-number overrides to apply to the rendered bundle's cover page. Every field is opt-in; absent fields leave the source Report's value (or the existing cover content) untouched. Populated by <c>DrafterComposerEdit</c>'s <c>am\_</c> action when the user edits the composer; absent for plain-render and renumber paths. Lives on the document-render shape because it's only meaningful when rendering a fresh document (or replacing a cover in <c>bundle\_AppendDocument</c>) - re-running <c>bundle\_Complete</c> against an existing vault never emits a cover-page replace even with overrides populated.</summary>
public sealed record BundleOverrides
{
    /// <summary>
    /// The copy constructor below would otherwise remove the implicit parameterless constructor
    /// that object initializers and System.Text.Json deserialization rely on.
    /// </summary>
    public BundleOverrides() { }
    
    /// <summary>
    /// This is the copy constructor used by with-expressions, and it needs no SetsRequiredMembers
    /// because no member is required. Every property must be assigned here. One left out comes back
    /// null on the copy, and since null fields are omitted when written, that override is silently
    /// dropped.
    /// </summary>
    private BundleOverrides(BundleOverrides original)
    {
        CaseTitle = original.CaseTitle;
        ClaimNumber = original.ClaimNumber;
        Court = original.Court;
        // The party list is shared with the original, not cloned.
        Parties = original.Parties;
    }

    /// <summary>Full action title (typ's <c>title\_fields::action</c>, mirrors fq's <c>dlg\_title</c> at the dialogue surface). Free-text; the backend's <c>action\_title\_capitalisation</c> rewrites casing on commit when <c>action\_title\_capitalise</c> is set.</summary>
    [JsonPropertyName("caseTitle"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? CaseTitle { get; init; }

    /// <summary>Claim number (typ's <c>claim\_number</c>). Free-text. A dash (<c>-</c>) is the convention for "no claim number" (matches the Orchid UI's <c>CB\_Fields</c> empty-dash semantics).</summary>
    [JsonPropertyName("claimNumber"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ClaimNumber { get; init; }

    /// <summary>Court identifier (typ's <c>court\_name</c>). Free-text.</summary>
    [JsonPropertyName("court"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Court { get; init; }

    /// <summary>Ordered party list. Replaces the source Report's <c>values[\_simple\_title\_page\_socs]</c> when set. Each entry's <c>role</c> + <c>name</c> mirror fq's <c>party\_br</c> composer product (role label + party name; the dialogue's render path inserts the role's <c>seperator</c> when the caller doesn't supply one). The array is checklist-tickable; the UI is responsible for emitting all <c>onb\_</c> when the user toggles them (matches the Orchid &gt; Laminator convention). The backend's cover-page occurrence-wipe uses the full pagelist (not just checked entries) per the DCE-vs-composer alignment fix (24.20.0.7).</summary>
    [JsonPropertyName("parties"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<CaseParty>? Parties { get; init; }
}
