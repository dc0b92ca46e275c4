using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;


namespace Lornetec.Bind.Types;


/// <summary>
/// Payload for the set matter details operation.
/// </summary>
public sealed class OperationPayloadsSetMatterDetails : IEquatable<OperationPayloadsSetMatterDetails>
{
    private Type EqualityContract => typeof(OperationPayloadsSetMatterDetails);

    /// <summary> Full replacement values for the bundle's promoted <c>case</c> object. </summary>
    [JsonPropertyName("case")]
    public required BundleOverrides Case { get; init; }

    /// <inheritdoc/>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("OperationPayloadsSetMatterDetails");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        
        builder.Append("Case = ");
        builder.Append((object) Case);
        

        return true;
    }

    /// <inheritdoc />
    public static bool operator !=(OperationPayloadsSetMatterDetails left, OperationPayloadsSetMatterDetails right)
    {
        return !(left == right);
    }

    /// <inheritdoc />
    public static bool operator ==(OperationPayloadsSetMatterDetails left, OperationPayloadsSetMatterDetails right)
    {
        return ReferenceEquals(left, right) || left is not null && left.Equals(right);
    }

    /// <inheritdoc />
    public override int GetHashCode() => EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<BundleOverrides>.Default.GetHashCode(Case);

    /// <inheritdoc />
    public override bool Equals(object? obj) => Equals(obj as OperationPayloadsSetMatterDetails);
    
    /// <inheritdoc />
    public bool Equals(OperationPayloadsSetMatterDetails? other)
    {
        return ReferenceEquals(this, other)
        || other is not null
        && EqualityContract == other.EqualityContract
        && EqualityComparer<BundleOverrides>.Default.Equals(Case, other.Case)
        ;
    }

    /// <summary>
    /// Returns a shallow copy of this record object.
    /// </summary>
    public OperationPayloadsSetMatterDetails Clone() => new OperationPayloadsSetMatterDetails(this);

    [SetsRequiredMembers]
    private OperationPayloadsSetMatterDetails(OperationPayloadsSetMatterDetails original)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        Case = original.Case;
    }
    /// <inheritdoc cref="OperationPayloadsSetMatterDetails.OperationPayloadsSetMatterDetails()" />
    public OperationPayloadsSetMatterDetails()
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
    }
}


/// <summary>
/// Payload for the set page selection operation.
/// </summary>
public sealed class OperationPayloadsSetPageSelection : IEquatable<OperationPayloadsSetPageSelection>
{
    private Type EqualityContract => typeof(OperationPayloadsSetPageSelection);

    /// <summary> Document entry to update. </summary>
    [JsonPropertyName("entryId")]
    public required string EntryId { get; init; }

    /// <summary> New page selection in . </summary>
    [JsonPropertyName("pages")]
    public required IReadOnlyList<int> Pages { get; init; }

    /// <inheritdoc/>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("OperationPayloadsSetPageSelection");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        
        builder.Append("EntryId = ");
        builder.Append((object) EntryId);
        builder.Append(", Pages = ");
        builder.Append((object) Pages);
        

        return true;
    }

    /// <inheritdoc />
    public static bool operator !=(OperationPayloadsSetPageSelection left, OperationPayloadsSetPageSelection right)
    {
        return !(left == right);
    }

    /// <inheritdoc />
    public static bool operator ==(OperationPayloadsSetPageSelection left, OperationPayloadsSetPageSelection right)
    {
        return ReferenceEquals(left, right) || left is not null && left.Equals(right);
    }

    /// <inheritdoc />
    public override int GetHashCode() => (EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(EntryId)) * -1521134295 + EqualityComparer<IReadOnlyList<int>>.Default.GetHashCode(Pages);

    /// <inheritdoc />
    public override bool Equals(object? obj) => Equals(obj as OperationPayloadsSetPageSelection);
    
    /// <inheritdoc />
    public bool Equals(OperationPayloadsSetPageSelection? other)
    {
        return ReferenceEquals(this, other)
        || other is not null
        && EqualityContract == other.EqualityContract
        && EqualityComparer<string>.Default.Equals(EntryId, other.EntryId)
        && EqualityComparer<IReadOnlyList<int>>.Default.Equals(Pages, other.Pages)
        ;
    }

    /// <summary>
    /// Returns a shallow copy of this record object.
    /// </summary>
    public OperationPayloadsSetPageSelection Clone() => new OperationPayloadsSetPageSelection(this);

    [SetsRequiredMembers]
    private OperationPayloadsSetPageSelection(OperationPayloadsSetPageSelection original)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        EntryId = original.EntryId;
        Pages = original.Pages;
    }
    /// <inheritdoc cref="OperationPayloadsSetPageSelection.OperationPayloadsSetPageSelection()" />
    public OperationPayloadsSetPageSelection()
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
    }
}


/// <summary>
/// Payload for the set reason operation.
/// </summary>
public sealed class OperationPayloadsSetReason : IEquatable<OperationPayloadsSetReason>
{
    private Type EqualityContract => typeof(OperationPayloadsSetReason);

