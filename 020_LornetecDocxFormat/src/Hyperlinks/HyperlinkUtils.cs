/*
 * Converts between w:hyperlink elements and HYPERLINK field instruction strings. One pattern
 * matches the external form with a quoted target, and the other matches the \l form with a quoted
 * anchor. GetRelationship resolves a hyperlink's r:id through the part's relationships. The
 * match-key and instruction builders use that relationship first and fall back to the w:anchor
 * attribute.
 */
using Lornetec.Opc;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
using Lornetec.Docx.Schema;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace Lornetec.Docx.Format.Hyperlinks
{
    public static class HyperlinkUtils
    {
        /// <summary>
        /// The .* is greedy, so for HYPERLINK "a" \o "b" the target captures everything up to the
        /// last quote: a" \o "b. The \l form does not match, because a quote must directly follow
        /// the whitespace after HYPERLINK.
        /// </summary>
        private static readonly Regex ExternalHyperlinkMatcher =
            new(@"\s*\bHYPERLINK\b\s+""(?<target>.*)""\s*", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// The anchor may contain only word characters, so an anchor with a hyphen or a space makes
        /// the whole match fail; an empty anchor "" still matches.
        /// </summary>
        private static readonly Regex AnchorLocationMatcher =
            new(@"\s*\bHYPERLINK\b\s+\\l\s+""(?<target>\w*)""\s*",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static bool TryParseHyperlinkTargetFromInstruction(string instruction, [NotNullWhen(true)] out string? target)
        {
            var match = ExternalHyperlinkMatcher.Match(instruction);
            if (!match.Success)
            {
                target = null;
                return false;
            }
            // The value can be empty for HYPERLINK "", and it still counts as success.
            target = match.Groups["target"].Value;
            return true;
        }

        public static bool TryParseAnchorTargetFromInstruction(string instruction, [NotNullWhen(true)] out string? target)
        {
            var match = AnchorLocationMatcher.Match(instruction);
            if (!match.Success)
            {
                target = null;
                return false;
            }
            target = match.Groups["target"].Value;
            return true;
        }

        public static string GetHyperlinkMatchKey(IReadOnlyXElement hyperlink, IReadOnlyDocxPart part)
        {
            Assert.That(hyperlink.Name == XNames.W.hyperlink, "hyperlink.Name == W.hyperlink");
            var relationship = GetRelationship(hyperlink, part);
            if (relationship != null)
            {
                // For an external relationship the key is the URI text; for any other relationship
                // it is the serialized target.
                var uri = relationship.ExternalUri;
                if (uri != null)
                {
                    return uri.ToString();
                }

                return relationship.SerializedTarget;
            }

            // When there is neither a relationship nor an anchor the key is the empty string, so
            // all such hyperlinks share one key.
            var anchor = GetAnchor(hyperlink) ?? "";
            return anchor;
        }

        public static string GetHyperlinkInstructionText(IReadOnlyXElement hyperlink, IReadOnlyDocxPart part)
        {
            var relationship = GetRelationship(hyperlink, part);
            if (relationship != null)
            {
                // The instruction uses TargetText, which differs from the URI or SerializedTarget
                // that GetHyperlinkMatchKey uses.
                return " HYPERLINK \"" + relationship.TargetText + "\" ";
            }

            var anchor = GetAnchor(hyperlink);
            if (anchor != null)
            {
                // This output parses back through AnchorLocationMatcher only when the anchor
                // consists of word characters.
                return " HYPERLINK \\l \"" + anchor + "\" ";
            }
            
            throw new DocxDocumentException("hyperlink has neither a relationship nor an anchor");
        }

        public static bool InstructionTextIsHyperlink(string instrText)
        {
            return ExternalHyperlinkMatcher.IsMatch(instrText);
        }

        public static bool InstructionTextIsAnchor(string instrText)
        {
            return AnchorLocationMatcher.IsMatch(instrText);
        }

        /// <summary>
        /// Returns null only when r:id is absent. An r:id that does not resolve, or that resolves
        /// to a relationship of another type, throws DocxDocumentException.
        /// </summary>
        public static OpcRelationship? GetRelationship(IReadOnlyXElement hyperlink, IReadOnlyDocxPart part)
        {
            var id = hyperlink.Attribute(XNames.R.id)?.Value;
            if (id == null)
            {
                return null;
            }

            if (
                !part.TryGetReferenceRelationship(id, out var relationship) ||
                relationship == null ||
                !relationship.TypeMatches("http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink")
            )
            {
                throw new DocxDocumentException("hyperlink does not exist");
            }
            return relationship;
        }

        public static string? GetAnchor(IReadOnlyXElement hyperlink)
        {
            return hyperlink.Attribute(XNames.W.anchor)?.Value;
        }
    }
}
