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
using System;
using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Linq;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx
{
    // The TextStyling class below is an earlier copy of TextStyling.cs and stays out of the build;
    // this file adds TextStylingExtensions.
#if TEXTSTYLING_EARLIER_COPY
    /// <summary>
    /// A <see cref="IStep"/> that detects information in a document that has been
    /// styled to effectively conceal it.
    /// This is to protect against the very common practice of making it appear
    /// that any sensitive information has been removed by covering it with a black
    /// box, or making the text 'white'.
    /// </summary>
    internal partial class TextStyling : IStep
    {
        /// <inheritdoc />
        public void Scan(DocxDocument doc, FileScanBuilder report)
        {
            foreach (XElement element in doc.ContentParts.Select(p => p.XRoot).WhereNotNull())
            {
                ScanOrClean(doc, element, report);
            }
        }

        /// <inheritdoc />
        public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
        {
            foreach (XElement paragraph in doc.ContentParts.Select(p => p.XRoot).WhereNotNull())
            {
                ScanAndClean(policy, doc, paragraph, report);
            }
        }

        private static void ScanOrClean(DocxDocument doc, XElement content, FileScanBuilder report)
        {
            var effectiveStyles = doc.MainDocxPart.EffectiveStyleDefinitionsCache;
            var theme = ThemeCache.From(doc);

            foreach (var run in content.Descendants(W.r))
            {
                foreach (var entry in ScanOrClean(theme, effectiveStyles, run))
                {
                    report.Add(entry);
                }
            }
        }

        /// <param name="policy">Cleaning policy deciding the action for each finding</param>
        /// <param name="doc">Document being cleaned</param>
        /// <param name="content">Root element of the part being cleaned</param>
        /// <param name="report">Report to record the findings and their actions into</param>
        private static void ScanAndClean(IPolicy policy, DocxDocument doc, XElement content, FileCleaningBuilder report)
        {
            var styles = doc.MainDocxPart.EffectiveStyleDefinitionsCache;
            var theme = ThemeCache.From(doc);
            // The small-text threshold comes from the policy's SmallText action. When that action
            // supplies no positive number, it falls back to 2 pt.
            double smallTextThreshold = GetSmallTextSizeThreshold(policy.GetAction(report.Path, MetadataKind.SmallText));

            foreach (var element in content.Descendants(W.r).BufferOne())
            {
                // Every finding for the run is collected first. At most one change is then applied
                // to the run after the loop.
                var entries = ScanOrClean(theme, styles, element, smallTextThreshold);
                PostCleaningAction action = PostCleaningAction.NotApplicable;
                foreach (var entry in entries)
                {
                    var cleaningAction = policy.GetAction(report.Path, entry);
                    report.Add(entry, cleaningAction);

                    // The order of the cases matters. Highlight findings are caught first so that
                    // a highlight Remove forces black instead of deleting text.
                    switch (entry, cleaningAction)
                    {
                        case (MetadataEntry.HighlightedText, CleaningAction.Remove):
                            action = Post(action, PostCleaningAction.ForceBlack);
                            break;
                        case (MetadataEntry.HighlightedText, _):
                            break;
                        // Small text with a StringReplace action still has its content removed.
                        // The replace value is only used as the size threshold.
                        case (MetadataEntry.SmallText, CleaningAction.StringReplace):
                            action = Post(action, PostCleaningAction.RemoveTextOnly);
                            break;
                        case (_, CleaningAction.Remove):
                            // For Small and Hidden text, we've always cleaned these by 'removing' them.
                            // We'll keep that consistent for now.
                            action = Post(action, PostCleaningAction.RemoveTextOnly);
                            break;
                    }
                }

                // RemoveTextOnly removes only the displayed content elements. The run and its
                // properties stay in place.
                switch (action)
                {
                    case PostCleaningAction.RemoveTextOnly:
                        element.RunContent().Remove();
                        break;
                    case PostCleaningAction.ForceBlack:
                        SetBlack(theme, styles, element);
                        break;
                }
            }
        }

        /// <summary>
        /// The stronger action wins, ordered by the enum values. If one finding asks for ForceBlack
        /// and another asks for RemoveTextOnly, the text is removed.
        /// </summary>
        private static PostCleaningAction Post(PostCleaningAction a, PostCleaningAction b) =>
            (PostCleaningAction)Math.Max((int)a, (int)b);

        /// <summary>
        /// Identifies any concerning text styling on the run.
        /// </summary>
        /// <param name="theme">Document theme cache.</param>
        /// <param name="run">The <c>w:r</c> run element.</param>
        private static IEnumerable<MetadataEntry> ScanOrClean(
            ThemeCache theme,
            EffectiveStyleDefinitionsCache styles,
            XElement run,
            double smallTextThresholdPt = 2.0)
        {
            // This is true only when the run has no content elements at all. It is not true for a
            // run made of spaces or tabs.
            bool containsOnlyWhitespace = !run.RunContent().Any();
            // All() is true for an empty run, so a run with no content skips the hidden, obscured
            // and small checks.
            bool allWhitespace = run.RunContent().All(TextStylingExtensions.IsWhitespace);
            var effectiveProperties = styles.GetEffectiveRunProperties(run);
            var text = new Lazy<string>(() => run.RunText());
            // Hidden and obscured text each yield a single entry and stop early. The highlight
            // check below is then never reached for that run.
            if (!allWhitespace)
            {
                if (IsHidden(effectiveProperties))
                {
                    yield return new MetadataEntry.HiddenText(text.Value);
                    yield break;
                }

                if (IsObfuscated(theme, styles, effectiveProperties, run))
                {
                    yield return new MetadataEntry.ObfuscatedText(text.Value);
                    yield break;
                }

                // Small text does not stop the scan, so a run can be reported as both small and
                // highlighted.
                if (IsSmallerThan(effectiveProperties, smallTextThresholdPt))
                {
                    yield return new MetadataEntry.SmallText(text.Value);
                }
            }

            if (!containsOnlyWhitespace && IsHighlighted(effectiveProperties))
            {
                yield return new MetadataEntry.HighlightedText(text.Value);
            }
        }

        private static bool IsHidden(RunProperties properties)
        {
            return properties.TryGet<Vanish>(out var v) &&
                   v.IsActive;
        }

        private static bool IsObfuscated(ThemeCache theme, EffectiveStyleDefinitionsCache styles, RunProperties effectiveProperties, XElement runElement)
        {
            Color backgroundColour = EffectiveColour.GetEffectiveBackgroundColour(theme, styles, effectiveProperties, runElement);
            // Colour indistinguishable from white is also encompassed by the colour
            // indistinguishable from the highlighting of the run.
            Color textColour = EffectiveColour.GetEffectiveTextColour(theme, effectiveProperties, backgroundColour);

            // This check is to make sure that the text is completely undiscernible
            // from the background colour of the document/highlight.
            Color? highlightColour = effectiveProperties.GetValueOrDefault<Highlight>()?.Extract();
            // When a highlight is present, the text is compared against the highlight colour
            // rather than the background beneath it.
            Color contrastColour = highlightColour ?? backgroundColour;

            return AreIndistinguishable(textColour, contrastColour);
        }

        /// <summary>
        /// 40'000 distance threshold for the colour closeness rule.
        /// See https://stackoverflow.com/a/16771457
        /// </summary>
        private static bool AreIndistinguishable(Color a, Color b) =>
            ColourUtils.AreIndistinguishable(a, b, 40000);

        /// <summary>
        /// Determines if a run is "small text" meaning the font size is at or under the
        /// threshold.
        /// </summary>
        /// <param name="effectiveProperties">
        /// The effective properties of the run, after computing the inheritance and merging rules.
        /// </param>
        private static bool IsSmallerThan(RunProperties effectiveProperties, double thresholdPt)
        {
            // A run with no resolved size is never treated as small.
            if (!effectiveProperties.TryGet<Sz>(out var sz))
            {
                return false;
            }

            var value = sz.Attribute(W.val)?.Value;
            // If the value attribute is absent, fontSize is null, and the comparison below is then
            // false.
            double? fontSize = value?.ToDouble(0d);

            // thresholdPt is in pt unit,
            // but we measure font size in half-point.
            double hpToPt = 2 * thresholdPt;
            return fontSize <= hpToPt;
        }

        private static double GetSmallTextSizeThreshold(CleaningAction action)
        {
            // Only a positive number that parses with the invariant culture is accepted. Values
            // like "0", "-1" or "1,5" fall back to the default.
            if (action is CleaningAction.StringReplace replace &&
                double.TryParse(replace.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double threshold) &&
                threshold > 0)
            {
                return threshold;
            }

            return 2.0;
        }

        /// <summary>
        /// Updates the run properties so that its text is no longer obscured.
        /// </summary>
        /// <param name="theme">Theming and colour configurations.</param>
        /// <param name="r">The run to set to black text</param>
        private static void SetBlack(ThemeCache theme, EffectiveStyleDefinitionsCache styles, XElement r)
        {
            Assert.That(r.Name == W.r, "run.Name == W.r");
            var rProperties = styles.GetEffectiveRunProperties(r);

            // We need to take a deeper than usual look at the effective properties,
            // to allow us to make a decision here.
            Color backgroundColour = EffectiveColour.GetEffectiveBackgroundColour(theme, styles, rProperties, r);
            Color textColour = EffectiveColour.GetEffectiveTextColour(theme, rProperties, backgroundColour);
            // This comparison uses the background only, not the highlight, because the highlight
            // is turned off just below.
            bool indistinguishable = AreIndistinguishable(textColour, backgroundColour);

            // rPr is created in schema order when the run has none, so the elements inserted into
            // it stay valid WordprocessingML.
            var rPr = r.GetOrCreateElementInWmlOrder(W.rPr, W.CT_R);
            // Ensure that the text is not obscured with highlighting.
            rPr.InsertOrReplaceInWmlOrder(new XElement(W.highlight, new XAttribute(W.val, "none")), W.CT_RPr);

            // ... and also that the colour is black if we determined it to be indistinguishable
            // from its (resolved) background colour.
            if (indistinguishable)
            {
                // The value "auto" lets the application pick a readable colour instead of a fixed
                // one.
                rPr.InsertOrReplaceInWmlOrder(new XElement(W.color, new XAttribute(W.val, "auto")), W.CT_RPr);
            }
        }

        /// <summary>
        /// The numeric values set precedence for Post, so reordering them changes which action
        /// wins.
        /// </summary>
        private enum PostCleaningAction
        {
            NotApplicable = 0,
            ForceBlack = 1,
            RemoveTextOnly = 2,
        }
    }
#endif

    internal static class TextStylingExtensions
    {
        /// <summary>
        /// Run and paragraph property elements and nested runs are excluded, so only the content
        /// elements themselves are counted.
        /// </summary>
        private static readonly IReadOnlyCollection<XName> RunContentPattern =
            MarkupClass.BasicContent
                .Except([W.pPr, W.rPr, W.r])
                .ToHashSet();

        private static readonly IReadOnlyCollection<XName> WhitespaceElementNames = new HashSet<XName>
        {
            W.br, W.cr, W.tab, W.ptab
        };

        public static Color? Extract(this Highlight highlight) =>
            EffectiveColour.ExtractHighlight(highlight);

        public static Color? ExtractHighlight(this IReadOnlyXElement highlight) =>
            EffectiveColour.ExtractHighlight(highlight);

        /// <summary>
        /// Gets the run's "displayed content".
        /// This is the definition of content we use to decide if highlighting is applied
        /// effectively to cover text.
        /// </summary>
        public static IEnumerable<XElement> RunContent(this XElement run)
        {
            // The search does not go into text box content, so text inside a text box belongs to
            // that box's own runs and is not counted here.
            return run.Descendants(null, p => p.Name != W.txbxContent)
                .Where(p => RunContentPattern.Contains(p.Name));
        }

        public static string RunText(this XElement run) => run.RunContent().Select(c => c.Value).StringConcat();

        public static bool IsWhitespace(this XElement element)
        {
            if (WhitespaceElementNames.Contains(element.Name))
            {
                return true;
            }

            // A w:t or w:delText element with an empty value counts as whitespace, because All is
            // true for an empty string.
            if (element.Name.IsAnyOf(W.t, W.delText))
            {
                // Not exactly robust, but sufficient for this use case.
                return element.Value.All(char.IsWhiteSpace);
            }

            return false;
        }
    }
}
