using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Types.Dms;
using Lornetec.Sweeper.Types.Settings;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

/// <summary>
/// The approval gate for an export whose policy asked for MIP protection to be
/// removed. The export pipeline reports; it never asks - this does.
/// </summary>
internal sealed class MipExportGate
{
    /// <summary>
    /// The delegate is read on every Apply, so a policy change takes effect on the next export
    /// without rebuilding the gate.
    /// </summary>
    public MipExportGate( Func< MipSaveBehaviorKind > behavior ) => _behavior = behavior;

    /// <summary>
    /// Rules on the batch before anything is written. A <c>null</c> in the
    /// returned decision means "export normally".
    /// </summary>
    /// <param name="protectionStripped">One flag per target: did that file's MIP protection go away?</param>
    public MipExportDecision Apply
    (
        PostprocessedExportRequest request
      , ExportTarget[]             targets
      , IReadOnlyList< bool >      protectionStripped
    )
    {
        // A mismatch means we cannot say WHICH file was stripped - fail safe
        // rather than guess.
        if ( protectionStripped.Count != targets.Length )
        {
            return Stop( new PostprocessedExportResponse
                         {
                             Success  = false
                           , Error    = "No files were saved."
                           , Outcomes = Enumerable.Range( 0, targets.Length )
                                                  .Select( i => Refuse
                                                               ( request
                                                               , targets
                                                               , i
                                                               , UnknownProtectionReason
                                                               ) )
                                                  .ToList()
                         } );
        }

        // Indexes of the targets whose protection went away; target, flag and handle lists are
        // matched by position.
        var stripped = Enumerable.Range( 0, targets.Length )
                                 .Where( i => protectionStripped[ i ] )
                                 .ToList();

        // Nothing lost protection, so there is nothing to rule on.
        if ( stripped.Count == 0 )
        {
            return Proceed();
        }

        // A bundle is checked before policy and consent: with any stripped file, the whole bundle
        // is refused even if the person would confirm.
        if ( request.Bundle != EMetadataBundleKind.None )
        {
            return Stop( Refusal
                         (
                             request
                           , targets
                           , stripped
                           , reason : BundleReason
                           , error  : "Some files could not be added to the bundle."
                         ) );
        }

        // Attachment export goes on with no block and no confirmation, and it is checked before
        // the Block policy, so moving it below that check changes who is refused.
        if ( request.Exporter == EMetadataExporterKind.Email )
        {
            return Proceed();
        }

        // Policy decides first.
        if ( _behavior() == MipSaveBehaviorKind.Block )
        {
            // Block may still let the unstripped files through; see Block for when the whole batch
            // stops.
            return Block( request, targets, stripped );
        }

        // Allow - once the person has confirmed the removal the export goes on;
        // until then, ask.
        if ( request.ConfirmMipRemoval )
        {
            // Confirmed: export everything, and return the handles of the stripped files. An index
            // past the end of Handles is skipped, so with 3 targets and 2 handles a stripped
            // target 2 adds no handle.
            return new MipExportDecision( null
                                        , null
                                        , Array.Empty< ExportItemOutcomeDto >()
                                        , stripped.Where( i => i < request.Handles.Count )
                                                  .Select( i => request.Handles[ i ].ToString() )
                                                  .ToList() );
        }

        // Not yet confirmed: nothing is written, every target is reported Cancelled, and the
        // caller gets the list of names to confirm.
        return Stop( new PostprocessedExportResponse
                     {
                         Success = false

                         // The dialog names the files because the person is about
                         // to agree to them.
                       , MipConfirmation = new MipRemovalConfirmationDto
                                           {
                                               Files = stripped
                                                      .Select( i => targets[ i ].ExportName.ToString() )
                                                      .ToList()
                                           }

                       , Outcomes = Enumerable.Range( 0, targets.Length )
                                              .Select( i => Outcome
                                                           ( request
                                                           , targets
                                                           , i
                                                           , EExportOutcomeStatus.Cancelled
                                                           , ConfirmationReason
                                                           ) )
                                              .ToList()
                     } );
    }