    /// <summary> Mark identifier generated by the CLI. </summary>
    [JsonPropertyName("markId")]
    public required string MarkId { get; init; }

    /// <summary> New reason code. </summary>
    [JsonPropertyName("reasonCode")]
    public required string ReasonCode { get; init; }

    /// <inheritdoc/>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("OperationPayloadsSetReason");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        
        builder.Append("MarkId = ");
        builder.Append((object) MarkId);
        builder.Append(", ReasonCode = ");
        builder.Append((object) ReasonCode);
        

        return true;
    }

    /// <inheritdoc />
    public static bool operator !=(OperationPayloadsSetReason left, OperationPayloadsSetReason right)
    {
        return !(left == right);
    }

    /// <inheritdoc />
    public static bool operator ==(OperationPayloadsSetReason left, OperationPayloadsSetReason right)
    {
        return ReferenceEquals(left, right) || left is not null && left.Equals(right);
    }

    /// <inheritdoc />
    public override int GetHashCode() => (EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(MarkId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ReasonCode);

    /// <inheritdoc />
    public override bool Equals(object? obj) => Equals(obj as OperationPayloadsSetReason);
    
    /// <inheritdoc />
    public bool Equals(OperationPayloadsSetReason? other)
    {
        return ReferenceEquals(this, other)
        || other is not null
        && EqualityContract == other.EqualityContract
        && EqualityComparer<string>.Default.Equals(MarkId, other.MarkId)
        && EqualityComparer<string>.Default.Equals(ReasonCode, other.ReasonCode)
        ;
    }

    /// <summary>
    /// Returns a shallow copy of this record object.
    /// </summary>
    public OperationPayloadsSetReason Clone() => new OperationPayloadsSetReason(this);

    [SetsRequiredMembers]
    private OperationPayloadsSetReason(OperationPayloadsSetReason original)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        MarkId = original.MarkId;
        ReasonCode = original.ReasonCode;
    }
    /// <inheritdoc cref="OperationPayloadsSetReason.OperationPayloadsSetReason()" />
    public OperationPayloadsSetReason()
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
    }
}


/// <summary>
/// Payload for the set redaction set operation.
/// </summary>
public sealed class OperationPayloadsSetRedactionSet : IEquatable<OperationPayloadsSetRedactionSet>
{
    private Type EqualityContract => typeof(OperationPayloadsSetRedactionSet);

    /// <summary> Mark identifier generated by the CLI. </summary>
    [JsonPropertyName("markId")]
    public required string MarkId { get; init; }

    /// <summary> New redaction set identifier. </summary>
    [JsonPropertyName("redactionSetId")]
    public required string RedactionSetId { get; init; }

    /// <inheritdoc/>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("OperationPayloadsSetRedactionSet");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        
        builder.Append("MarkId = ");
        builder.Append((object) MarkId);
        builder.Append(", RedactionSetId = ");
        builder.Append((object) RedactionSetId);
        

        return true;
    }

    /// <inheritdoc />
    public static bool operator !=(OperationPayloadsSetRedactionSet left, OperationPayloadsSetRedactionSet right)
    {
        return !(left == right);
    }

    /// <inheritdoc />
    public static bool operator ==(OperationPayloadsSetRedactionSet left, OperationPayloadsSetRedactionSet right)
    {
        return ReferenceEquals(left, right) || left is not null && left.Equals(right);
    }

    /// <inheritdoc />
    public override int GetHashCode() => (EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(MarkId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(RedactionSetId);

    /// <inheritdoc />
    public override bool Equals(object? obj) => Equals(obj as OperationPayloadsSetRedactionSet);
    
    /// <inheritdoc />
    public bool Equals(OperationPayloadsSetRedactionSet? other)
    {
        return ReferenceEquals(this, other)
        || other is not null
        && EqualityContract == other.EqualityContract
        && EqualityComparer<string>.Default.Equals(MarkId, other.MarkId)
        && EqualityComparer<string>.Default.Equals(RedactionSetId, other.RedactionSetId)
        ;
    }

    /// <summary>
    /// Returns a shallow copy of this record object.
    /// </summary>
    public OperationPayloadsSetRedactionSet Clone() => new OperationPayloadsSetRedactionSet(this);

    [SetsRequiredMembers]
    private OperationPayloadsSetRedactionSet(OperationPayloadsSetRedactionSet original)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        MarkId = original.MarkId;
        RedactionSetId = original.RedactionSetId;
    }
    /// <inheritdoc cref="OperationPayloadsSetRedactionSet.OperationPayloadsSetRedactionSet()" />
    public OperationPayloadsSetRedactionSet()
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
    }
}


/// <summary>
/// Payload for the set rule pack operation.
/// </summary>
public sealed class OperationPayloadsSetRulePack : IEquatable<OperationPayloadsSetRulePack>
{
    private Type EqualityContract => typeof(OperationPayloadsSetRulePack);

    /// <summary> New rule pack identifier. </summary>
    [JsonPropertyName("rulePackId")]
    public required string RulePackId { get; init; }

