using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Colours;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using static Lornetec.Sweeper.Engine.Reports.MetadataEntry;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx
{
    /// <summary>
    /// Detects hidden, obfuscated, small and highlighted text by inspecting each run's effective
    /// formatting (<i>after</i> styles and themes are taken into account).
    /// </summary>
    /// <remarks>
    /// We compute each run's effective formatting settings through the <see cref="EffectiveStyleDefinitionsCache"/>
    /// rather than relying on the run's direct formatting settings alone, as doing the latter misses runs whose
    /// formatting is inherited from a style.
    /// </remarks>
    /// <seealso cref="EffectiveStyleDefinitionsCache.GetEffectiveRunProperties"/>
    /// <seealso cref="ThemeCache"/>
    /// <seealso cref="EffectiveColour.GetEffectiveTextColour"/>
    internal partial class TextStyling : IStep
    {
        public void Scan(DocxDocument doc, FileScanBuilder report)
        {
            foreach (var root in doc.ContentParts.Select(p => p.XRoot).WhereNotNull())
            {
                GetTextEntries(doc, root, report);
            }
        }

        public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
        {
            foreach (var root in doc.ContentParts.Select(p => p.XRoot).WhereNotNull())
            {
                CleanAll(policy, doc, root, report);
            }
        }

        /// <summary>
        /// Reports the text entries of all runs within the given element.
        /// </summary>
        /// <param name="doc">Document content descendants are from</param>
        /// <param name="descendants">XML descendants to search</param>
        /// <param name="report">Scanning report that logs and aggregates metadata</param>
        private static void GetTextEntries(DocxDocument doc, XElement descendants,
                                           FileScanBuilder report)
        {
            // We need the style and theme caches to resolve the document's effective formatting settings
            var cache = doc.MainDocxPart.EffectiveStyleDefinitionsCache;
            // The style cache always comes from the main part, so runs in every content part are
            // resolved against the main document's styles.
            var theme = ThemeCache.From(doc);

            // Enumerate all text runs, using the default small text threshold
            foreach (XElement run in descendants.Descendants(XNames.W.r))
            {
                // Scanning always uses the 2 pt default, so it can flag different runs than
                // cleaning does under a policy with a custom threshold.
                foreach (var entry in GetTextEntries(theme, cache, run, 2))
                {
                    report.Add(entry);
                }
            }
        }

        /// <summary>
        /// Cleans all matching entries with respect to the user-defined policy context.
        /// </summary>
        /// <param name="doc">Document content descendants are from</param>
        /// <param name="policy">Policy defining all hidden and small text clean actions</param>
        /// <param name="descendants">XML descendants to search and clean</param>
        /// <param name="report">File cleaning report that aggregates, logs &amp; stores all cleaning changes</param>
        private static void CleanAll(IPolicy policy, DocxDocument doc,
                                     XElement descendants, FileCleaningBuilder report)
        {
            var cache = doc.MainDocxPart.EffectiveStyleDefinitionsCache;
            var theme = ThemeCache.From(doc);

            // Threshold for small text classification
            double smallTextThresholdPt = GetSmallTextThreshold(policy.GetAction(report.Path, MetadataKind.SmallText));

            // Buffered enumeration so runs can be modified whilst iterating
            var windows = descendants.Descendants(XNames.W.r).BufferOne();
            foreach (var window in windows)
            {
                // Find a clean action which matches
                var entries = GetTextEntries(theme, cache, window, smallTextThresholdPt);
                var selectedAction = StepAction.None;
                foreach (var entry in entries)
                {
                    // Register report action
                    var entryAction = policy.GetAction(report.Path, entry);
                    // Every entry is reported with its own action, even though only the
                    // highest-ranked action is applied to the run.
                    report.Add(entry, entryAction);

                    // Select the action with the highest priority
                    var candidateAction = entry switch
                    {
                        // Highlighted text: strip the highlight on removal
                        HighlightedText => entryAction is CleaningAction.Remove ? StepAction.Recolour : StepAction.None,

                        // Small text: StringReplace carries the threshold, the text is removed
                        SmallText when entryAction is CleaningAction.StringReplace =>
                            StepAction.Redact,

                        // Any other text marked for removal
                        _ when entryAction is CleaningAction.Remove =>
                            StepAction.Redact,

                        _ =>
                            StepAction.None,
                    };

                    // Only replace current action with action of a higher priority
                    if (candidateAction > selectedAction)
                    {
                        selectedAction = candidateAction;
                    }
                }

                switch (selectedAction)
                {
                    case StepAction.Redact:
                        window.RunContent()
                              .Remove();
                        break;

                    case StepAction.Recolour:
                        StripTextColour(theme, cache, window);
                        break;

                    case StepAction.None:
                        break;
                }
            }
        }

        /// <summary>
        /// Gets all metadata entries for text run.
        /// </summary>
        /// <param name="theme">Document theme cache</param>
        /// <param name="cache">Document style definitions cache</param>
        /// <param name="element">&lt;w:r&gt; run element being scanned</param>
        /// <param name="smallTextThresholdPt">Text threshold for small-text detection</param>
        /// <returns>Enumerable entries for all metadata entries</returns>
        private static IEnumerable<MetadataEntry> GetTextEntries(ThemeCache theme, EffectiveStyleDefinitionsCache cache,
                                                                 XElement element, double smallTextThresholdPt)
        {
            // An empty run counts as having no text, because All is true on an empty sequence, so
            // it yields no entries at all.
            bool noContent = !element.RunContent()
                                     .Any();
            bool noText = element.RunContent()
                                 .All(TextStylingExtensions.IsWhitespace);

            // Effective formatting & colour for the current run
            var runProperties = cache.GetEffectiveRunProperties(element);
            // The text is built only when an entry is yielded, and every entry for the run shares
            // the same string.
            var lazyText = new Lazy<string>(() => element.RunText());

            // Hidden, obfuscated and small text are only evaluated for runs with visible content
            if (noText == false)
            {
                // Hidden text if the run has the vanish property
                if (HasVanish(runProperties))
                {
                    yield return new HiddenText(lazyText.Value);
                    // Hidden text is not tested further, so a hidden, highlighted run gives a
                    // single HiddenText entry.
                    yield break;
                }

                // Obfuscated text if foreground is equal/very close to background colour
                if (IsInvisibleLike(theme, cache, runProperties, element))
                {
                    yield return new ObfuscatedText(lazyText.Value);
                    yield break;
                }

                // Small text if actual font size is at most the threshold
                if (IsSmallLike(runProperties, smallTextThresholdPt))
                {
                    // There is no early exit here, so a small run can also be reported as
                    // highlighted.
                    yield return new SmallText(lazyText.Value);
                }
            }

            // Highlighted text if the run is highlighted and has content
            if (noContent == false && HasHighlight(runProperties))
            {
                yield return new HighlightedText(lazyText.Value);
            }
        }

        /// <summary>
        /// Returns <c>true</c> iff the run has the <c>w:vanish</c> display property.
        /// </summary>
        private static bool HasVanish(RunProperties runProps)
        {
            return runProps.TryGet<Vanish>(out var vanish) && vanish.IsActive;
        }

        /// <summary>
        /// Returns <c>true</c> iff the run's effective text colour is indistinguishable from its highlight, or from its background where it has none.
        /// </summary>
        private static bool IsInvisibleLike(ThemeCache theme, EffectiveStyleDefinitionsCache cache, RunProperties runProps, XElement runReference)
        {
            // Resolve effective colour semantics
            var effectiveBg = EffectiveColour.GetEffectiveBackgroundColour(theme, cache, runProps, runReference);
            var effectiveText = EffectiveColour.GetEffectiveTextColour(theme, runProps, effectiveBg);
            // A highlight takes precedence over the background, so text matching the page but
            // lying on a contrasting highlight is not flagged.
            var effectiveHighlight = runProps.GetValueOrDefault<Highlight>()?.Extract() ?? effectiveBg;

            // Run is only hidden if effective text and highlight are indistinguishable
            return AreTextColoursIndistinguishable(effectiveText, effectiveHighlight);
        }

        /// <summary>
        /// Returns <c>true</c> iff both colours are within a distance of 40000 of each other.
        /// </summary>
        private static bool AreTextColoursIndistinguishable(System.Drawing.Color a, System.Drawing.Color b)
        {
            return ColourUtils.AreIndistinguishable(a, b, 40_000);
        }

        /// <summary>
        /// Returns <c>true</c> iff the run's font size, stored in half-points, is at most twice the threshold
        /// (i.e. at most the threshold in points).
        /// </summary>
        private static bool IsSmallLike(RunProperties runProps, double thresholdPt)
        {
            if (!runProps.TryGet<Sz>(out var size))
            {
                return false;
            }

            // A w:sz without a val gives null, and a null comparison is false, so the run is not
            // classed as small.
            double? pt = size.Attribute(XNames.W.val)
                             ?.Value
                             ?.ToDouble(0);

            // w:sz is in half-points: with a 2 pt threshold the bound is 4, so sz=4 (2 pt) is
            // small and sz=5 is not.
            double bounds = 2.0 * thresholdPt;
            return pt <= bounds;
        }

        /// <summary>
        /// Gets the small text threshold from a small text action
        /// </summary>
        /// <param name="action">Policy action defining small text enforcement</param>
        /// <returns>User-defined threshold for small text detection, or default threshold if undefined</returns>
        private static double GetSmallTextThreshold(CleaningAction action)
        {
            const double defaultSmallTextPt = 2;

            // Small text threshold is identified from a StringReplace: "replacement" value (threshold)
            if (action is CleaningAction.StringReplace replacement &&
                double.TryParse(replacement.Value,
                                NumberStyles.Float, CultureInfo.InvariantCulture,
                                out var userSmallTextPt) && userSmallTextPt > 0)
            {
                return userSmallTextPt;
            }

            // Default threshold
            return defaultSmallTextPt;
        }

        /// <summary>
        /// Removes the run's highlight and, where its effective text colour is indistinguishable from its
        /// effective background colour, sets a direct <c>auto</c> colour. Clearing the direct <c>w:color</c>
        /// alone would be a no-op whenever the text derived its colour from a character style or theme.
        /// </summary>
        private static void StripTextColour(ThemeCache theme, EffectiveStyleDefinitionsCache cache, XElement run)
        {
            Assert.That(run.Name == XNames.W.r, "run.Name == W.r");

            // Only the background is compared here, because the highlight is about to be set to
            // none.
            var effectiveProps = cache.GetEffectiveRunProperties(run);
            var effectiveBg = EffectiveColour.GetEffectiveBackgroundColour(theme, cache, effectiveProps, run);
            var effectiveText = EffectiveColour.GetEffectiveTextColour(theme, effectiveProps, effectiveBg);
            bool suppressible = AreTextColoursIndistinguishable(effectiveText, effectiveBg);

            // The rPr is created in schema order when absent, since it must precede the run
            // content.
            var runProps = run.GetOrCreateElementInWmlOrder(XNames.W.rPr, XNames.W.CT_R);

            // Insert a direct highlight without any highlighting (as it could conceal text otherwise)
            runProps.InsertOrReplaceInWmlOrder(
                new XElement(XNames.W.highlight, new XAttribute(XNames.W.val, "none")),
                XNames.W.CT_RPr);

            // Insert a direct automatic colour if the run is invisible
            if (suppressible)
            {
                runProps.InsertOrReplaceInWmlOrder(
                    new XElement(XNames.W.color, new XAttribute(XNames.W.val, "auto")),
                    XNames.W.CT_RPr);
            }
        }

        private enum StepAction
        {
            /// <summary>
            /// Values are ordered by priority and CleanAll compares them with "&gt;", so any new
            /// member must be placed according to its rank.
            /// </summary>
            None = 0,
            Recolour,
            Redact,
        }
    }
}
