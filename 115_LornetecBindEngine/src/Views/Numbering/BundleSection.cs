/*
 * Titled tree node whose Children can hold entries and nested sections.
 */
using System.Collections.Generic;

namespace Lornetec.Bind.Engine.Views.Numbering;

internal sealed record BundleSection(
    string Id,
    string Title,
    IReadOnlyList<BundleNode> Children) : BundleNode(Id);
