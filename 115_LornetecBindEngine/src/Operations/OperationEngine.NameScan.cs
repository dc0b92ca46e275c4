/*
 * Runs the names pass for one document version. ApplyNamesAsync returns the state unchanged when
 * there is no names context, and otherwise hands off to ScanNamesAsync. ScanNamesAsync detects the
 * language and scans the pages for PII spans when that language is supported. It then runs
 * suggestion over this document together with every document already collected in the names
 * context. The result decides whether the names find keeps its pattern ids, and it rebinds all
 * existing finds on a copy of the input state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using System.Threading.Channels;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Lornetec.Bind.Engine.Operations;

internal sealed partial class OperationEngine : IUndoQuery, IViewLog
{
    private static async ValueTask<DocumentState> ScanNamesAsync(IPageTextSource text, DocumentState input, NamesContext names, IReadOnlyList<PageText> pages)
    {
        FindRequestDto findRequestDto = new()
        {
            PatternIds = names.PatternIds(),
            Terms = [],
            MatterTerms = [],
            WholeWord = true,
            MatchCase = false,
            Reach = new ReachDocuments { DocumentIds = [input.Version().DocumentId] },
            RedactionSetId = input.NamesFind().RedactionSetId,
            ReasonCode = ""
        };

        SuggestDocument suggestDocument;
        SuggestResult suggestResult;

        string language = await text.Language(input.Version(), input.LanguageHint, CancellationToken.None).ConfigureAwait(false);
        IReadOnlyList<PiiSpan> spans = [];
        var notScanned = new List<NotScannedDto>();
        // For an unsupported language no scan runs, so spans stays empty and nothing is reported
        // as not scanned.
        if (SuggestRun.Scans(language))
        {
            try
            {
                spans = await names.Scanner().ScanAsync(input.Version(), pages, CancellationToken.None, PriorityClass.P1).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Warn($"Names couldn't read {input.Version().DocumentId} v{input.Version().SourceVersion}\n{FailureCause.Of(e)}");
                notScanned.Add(new NotScannedDto { DocumentId = input.Version().DocumentId, DocumentTitle = names.DocumentTitle(), Reason = NotScannedReason.ScanFailed });
            }
        }
        suggestDocument = new SuggestDocument(input.Version(), names.DocumentTitle(), language, pages);

        // Only a successful scan joins the shared collection, so a failed document is not pooled
        // for later runs.
        if (notScanned.Count == 0) names.Collected?.Add(new ScannedDocument(suggestDocument, spans));
        // Keys are compared by reference, so two PageText objects with the same number stay
        // separate entries.
        var spansByPage = new Dictionary<PageText, IReadOnlyList<PiiSpan>>(ReferenceEqualityComparer.Instance);
        foreach (ScannedDocument scanned in names.ScannedDocuments())
            foreach (PageText page in scanned.Document.Pages)
                spansByPage[page] = new List<PiiSpan>(scanned.Spans.Where(span => span.PageIndex == page.Number)).ToList();

        SuggestResult result = SuggestRun.Run(
            [suggestDocument, .. names.ScannedDocuments().Select(static i => i.Document).Where(d => !ReferenceEquals(d, suggestDocument))],
            new SuggestRequestDto { Find = findRequestDto },
            BuiltIns.Patterns,
            page => spansByPage.TryGetValue(page, out var found) ? found : spans.Where(span => span.PageIndex == page.Number).ToList(),
            notScanned,
            names.Options());
         suggestResult = result;
        var groups = DecisionGroups.WithKnown(names.KnownGroups(), DecisionGroups.Names(result));

        // With no decision groups the names find gets an empty pattern list, so it matches
        // nothing.
        FindRequestDto namesFind = input.NamesFind() with
        {
            PatternIds = groups.Count > 0
                ? names.PatternIds()
                : []
        };

        DocumentState updated = input.Copy();
        updated.Finds = [.. input.Finds.Select(i => RebindFind(suggestResult, i))];
        updated.SetNamesFind(namesFind);
        // Not-scanned entries from other pooled documents are dropped, keeping only those that
        // belong to this input.
        updated.SetNotScanned(FindRunner.NamesNotScanned(suggestResult.NotScanned.Where(i => BelongsTo(input, i))));
        return updated;
    }

    private static async ValueTask<DocumentState> ApplyNamesAsync(IPageTextSource text, DocumentState input, IReadOnlyList<PageText> pages)
    {
        NamesContext names = input.Names;
        if (names is null)
            return input;

        try
        {
            return await ScanNamesAsync(text, input, names, pages).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            Log.Warn($"Names couldn't read {input.Version().DocumentId} v{input.Version().SourceVersion}\n{FailureCause.Of(e)}");
            DocumentState failed = input.Copy();
            // Any failure replaces the not-scanned list with one Error entry, and the finds stay
            // as they were.
            failed.SetNotScanned([new NotScannedDto { DocumentId = input.Version().DocumentId, DocumentTitle = names.DocumentTitle(), Reason = NotScannedReason.Error }]);
            return failed;
        }
    }
}
