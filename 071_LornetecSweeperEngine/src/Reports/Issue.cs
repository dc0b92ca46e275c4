/*
 * Models the problems a sweep can report as nested record types under Issue, each deriving from
 * either Warning or Failure. Callers can pattern-match on those bases to tell severity apart.
 */
using Lornetec.Sweeper.Engine.Policies;
using System.Collections.Generic;

namespace Lornetec.Sweeper.Engine.Reports;

public abstract record Issue {
    public abstract record Warning : Issue;

    public abstract record Failure : Issue;

    public sealed record LoadFailure(string Message) : Failure;

    public sealed record EngineFailure(string Message) : Failure;

    /// <summary>
    /// The password and MIP records share this base, so one match on ProtectionIssue catches all of
    /// them as failures.
    /// </summary>
    public abstract record ProtectionIssue : Failure;

    public sealed record PasswordRequired : ProtectionIssue;

    public sealed record PasswordInvalid : ProtectionIssue;

    public sealed record MipUnavailable : ProtectionIssue;

    public sealed record MipSignInRequired : ProtectionIssue;

    public sealed record MipConsentRequired : ProtectionIssue;

    public sealed record MipAccessDenied(string Owner) : ProtectionIssue;

    public sealed record MipTransient : ProtectionIssue;

    public sealed record MipUnsupported : ProtectionIssue;

    /// <summary>
    /// Removed protection derives from Warning, not from ProtectionIssue.
    /// </summary>
    public sealed record MipProtectionRemoved : Warning;

    public sealed record UnsupportedFile : Warning;

    public sealed record IsSignedPdf : Warning;

    public sealed record ImproperRedaction : Warning;

    /// <summary>
    /// Record equality compares Kinds by reference, so two instances holding equal but separate
    /// collections are unequal.
    /// </summary>
    public sealed record IncompleteCheck(IReadOnlyCollection<MetadataKind> Kinds) : Warning;

    public sealed record LimitedPolicySupport(
        CleaningActionKind RequestedAction,
        IReadOnlyCollection<MetadataKind> Kinds) : Warning;
}
