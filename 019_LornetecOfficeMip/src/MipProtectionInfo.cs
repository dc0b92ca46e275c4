using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Lornetec.Office.Mip;

/// <summary>
/// Minimal subset of MIP protection metadata exposed by Lornetec, including the MIP
/// <see cref="ContentId"/>.
/// </summary>
public sealed record MipProtectionInfo(
    string Owner,
    string IssuedTo,
    bool IsIssuedToOwner,
    string ContentId,
    string ProtectionType,
    string TemplateId,
    string Name,
    string LabelId,
    IReadOnlyList<string> GrantedRights);
