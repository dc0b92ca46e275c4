using System;
using System.Collections.Generic;
using log4net;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Filters;
using UglyToad.PdfPig.Graphics;
using UglyToad.PdfPig.Graphics.Operations;
using UglyToad.PdfPig.Parser;
using UglyToad.PdfPig.Parser.Parts;
using UglyToad.PdfPig.Tokenization.Scanner;
using UglyToad.PdfPig.Tokens;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf
{
    // Maps each vector path on a PDF page back to its position in the page's
    // content stream. The invisibility detection works in layout space and
    // needs this to ask "did text get painted before this path" instead of
    // guessing a z-order from box dimensions.
    //
    // PDF paints are never moved (Letters/Words/Shapes shuffling), but they
    // can color on top of one another. For a given shape, if text was laid
    // down earlier and then a stroke (or fill) goes across it, the path is
    // visibly striking through the text. If the path was drawn first, the
    // text is on top and the path isn't a problem.
    internal sealed class ContentDrawOrder
    {
        private static readonly ILog _log = LogManager.GetLogger(
            typeof(ContentDrawOrder));

        private readonly int[] _textShownBefore;

        private ContentDrawOrder(int[] textShownBefore)
        {
            _textShownBefore = textShownBefore;
        }

        /// <summary>
        /// pathIndex follows the order of page.Paths, which Build has checked has the same length.
        /// An out-of-range index throws rather than returning a default.
        /// </summary>
        public int TextShownBefore(int pathIndex) => _textShownBefore[pathIndex];

        public static ContentDrawOrder Build(
            PdfDocument doc, Page page)
        {
            IPdfTokenScanner scanner = doc.Structure.TokenScanner;
            // One State is shared across the page and every nested form. Sequence counting and
            // path order therefore run continuously through form XObjects, matching the painted
            // order.
            State state = new State();
            // The cache is keyed by indirect reference, so a form reused several times on the page
            // is decoded and parsed once per Build call. Forms held directly in the resource
            // dictionary have no key and are reparsed each time.
            Dictionary<IndirectReference,
                IReadOnlyList<IGraphicsStateOperation>> formOpCache = new Dictionary<
                IndirectReference,
                IReadOnlyList<IGraphicsStateOperation>>();

            try
            {
                DictionaryToken fallbackResources = ResolveEffectiveResources(
                    page.Dictionary, scanner);

                // Page-level traversal starts at depth 0 with an empty active-form set. The page's
                // inherited resources serve as the fallback for forms that declare none of their
                // own.
                bool completed = Traverse(
                    page.Operations, fallbackResources, scanner, formOpCache,
                    state, new HashSet<IndirectReference>(), 0, page.Number);

                if (!completed)
                {
                    _log.Debug(
                        $"ContentDrawOrder: page {page.Number} traversal aborted; " +
                        "skipping content-stream pass.");
                    return null;
                }
            }
            catch (Exception e)
            {
                _log.Debug(
                    $"ContentDrawOrder: page {page.Number} parse failed; " +
                    "skipping content-stream pass.", e);
                return null;
            }

            // Reconcile against PdfPig's own letter-sequence assignment. If
            // either count diverges, treat the whole page as unsafe rather
            // than risk a wrong z-order call on a single shape.
            int lastTextSequence = 0;
            // TextSequence values are compared only for their maximum. An empty page leaves
            // lastTextSequence at 0, so only the path count can fail the check.
            foreach (Letter l in page.Letters)
            {
                if (l.TextSequence > lastTextSequence)
                {
                    lastTextSequence = l.TextSequence;
                }
            }

            // Both counts must agree before any entry is trusted. A path count that differs means
            // the index-to-path mapping is misaligned. Fewer counted text operators than PdfPig's
            // highest TextSequence means text was missed, and any value read from DrawOrder could
            // be too low.
            if (state.DrawOrder.Count != page.Paths.Count ||
                state.UsedSequences < lastTextSequence)
            {
                _log.Debug(
                    $"ContentDrawOrder: page {page.Number} draw order not " +
                    $"reconciled (paths {state.DrawOrder.Count} vs " +
                    $"{page.Paths.Count}, text {state.UsedSequences} vs " +
                    $"{lastTextSequence}); skipping content-stream pass.");
                return null;
            }

            // Entry i is the number of text-showing operators counted before the paint that
            // committed path i. For example, [0, 3] means the first path preceded all text and the
            // second came after three text operators.
            return new ContentDrawOrder(state.DrawOrder.ToArray());
        }

        // Returns false if traversal aborted (nesting too deep, form cycle,
        // unresolvable XObject). The caller should discard the whole result
        // rather than ship a partial z-order map.
        private static bool Traverse(
            IReadOnlyList<IGraphicsStateOperation> operations,
            DictionaryToken fallbackResources,
            IPdfTokenScanner scanner,
            Dictionary<IndirectReference,
                IReadOnlyList<IGraphicsStateOperation>> formOpCache,
            State state,
            HashSet<IndirectReference> activeForms,
            int depth,
            int pageNumber)
        {
            // Caps form nesting at 30 levels below the page. Exceeding it aborts the whole page
            // instead of truncating, since a partial count would shift every later index.
            if (depth > 30)
            {
                return false;
            }

            foreach (IGraphicsStateOperation op in operations)
            {
                switch (op.Operator)
                {
                    case "re":
                    case "m":
                        // Construction operators only mark a path as pending. A path is recorded
                        // when a painting operator ends it, so several re/m before one paint yield
                        // a single entry.
                        state.HaveUncommittedConstruction = true;
                        break;

                    case "f*":
                    case "b*":
                    case "B*":
                    case "B":
                    case "F":
                    case "S":
                    case "b":
                    case "f":
                    case "n":
                    case "s":
                        // A painting operator with nothing pending adds no entry, so stray paints
                        // cannot desynchronise the count against page.Paths.
                        if (state.HaveUncommittedConstruction)
                        {
                            // Records how many text operators preceded this path at the moment it
                            // was painted, not when its construction began.
                            state.DrawOrder.Add(state.UsedSequences);
                            state.HaveUncommittedConstruction = false;
                        }
                        break;

                    case "Tj":
                    case "TJ":
                    case "\"":
                    case "'":
                        // PdfPig's PopulateWords consumes exactly one TextSequence
                        // per text-showing operator that actually produces letters,
                        // and skips operators that produce none (empty strings).
                        // Mirror that by counting every text-showing operator.
                        state.UsedSequences++;
                        break;

                    default:
                        if (op is InvokeNamedXObject xo)
                        {
                            (StreamToken,
                                IndirectReference?)? resolved = ResolveXObject(
                                fallbackResources, xo.Name.Data, scanner);
                            // An XObject name that cannot be resolved aborts the page. Skipping it
                            // would risk missing text or paths that PdfPig itself counted.
                            if (resolved is null)
                            {
                                return false;
                            }

                            (StreamToken xoStream, IndirectReference? xoRef) = resolved.Value;

                            // Image and other non-form XObjects contain no content stream, so they
                            // are skipped without affecting counts.
                            if (Subtype(xoStream) != "Form")
                            {
                                break;
                            }

                            // Add returns false when the reference is already on the current
                            // nesting chain, which means a form is invoking itself directly or
                            // indirectly. Traversal stops rather than recursing forever.
                            if (xoRef is IndirectReference r &&
                                !activeForms.Add(r))
                            {
                                return false;
                            }

                            IReadOnlyList<IGraphicsStateOperation> formOps =
                                GetOrParseFormOps(
                                    xoStream, xoRef, formOpCache, pageNumber);

                            // A form without its own /Resources inherits the resources of the
                            // stream that invoked it, not those of the page.
                            DictionaryToken effective =
                                ResolveEffectiveResources(
                                    xoStream, scanner) ??
                                fallbackResources;

                            bool ok = Traverse(
                                formOps, effective, scanner, formOpCache,
                                state, activeForms, depth + 1, pageNumber);

                            // Removed after the child returns, so the set holds only the current
                            // chain. The same form may still appear again as a sibling, which is
                            // not a cycle.
                            if (xoRef is IndirectReference r2)
                            {
                                activeForms.Remove(r2);
                            }

                            if (!ok)
                            {
                                return false;
                            }
                        }
                        break;
                }
            }

            return true;
        }

        // (stream, containing ref when the /XObject dict entry is an indirect
        // object). The ref feeds both the recursion-cycle guard and the
        // formOpCache key. Missing entries collapse to null.
        private static (StreamToken stream, IndirectReference? containingRef)? ResolveXObject(
            DictionaryToken resources,
            string name,
            IPdfTokenScanner scanner)
        {
            if (!resources.Data.TryGetValue("XObject", out IToken xobjectTok) ||
                !DirectObjectFinder.TryGet(xobjectTok, scanner,
                    out DictionaryToken xobjectDict))
            {
                return null;
            }

            if (!xobjectDict.Data.TryGetValue(name, out IToken entryTok) ||
                !DirectObjectFinder.TryGet(entryTok, scanner,
                    out StreamToken stream))
            {
                return null;
            }

            // Null when the /XObject entry holds the stream directly. That form then bypasses both
            // the cycle guard and the cache.
            IndirectReference? r = (entryTok as IndirectReferenceToken)?.Data;
            return (stream, r);
        }

        private static string Subtype(StreamToken stream)
        {
            return stream.StreamDictionary.Data.TryGetValue("Subtype",
                out IToken t) && t is NameToken n
                ? n.Data
                : null;
        }

        private static DictionaryToken ResolveEffectiveResources(
            StreamToken stream, IPdfTokenScanner scanner)
        {
            // Unlike the page overload, this returns null when /Resources is absent, so the caller
            // can fall back to the enclosing stream's resources.
            return stream.StreamDictionary.Data.TryGetValue("Resources",
                out IToken t) &&
                DirectObjectFinder.TryGet(t, scanner, out DictionaryToken d)
                ? d
                : null;
        }

        private static IReadOnlyList<IGraphicsStateOperation> GetOrParseFormOps(
            StreamToken xoStream,
            IndirectReference? xoRef,
            Dictionary<IndirectReference,
                IReadOnlyList<IGraphicsStateOperation>> formOpCache,
            int pageNumber)
        {
            if (xoRef is IndirectReference r &&
                formOpCache.TryGetValue(r, out IReadOnlyList<IGraphicsStateOperation> cached))
            {
                return cached;
            }

            // Decoding runs the stream's declared filters. Failures propagate to Build's catch,
            // which discards the page.
            Memory<byte> decoded = xoStream.Decode(DefaultFilterProvider.Instance);
            // SilentLog is a local stub so we don't rely on UglyToad.PdfPig.Logging.NoOpLog
            // existing across library versions.
            IReadOnlyList<IGraphicsStateOperation> ops = new PageContentParser(
                    ReflectionGraphicsStateOperationFactory.Instance,
                    new StackDepthGuard(256),
                    true)
                .Parse(pageNumber, new MemoryInputBytes(decoded), SilentLog.Instance);

            if (xoRef is IndirectReference r2)
            {
                formOpCache[r2] = ops;
            }

            return ops;
        }

        // Walks the /Parent chain from the page dictionary to find any explicit
        // /Resources (which can be an indirect reference, as PdfPig's
        // ObjectMethods.GetResources handles). Returns an empty token when
        // nothing is found.
        private static DictionaryToken ResolveEffectiveResources(
            DictionaryToken dict, IPdfTokenScanner scanner)
        {
            DictionaryToken current = dict;
            // Bounded walk up /Parent, so a cyclic or very deep page tree ends after 30 steps with
            // the empty default.
            for (int guard = 0; guard < 30; guard++)
            {
                if (current.Data.TryGetValue("Resources",
                        out IToken t) &&
                    DirectObjectFinder.TryGet(t, scanner, out DictionaryToken d))
                {
                    // The nearest dictionary with /Resources wins, so a page's own entry overrides
                    // any ancestor's.
                    return d;
                }

                if (!current.Data.TryGetValue("Parent",
                        out IToken p) ||
                    !DirectObjectFinder.TryGet(p, scanner, out DictionaryToken parent))
                {
                    break;
                }

                current = parent;
            }

            // An empty dictionary rather than null, so any XObject lookup against it resolves to
            // null and aborts traversal.
            return DictionaryToken.With(new Dictionary<string, IToken>());
        }

        private sealed class SilentLog : UglyToad.PdfPig.Logging.ILog
        {
            public static readonly SilentLog Instance = new SilentLog();

            public void Debug(string message)
            {
            }

            public void Debug(string message, Exception ex)
            {
            }

            public void Warn(string message)
            {
            }

            public void Error(string message)
            {
            }

            public void Error(string message, Exception ex)
            {
            }
        }

        /// <summary>
        /// Mutable accumulator threaded through the whole recursive traversal of one page.
        /// </summary>
        private sealed class State
        {
            public int UsedSequences;
            public bool HaveUncommittedConstruction;
            public readonly List<int> DrawOrder = new List<int>();
        }
    }
}