    /// <summary> New number-series declarations. </summary>
    [JsonPropertyName("series")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<SeriesStart>? Series { get; init; }

    /// <summary> New section-move declaration. </summary>
    [JsonPropertyName("sectionMoves")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public SectionMoves? SectionMoves { get; init; }

    /// <inheritdoc/>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("OperationPayloadsSetRulePack");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        
        builder.Append("RulePackId = ");
        builder.Append((object) RulePackId);
        builder.Append(", Series = ");
        builder.Append((object) Series);
        builder.Append(", SectionMoves = ");
        builder.Append((object) SectionMoves);
        

        return true;
    }

    /// <inheritdoc />
    public static bool operator !=(OperationPayloadsSetRulePack left, OperationPayloadsSetRulePack right)
    {
        return !(left == right);
    }

    /// <inheritdoc />
    public static bool operator ==(OperationPayloadsSetRulePack left, OperationPayloadsSetRulePack right)
    {
        return ReferenceEquals(left, right) || left is not null && left.Equals(right);
    }

    /// <inheritdoc />
    public override int GetHashCode() => ((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(RulePackId)) * -1521134295 + EqualityComparer<IReadOnlyList<SeriesStart>?>.Default.GetHashCode(Series)) * -1521134295 + EqualityComparer<SectionMoves?>.Default.GetHashCode(SectionMoves);

    /// <inheritdoc />
    public override bool Equals(object? obj) => Equals(obj as OperationPayloadsSetRulePack);
    
    /// <inheritdoc />
    public bool Equals(OperationPayloadsSetRulePack? other)
    {
        return ReferenceEquals(this, other)
        || other is not null
        && EqualityContract == other.EqualityContract
        && EqualityComparer<string>.Default.Equals(RulePackId, other.RulePackId)
        && EqualityComparer<IReadOnlyList<SeriesStart>?>.Default.Equals(Series, other.Series)
        && EqualityComparer<SectionMoves?>.Default.Equals(SectionMoves, other.SectionMoves)
        ;
    }

    /// <summary>
    /// Returns a shallow copy of this record object.
    /// </summary>
    public OperationPayloadsSetRulePack Clone() => new OperationPayloadsSetRulePack(this);

    [SetsRequiredMembers]
    private OperationPayloadsSetRulePack(OperationPayloadsSetRulePack original)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        RulePackId = original.RulePackId;
        Series = original.Series;
        SectionMoves = original.SectionMoves;
    }
    /// <inheritdoc cref="OperationPayloadsSetRulePack.OperationPayloadsSetRulePack()" />
    public OperationPayloadsSetRulePack()
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
    }
}


/// <summary>
/// Payload for the set section party operation.
/// </summary>
public sealed class OperationPayloadsSetSectionParty : IEquatable<OperationPayloadsSetSectionParty>
{
    private Type EqualityContract => typeof(OperationPayloadsSetSectionParty);

    /// <summary> Section to update. </summary>
    [JsonPropertyName("sectionId")]
    public required string SectionId { get; init; }

    /// <summary> New side selector. </summary>
    [JsonPropertyName("side")]
    public required string Side { get; init; }

    /// <inheritdoc/>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("OperationPayloadsSetSectionParty");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        
        builder.Append("SectionId = ");
        builder.Append((object) SectionId);
        builder.Append(", Side = ");
        builder.Append((object) Side);
        

        return true;
    }

    /// <inheritdoc />
    public static bool operator !=(OperationPayloadsSetSectionParty left, OperationPayloadsSetSectionParty right)
    {
        return !(left == right);
    }

    /// <inheritdoc />
    public static bool operator ==(OperationPayloadsSetSectionParty left, OperationPayloadsSetSectionParty right)
    {
        return ReferenceEquals(left, right) || left is not null && left.Equals(right);
    }

    /// <inheritdoc />
    public override int GetHashCode() => (EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SectionId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Side);

    /// <inheritdoc />
    public override bool Equals(object? obj) => Equals(obj as OperationPayloadsSetSectionParty);
    
    /// <inheritdoc />
    public bool Equals(OperationPayloadsSetSectionParty? other)
    {
        return ReferenceEquals(this, other)
        || other is not null
        && EqualityContract == other.EqualityContract
        && EqualityComparer<string>.Default.Equals(SectionId, other.SectionId)
        && EqualityComparer<string>.Default.Equals(Side, other.Side)
        ;
    }

    /// <summary>
    /// Returns a shallow copy of this record object.
    /// </summary>
    public OperationPayloadsSetSectionParty Clone() => new OperationPayloadsSetSectionParty(this);

    [SetsRequiredMembers]
    private OperationPayloadsSetSectionParty(OperationPayloadsSetSectionParty original)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        SectionId = original.SectionId;
        Side = original.Side;
    }
    /// <inheritdoc cref="OperationPayloadsSetSectionParty.OperationPayloadsSetSectionParty()" />
    public OperationPayloadsSetSectionParty()
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
    }
}
