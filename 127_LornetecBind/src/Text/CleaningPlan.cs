using System.Text.Json.Serialization;

namespace Lornetec.Bind.Text;

/// <summary>
/// The cleaning plan that the artifact carries forward for the final pipeline — every
/// policy-driven step from anchored termination is assigned up front, obtained from the user interactively or from an
/// immutable policy. The planner decides nothing: it applies the plan's ordered
/// deterministic steps within the framing.
/// </summary>
/// <param name="Flatten">Rasterize to images (destructive). Redaction boxes in this mode, vector in the other — no mixture.</param>
/// <param name="Metadata">Strip the document metadata.</param>
/// <param name="JavaScript">Delete any JavaScript.</param>
/// <param name="EmbeddedFiles">Delete embedded files and launch actions (non-destructive mode).</param>
/// <param name="OffLayers">Flatten the off layers (non-destructive mode).</param>
/// <param name="OutsideCropBox">Back pages' geometry off their crop region (non-destructive mode).</param>
public sealed record CleaningPlan(
    bool Flatten,
    bool Metadata,
    bool JavaScript,
    bool EmbeddedFiles,
    bool OffLayers,
    bool OutsideCropBox);
