/*
 * Removes the Hyperlink character style from paragraphs that contain, or lie inside, the result of
 * a TOC field in the main document body. Strip visits the body's paragraphs in document order and
 * shares one stack of open fields across them, so a field that begins in one paragraph and ends in
 * a later one stays tracked. RemoveLinkStyles reports whether each paragraph touches a TOC result.
 */
namespace Lornetec.Docx.Compare.LayoutAgnostic;

using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Schema;
using Format;
using Utilities.NetStandard;
using Xml;

internal static class TocHyperlinkStripper
{
        /// <summary>
        /// One open complex field: the instruction text gathered before its separate mark, and
        /// whether its result is a TOC.
        /// </summary>
        private sealed class FieldScope
        {
                public string Instruction { get; set; } = "";
                public bool SeparateSeen { get; set; }
                public bool IsTocResult { get; set; }
        }

        public static void Strip(DocxDocument document)
        {
                var body = document.MainDocxPart.XRoot.Element(XNames.W.body);
                if (body is null)
                        return;

                var stack = new Stack<FieldScope>();
                foreach (var paragraph in body.Descendants(XNames.W.p))
                        if (RemoveLinkStyles(paragraph, stack))
                        {
                                foreach (var rStyle in paragraph.Descendants(XNames.W.rStyle).ToArray())
                                        if (rStyle.Attribute(XNames.W.val)?.Value == "Hyperlink")
                                                rStyle.Remove();
                        }
        }

        private static bool RemoveLinkStyles(XElement paragraph, Stack<FieldScope> fieldStack)
        {
                // A paragraph lying inside a TOC result that was opened in an earlier paragraph
                // counts even without field marks of its own.
                var changed = fieldStack.Any(IsTocResult);
                foreach (var instructionNode in paragraph.Descendants().Where(n => n.Name == XNames.W.fldChar || n.Name == XNames.W.instrText || n.Name == XNames.W.fldSimple))
                {
                        if (instructionNode.Name == XNames.W.fldSimple)
                        {
                                // A simple field holds its whole instruction in the instr
                                // attribute and opens no scope on the stack.
                                changed |= IsTocInstruction(instructionNode.Attribute(XNames.W.instr)?.Value);
                                continue;
                        }
                        // Instruction pieces split over several runs are joined onto the innermost
                        // field until its separate mark is reached.
                        if (instructionNode.Name == XNames.W.instrText && fieldStack.Count > 0 && !fieldStack.Peek().SeparateSeen)
                        {
                                var scope = fieldStack.Peek();
                                scope.Instruction += instructionNode.Value;
                                continue;
                        }
                        var fldCharType = instructionNode.Attribute(XNames.W.fldCharType)?.Value;
                        if (fldCharType == FldCharType.Begin)
                        {
                                fieldStack.Push(new FieldScope());
                        }
                        else if (fldCharType == FldCharType.Separate && fieldStack.Count > 0)
                        {
                                var scope = fieldStack.Peek();
                                scope.IsTocResult = IsTocInstruction(scope.Instruction);
                                scope.SeparateSeen = true;
                                changed |= scope.IsTocResult;
                        }
                        else if (fldCharType == FldCharType.End && fieldStack.Count > 0)
                        {
                                // End or separate marks with no open field are ignored.
                                changed |= IsTocResult(fieldStack.Peek());
                                fieldStack.Pop();
                        }
                }
                return changed;
        }

        private static bool IsTocResult(FieldScope scope) => scope.SeparateSeen && scope.IsTocResult;

        private static bool IsTocInstruction(string? instruction)
        {
                var trimmed = instruction?.TrimStart();
                if (trimmed is null || !trimmed.StartsWith("TOC", System.StringComparison.OrdinalIgnoreCase))
                        return false;

                // Leading whitespace is trimmed and case is ignored, and the next character must
                // not be a letter or digit, so " toc \o" matches but "TOCX" does not.
                return trimmed.Length == 3 || !char.IsLetterOrDigit(trimmed[3]);
        }
}
