/*
 * Holds the finalization details of a build: the number, who finalized it, when, an optional note,
 * the page count and any acknowledged warnings. Note and AcknowledgedWarnings are left out of the
 * JSON when they are null. Equality and the hash both walk the same six members in declaration
 * order after the type contract. Clone makes a shallow copy, so the copy shares the warnings list
 * instance with the original.
 */
#nullable enable
using Lornetec.Bind.Types;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Finalization metadata emitted by <c>lornetec bind run --final</c>: who finalized the release, when, at what build number, and how many pages the artifact has.
/// </summary>
public sealed class OutputAuditFinalDto : IEquatable<OutputAuditFinalDto>
{
    /// <summary>
    /// The class is sealed, so this contract always matches between two instances. It mainly seeds
    /// the hash.
    /// </summary>
    private Type EqualityContract
        => typeof(OutputAuditFinalDto);

    /// <summary>
    /// Build counter from <c>next()</c> as a decimal integer.
    /// </summary>
    [JsonPropertyName("number")]
    public required int Number { get; init; }

    /// <summary>
    /// The <c>by</c> string verbatim.
    /// </summary>
    [JsonPropertyName("by")]
    public required string By { get; init; }

    /// <summary>
    /// ISO 8601 UTC timestamp of when <c>next()</c> was called.
    /// </summary>
    [JsonPropertyName("at")]
    public required string At { get; init; }

    /// <summary>
    /// Issue-label note joined by <c>; </c>; omitted when absent.
    /// </summary>
    [JsonPropertyName("note")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Note { get; init; }

    /// <summary>
    /// Final PDF page count.
    /// </summary>
    [JsonPropertyName("pages")]
    public required int Pages { get; init; }

    /// <summary>
    /// Warning issues given <c>--ack-warnings</c>; omitted when no warnings accepted.
    /// </summary>
    [JsonPropertyName("acknowledgedWarnings")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<ValidationIssueDto>? AcknowledgedWarnings { get; init; }

    /// <summary>
    /// Produces text such as "OutputAuditFinalDto { Number = 3, By = x, At = t, Note = , Pages =
    /// 12, AcknowledgedWarnings = }" when Note and the list are null, because appending null adds
    /// nothing.
    /// </summary>
    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append(nameof(OutputAuditFinalDto));
        sb.Append(" { ");
        if (PrintMembers(sb))
        {
            sb.Append(' ');
        }

        sb.Append('}');
        return sb.ToString();
    }

    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException instead of overflowing the stack if printing
        // nested objects recurses too deeply.
        RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append("Number = ");
        builder.Append(this.Number.ToString());
        builder.Append(", By = ");
        builder.Append(this.By);
        builder.Append(", At = ");
        builder.Append(this.At);
        builder.Append(", Note = ");
        builder.Append(this.Note);
        builder.Append(", Pages = ");
        builder.Append(this.Pages.ToString());
        builder.Append(", AcknowledgedWarnings = ");
        // The list is appended through its own ToString, so its items show only if the list type
        // prints them.
        builder.Append(this.AcknowledgedWarnings);
        return true;
    }

    public static bool operator !=(OutputAuditFinalDto? left, OutputAuditFinalDto? right)
        => !(left == right);

    /// <summary>
    /// Returns true for the same reference, including when both sides are null. When left is null
    /// and right is not, "?? false" turns the missing result into false.
    /// </summary>
    public static bool operator ==(OutputAuditFinalDto? left, OutputAuditFinalDto? right)
        => ReferenceEquals(left, right) || (left?.Equals(right) ?? false);

    /// <summary>
    /// Null Note or a null warnings list contributes 0 through the default comparer. This keeps the
    /// hash consistent with Equals, which treats two nulls as equal.
    /// </summary>
    public override int GetHashCode()
        => (((((EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(this.Number)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.By)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.At)) * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(this.Note)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(this.Pages)) * -1521134295 + EqualityComparer<IReadOnlyList<ValidationIssueDto>?>.Default.GetHashCode(this.AcknowledgedWarnings);

    public override bool Equals(object? obj)
        => this.Equals(obj as OutputAuditFinalDto);

    /// <summary>
    /// AcknowledgedWarnings is compared with the list's own Equals rather than item by item. Two
    /// separate lists with the same issues can therefore compare unequal.
    /// </summary>
    public bool Equals(OutputAuditFinalDto? other)
        => ReferenceEquals(this, other) || (
            !(other is null)
            && this.EqualityContract == other.EqualityContract
            && EqualityComparer<int>.Default.Equals(this.Number, other.Number)
            && EqualityComparer<string>.Default.Equals(this.By, other.By)
            && EqualityComparer<string>.Default.Equals(this.At, other.At)
            && EqualityComparer<string?>.Default.Equals(this.Note, other.Note)
            && EqualityComparer<int>.Default.Equals(this.Pages, other.Pages)
            && EqualityComparer<IReadOnlyList<ValidationIssueDto>?>.Default.Equals(this.AcknowledgedWarnings, other.AcknowledgedWarnings)
        );

    /// <summary>
    /// The copy shares the AcknowledgedWarnings list, so any change made through a mutable list is
    /// visible from both objects.
    /// </summary>
    public OutputAuditFinalDto Clone()
        => new OutputAuditFinalDto(this);

    /// <summary>
    /// SetsRequiredMembers lets this private constructor build an object without an initializer for
    /// Number, By, At and Pages, because it assigns them all from original.
    /// </summary>
    [SetsRequiredMembers]
    private OutputAuditFinalDto(OutputAuditFinalDto original)
    {
        this.Number = original.Number;
        this.By = original.By;
        this.At = original.At;
        this.Note = original.Note;
        this.Pages = original.Pages;
        this.AcknowledgedWarnings = original.AcknowledgedWarnings;
    }

    /// <summary>
    /// Callers using this constructor must set Number, By, At and Pages in an object initializer,
    /// since they are required.
    /// </summary>
    public OutputAuditFinalDto()
    {
    }
}