    /// <summary>
    /// Under Block, either the whole batch stops or only the kept indexes go on, with a Refused
    /// outcome for each stripped file.
    /// </summary>
    private static MipExportDecision Block
    (
        PostprocessedExportRequest request
      , ExportTarget[]             targets
      , IReadOnlyList< int >       stripped
    )
    {
        // Targets not in stripped; with targets 0..3 and 1 and 3 stripped, kept is [0, 2].
        var kept = Enumerable.Range( 0, targets.Length )
                             .Where( i => !stripped.Contains( i ) )
                             .ToList();

        // Either every file lost protection, or a mailing is one message that
        // shares a draft and cannot be half-sent.
        if ( kept.Count == 0 || request.Exporter == EMetadataExporterKind.Email )
        {
            return Stop( Refusal
                         (
                             request
                           , targets
                           , stripped
                           , reason : BlockedReason
                           , error  : request.Exporter == EMetadataExporterKind.Email
                                          ? "No email was created."
                                          : "No files were saved."
                         ) );
        }

        // Partial success, and the other files must be written - but say which
        // ones did not leave as the user asked them to.
        var outcomes = stripped.Select( i => Refuse( request, targets, i, BlockedReason ) )
                               .ToList();

        // Kept holds the indexes to export; the outcomes travel with the decision so the refused
        // files still show in the result.
        return new MipExportDecision( null, kept, outcomes, Array.Empty< string >() );
    }

    /// <summary>
    /// Stripped files get Refused with the given reason; every other file is Cancelled with the
    /// error text as its reason, because it was held back only by the others.
    /// </summary>
    private static PostprocessedExportResponse Refusal
    (
        PostprocessedExportRequest request
      , ExportTarget[]             targets
      , IReadOnlyList< int >       stripped
      , string                     reason
      , string                     error
    ) =>
        new()
        {
            Success = false
          , Error   = error

          , Outcomes = Enumerable.Range( 0, targets.Length )
                                 .Select( i => stripped.Contains( i )
                                                   ? Refuse( request, targets, i, reason )
                                                   : Outcome( request
                                                            , targets
                                                            , i
                                                            , EExportOutcomeStatus.Cancelled
                                                            , error
                                                            ) )
                                 .ToList()
        };

    /// <summary>
    /// Every field empty or null: export the whole batch as asked.
    /// </summary>
    private static MipExportDecision Proceed() =>
        new( null, null, Array.Empty< ExportItemOutcomeDto >(), Array.Empty< string >() );

    /// <summary>
    /// A response in the decision means the export ends with it and nothing is written.
    /// </summary>
    private static MipExportDecision Stop( PostprocessedExportResponse response ) =>
        new( response, null, Array.Empty< ExportItemOutcomeDto >(), Array.Empty< string >() );

    private static ExportItemOutcomeDto Refuse
    (
        PostprocessedExportRequest request
      , ExportTarget[]             targets
      , int                        index
      , string                     reason
    ) =>
        Outcome( request, targets, index, EExportOutcomeStatus.Failed, reason );

    /// <summary>
    /// A target with no matching handle gets an empty handle list instead of an index error.
    /// </summary>
    private static ExportItemOutcomeDto Outcome
    (
        PostprocessedExportRequest  request
      , ExportTarget[]              targets
      , int                         index
      , EExportOutcomeStatus        status
      , string                      reason
    ) =>
        ExportOutcomes.ForHandles
        (
            index < request.Handles.Count
                ? new[] { request.Handles[ index ].ToString() }
                : Array.Empty< string >()
          , status
          , targets[ index ].ExportName.ToString()
          , null
          , null
          , reason
          , null
        );

    private const string BundleReason =
        "Protected by Microsoft Purview. A bundle cannot contain an unprotected copy.";

    private const string BlockedReason =
        "Protected by Microsoft Purview. Your organisation does not allow saving "
      + "unprotected copies.";

    private const string UnknownProtectionReason =
        "Lornetec Clean could not confirm whether this file is protected by Microsoft Purview.";

    private const string ConfirmationReason =
        "Saving an unprotected copy of a Purview-protected file needs confirmation.";

    private readonly Func< MipSaveBehaviorKind > _behavior;
}
