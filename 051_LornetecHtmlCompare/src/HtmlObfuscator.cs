/*
 * Produces copies of two HTML strings with their text replaced by random letters, while keeping
 * the shape of the diff between them. Each body is flattened into one string: text nodes keep
 * their own newlines as '\r', and each block element named in H.BlockContent adds '\n'. The two
 * strings are diffed, and each equal, deleted and inserted run is swapped for random letters of
 * the same length with its whitespace kept. Each side's text from that script is then written back
 * into its text nodes in document order. Equal runs are randomised only once, so common text stays
 * identical on both sides.
 */
using System.Text;
using Lornetec.CDiff;
using Lornetec.Collections;
using Lornetec.Html.Model;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using HtmlAgilityPack;

namespace Lornetec.Html.Compare
{
    /// <summary>
    /// A tool to obfuscate html text in a way that preserves the edit script. Useful for generating test cases
    /// from real case emails.
    /// </summary>
    public static class HtmlObfuscator
    {
        // deterministic to allow for reproducing test failures.
        private static readonly Random Random = new Random(444);

        /// <summary>
        /// Both documents are changed in place and returned as their document node's OuterHtml, so
        /// the markup survives and only the text content changes.
        /// </summary>
        public static (string output1, string output2) Run(string leftEmail, string rightEmail)
        {
            var leftDoc = new HtmlAgilityPack.HtmlDocument { BackwardCompatibility = false };
            leftDoc.LoadHtml(leftEmail);
            var rightDoc = new HtmlAgilityPack.HtmlDocument { BackwardCompatibility = false };
            rightDoc.LoadHtml(rightEmail);
            Obfuscate(leftDoc, rightDoc);
            var output1 = leftDoc.DocumentNode.OuterHtml;
            var output2 = rightDoc.DocumentNode.OuterHtml;
            return (output1, output2);
        }

        private static void Obfuscate(HtmlAgilityPack.HtmlDocument left, HtmlAgilityPack.HtmlDocument right)
        {
            var leftBody = GetBody(left);
            var rightBody = GetBody(right);
            var leftText = GetText(leftBody);
            var rightText = GetText(rightBody);
            var editScript = SuffixAutomaton.BasicDiff(leftText, rightText);

            var obfuscatedEditScript = new EditScript();
            // Equal text is randomised once and appended as a single run, so both sides receive
            // the same letters. For a DelIns, the deleted and inserted text are randomised
            // separately. Any other operation throws.
            foreach (var currentKeyValue in editScript)
            {
                var operation = currentKeyValue.Value;
                switch (operation)
                {
                    case Equal eq:
                        obfuscatedEditScript.AppendEqual(ToObfuscatedString(eq.Eq));
                        break;
                    case DelIns delIns:
                        obfuscatedEditScript.AppendDelIns(
                            ToObfuscatedString(delIns.Del),
                            ToObfuscatedString(delIns.Ins));
                        break;
                    default:
                        throw new InvalidCaseException("edit");
                }
            }

            // Every run keeps its length and its whitespace, including the '\n' block markers.
            // Each rebuilt side therefore lines up with the flattened text that Replace walks.
            Replace(leftBody, obfuscatedEditScript.LeftText());
            Replace(rightBody, obfuscatedEditScript.RightText());
        }

        private static HtmlNode GetBody(HtmlAgilityPack.HtmlDocument htmlDocument)
        {
            // First throws if the document node has no direct html child or that child has no
            // direct body child.
            return htmlDocument
                .DocumentNode.ChildNodes.First(n => n.Name == "html")
                .ChildNodes.First(n => n.Name == "body");
        }

        private static string ToObfuscatedString(StringBuilder stringBuilder)
        {
            // replace all non-space characters with random ones
            return new string(
                Enumerable.Range(0, stringBuilder.Length)
                    .Select(index => stringBuilder[index])
                    .Select(c => char.IsWhiteSpace(c) ? c : (char)Random.Next('a', 'z'))
                    .ToArray());
        }

        private static string GetText(HtmlNode body)
        {
            var sb = new StringBuilder();
            foreach (var e in body.Descendants())
            {
                if (e.NodeType == HtmlNodeType.Text)
                {
                    var s = ((HtmlTextNode)e).Text;
                    // This keeps '\n' free to mark only block elements. '\r' is whitespace, so it
                    // passes through the random replacement unchanged and the length stays the
                    // same.
                    s = s.Replace('\n', '\r');
                    sb.Append(s);
                }
                else if (e.NodeType == HtmlNodeType.Element && H.BlockContent.Contains(e.Name))
                {
                    // A block element adds a marker but has no text node of its own, so Replace
                    // must skip these markers between text nodes.
                    sb.Append('\n');
                }
            }

            return sb.ToString();
        }

        private static void Replace(HtmlNode body, string text)
        {
            // One enumerator is shared by all text nodes, so each node continues from where the
            // previous one stopped. It walks the same descendant order that GetText used.
            using var replacementIterator = text.GetEnumerator();

            // The text nodes are collected first, so their Text is changed only after the walk
            // over the descendants has finished.
            foreach (var textNode in body.Descendants().Where(e => e.NodeType == HtmlNodeType.Text).Cast<HtmlTextNode>()
                         .ToArray())
            {
                // Each node gets exactly as many characters as it held, which keeps later nodes
                // aligned with the flattened text.
                var count = textNode.Text.Length;
                string replacement = GetStringOfLength(replacementIterator, count);
                textNode.Text = replacement;
            }

            // we've iterated through all text nodes. Check there are no remaining non-\n characters from the text.
            while (replacementIterator.MoveNext())
            {
                // Trailing '\n' markers come from block elements after the last text node and are
                // allowed. Any other leftover character means the text and the nodes did not line
                // up.
                if (replacementIterator.Current != '\n')
                {
                    throw new InvalidOperationException("replacement text is too long!");
                }
            }
        }

        // This reads characters at first from the string, skipping any \n characters. After that it reads
        // all characters, including \n.
        private static string GetStringOfLength(CharEnumerator iterator, int count)
        {
            // An empty node consumes nothing, so any pending '\n' markers are left for the next
            // non-empty node.
            if (count == 0)
            {
                return string.Empty;
            }

            // skip through any \n characters at the start of the string
            do
            {
                if (!iterator.MoveNext())
                {
                    throw new InvalidOperationException("replacement string too short!");
                }
            }
            while (iterator.Current == '\n');

            var sb = new StringBuilder(count);
            sb.Append(iterator.Current);
            // start copying all characters, including \n's
            while (sb.Length < count)
            {
                if (!iterator.MoveNext())
                {
                    throw new InvalidOperationException("replacement string too short!");
                }

                sb.Append(iterator.Current);
            }

            return sb.ToString();
        }
    }
}
