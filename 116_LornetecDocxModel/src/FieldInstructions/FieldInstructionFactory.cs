/*
 * Turns the text of a field instruction into a typed FieldInstruction. ParseInstruction first
 * splits off the field code with ParseCode. It then either hands the remaining argument text to a
 * dedicated parser (hyperlinks, included pictures, page references and plain references) or wraps
 * the text untouched in the matching instruction type. ParseSingleArgumentArguments is the shared
 * tokenizer: it peels one leading argument off a string and leaves the rest as switches. Both
 * ParseCode and the tokenizer use TrimLeadingWhitespace. Text whose code is not recognised ends up
 * as a Ref or an UnknownInstruction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.FieldInstructions
{
    /// <summary>
    /// Stateless; each call works only on the string it is given.
    /// </summary>
    internal static class FieldInstructionFactory
    {
        /// <summary>
        /// Empty or whitespace-only text yields None, since All is true on an empty string.
        /// Example: text PAGEREF _Toc12 \h gives code PageRef and arguments " _Toc12 \h", which the
        /// tokenizer splits into bookmark _Toc12 and switches \h.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1502:ElementMustNotBeOnSingleLine",
            Justification = "Reviewed.")]
        public static FieldInstruction ParseInstruction(string instruction)
        {
            if (instruction.All(char.IsWhiteSpace))
            {
                return new FieldInstruction.None();
            }

            (var code, string arguments) = ParseCode(instruction);
            switch (code)
            {
                case FieldCode.Hyperlink:
                    return ParseHyperlink(arguments);
                case FieldCode.IncludePicture:
                    (string filePath, string switches) = ParseSingleArgumentArguments(arguments);
                    return new FieldInstruction.IncludePicture(filePath, switches);
                case FieldCode.PageRef:
                    (string bookmarkName, var pageSwitches) = ParseSingleArgumentArguments(arguments);
                    return new FieldInstruction.PageRef(bookmarkName, pageSwitches);
                case FieldCode.Ref:
                // An unrecognised code goes down the Ref path as well, using the whole instruction
                // so its leading word is kept as the reference name.
                case null:
                    // A REF with no arguments, or an unrecognised word standing alone, breaks out
                    // here and falls through to the switch expression. That expression has no arm
                    // for Ref or null, so it returns UnknownInstruction with the full text.
                    // Example: for MyMark \h, where MyMark names no code, the code is null and the
                    // arguments are " \h", so the whole instruction is tokenized into name MyMark
                    // and switches \h.
                    if (!arguments.IsNullOrEmpty())
                    {
                        (string referenceName, var refSwitches) =
                            ParseSingleArgumentArguments(code == null ? instruction : arguments);
                        return new FieldInstruction.Ref(referenceName, refSwitches);
                    }

                    break;
            }

            // Every other code keeps its arguments as raw text, including the whitespace that
            // separated them from the code name; only the cases handled above are tokenized.
            return code switch
            {
                FieldCode.CreateDate => new FieldInstruction.CreateDate(arguments),
                FieldCode.Date => new FieldInstruction.Date(arguments),
                FieldCode.EditTime => new FieldInstruction.EditTime(arguments),
                FieldCode.PrintDate => new FieldInstruction.PrintDate(arguments),
                FieldCode.SaveDate => new FieldInstruction.SaveDate(arguments),
                FieldCode.Time => new FieldInstruction.Time(arguments),
                FieldCode.Compare => new FieldInstruction.Compare(arguments),
                FieldCode.DocVariable => new FieldInstruction.DocVariable(arguments),
                FieldCode.GoToButton => new FieldInstruction.GoToButton(arguments),
                FieldCode.If => new FieldInstruction.If(arguments),
                FieldCode.MacroButton => new FieldInstruction.MacroButton(arguments),
                FieldCode.Print => new FieldInstruction.Print(arguments),
                FieldCode.Author => new FieldInstruction.Author(arguments),
                FieldCode.Comments => new FieldInstruction.Comments(arguments),
                FieldCode.DocProperty => new FieldInstruction.DocProperty(arguments),
                FieldCode.Filename => new FieldInstruction.Filename(arguments),
                FieldCode.Filesize => new FieldInstruction.Filesize(arguments),
                FieldCode.Keywords => new FieldInstruction.Keywords(arguments),
                FieldCode.LastSavedBy => new FieldInstruction.LastSavedBy(arguments),
                FieldCode.NumChars => new FieldInstruction.NumChars(arguments),
                FieldCode.NumPages => new FieldInstruction.NumPages(arguments),
                FieldCode.NumWords => new FieldInstruction.NumWords(arguments),
                FieldCode.Subject => new FieldInstruction.Subject(arguments),
                FieldCode.Template => new FieldInstruction.Template(arguments),
                FieldCode.Title => new FieldInstruction.Title(arguments),
                FieldCode.Eq => new FieldInstruction.Eq(arguments),
                FieldCode.Advance => new FieldInstruction.Advance(arguments),
                FieldCode.Symbol => new FieldInstruction.Symbol(arguments),
                FieldCode.FormCheckbox => new FieldInstruction.FormCheckbox(arguments),
                FieldCode.FormDropDown => new FieldInstruction.FormDropDown(arguments),
                FieldCode.FormText => new FieldInstruction.FormText(arguments),
                FieldCode.Index => new FieldInstruction.Index(arguments),
                FieldCode.Rd => new FieldInstruction.Rd(arguments),
                FieldCode.Ta => new FieldInstruction.Ta(arguments),
                FieldCode.Tc => new FieldInstruction.Tc(arguments),
                FieldCode.Toa => new FieldInstruction.Toa(arguments),
                FieldCode.Toc => new FieldInstruction.Toc(arguments),
                FieldCode.Xe => new FieldInstruction.Xe(arguments),
                FieldCode.AutoText => new FieldInstruction.AutoText(arguments),
                FieldCode.AutoTextList => new FieldInstruction.AutoTextList(arguments),
                FieldCode.Bibliography => new FieldInstruction.Bibliography(arguments),
                FieldCode.Citation => new FieldInstruction.Citation(arguments),
                FieldCode.IncludeText => new FieldInstruction.IncludeText(arguments),
                FieldCode.Link => new FieldInstruction.Link(arguments),
                FieldCode.NoteRef => new FieldInstruction.NoteRef(arguments),
                FieldCode.Quote => new FieldInstruction.Quote(arguments),
                FieldCode.StyleRef => new FieldInstruction.StyleRef(arguments),
                FieldCode.AddressBlock => new FieldInstruction.AddressBlock(arguments),
                FieldCode.Ask => new FieldInstruction.Ask(arguments),
                FieldCode.Database => new FieldInstruction.Database(arguments),
                FieldCode.FillIn => new FieldInstruction.FillIn(arguments),
                FieldCode.GreetingLine => new FieldInstruction.GreetingLine(arguments),
                FieldCode.MergeField => new FieldInstruction.MergeField(arguments),
                FieldCode.MergeRec => new FieldInstruction.MergeRec(arguments),
                FieldCode.MergeSeq => new FieldInstruction.MergeSeq(arguments),
                FieldCode.Next => new FieldInstruction.Next(arguments),
                FieldCode.NextIf => new FieldInstruction.NextIf(arguments),
                FieldCode.Set => new FieldInstruction.Set(arguments),
                FieldCode.SkipIf => new FieldInstruction.SkipIf(arguments),
                FieldCode.ListNum => new FieldInstruction.ListNum(arguments),
                FieldCode.Page => new FieldInstruction.Page(arguments),
                FieldCode.RevNum => new FieldInstruction.RevNum(arguments),
                FieldCode.Section => new FieldInstruction.Section(arguments),
                FieldCode.SectionPages => new FieldInstruction.SectionPages(arguments),
                FieldCode.Seq => new FieldInstruction.Seq(arguments),
                FieldCode.UserAddress => new FieldInstruction.UserAddress(arguments),
                FieldCode.UserInitial => new FieldInstruction.UserInitial(arguments),
                FieldCode.Username => new FieldInstruction.Username(arguments),
                FieldCode.AutoNum => new FieldInstruction.AutoNum(arguments),
                FieldCode.AutoNumLgl => new FieldInstruction.AutoNumLgl(arguments),
                FieldCode.AutoNumOut => new FieldInstruction.AutoNumOut(arguments),
                FieldCode.Barcode => new FieldInstruction.Barcode(arguments),
                FieldCode.BidiOutline => new FieldInstruction.BidiOutline(arguments),
                FieldCode.Info => new FieldInstruction.Info(arguments),
                _ => new FieldInstruction.UnknownInstruction(instruction),
            };
        }

        /// <summary>
        /// Splits a leading code name from its arguments. The name is the run of letters after
        /// leading whitespace, matched case-insensitively against FieldCode member names, so DATE
        /// and Date both give FieldCode.Date. The rest starts right after the last letter and is
        /// not trimmed. When the letters match no member, or there are none (text starting with a
        /// quote, for instance), the code is null and rest still holds everything after those
        /// letters.
        /// </summary>
        private static (FieldCode? Code, string Args) ParseCode(string a)
        {
            a = TrimLeadingWhitespace(a);

            if (a.IsNullOrEmpty())
            {
                return (null, string.Empty);
            }

            // An expression field is written as = followed by the formula, with no letters, so it
            // is recognised before the letter scan; "= 2+3" gives Eq with arguments " 2+3".
            if (a[0] == '=')
            {
                return (FieldCode.Eq, a[1..]);
            }

            string codePrefix = a.TakeWhile(char.IsLetter).StringConcat();
            string rest = a[codePrefix.Length..];
            if (Enum.TryParse(codePrefix, ignoreCase: true, out FieldCode code))
            {
                return (code, rest);
            }
            else
            {
                return (null, rest);
            }
        }

        /// <summary>
        /// A leading \l switch marks an internal link whose target is the next token. Otherwise the
        /// first token is the external target and everything after it is kept as switches. Example:
        /// arguments \l "Intro" give location "Intro", quotes included, with Internal type.
        /// </summary>
        private static FieldInstruction.Hyperlink ParseHyperlink(string arguments)
        {
            (string first, string rest) = ParseSingleArgumentArguments(arguments);
            if (first == "\\l")
            {
                (string location, string switches) = ParseSingleArgumentArguments(rest);
                return new FieldInstruction.Hyperlink(location, FieldHyperlinkType.Internal, switches);
            }

            return new FieldInstruction.Hyperlink(first, FieldHyperlinkType.External, rest);
        }

        /// <summary>
        /// Splits off one leading token after trimming leading whitespace and returns it with the
        /// trimmed remainder. A token starting with a double quote runs up to and including the
        /// next double quote, and the quotes stay in the result. Otherwise it is the run of
        /// letters, digits, underscores and backslashes, so \h x gives \h and x. Empty or
        /// whitespace-only input gives two empty strings.
        /// </summary>
        private static (string Argument, string Switches) ParseSingleArgumentArguments(string a)
        {
            a = TrimLeadingWhitespace(a);
            if (a.IsNullOrEmpty())
            {
                return (string.Empty, string.Empty);
            }

            // If the opening quote has no partner, IndexOf returns -1 and the length becomes 0, so
            // the token is empty and the whole text is returned as switches. Unquoted text
            // starting with any other character outside the allowed set, such as a comma, also
            // gives length 0.
            int argumentLength = a[0] == '"'
                ? a.IndexOf('"', startIndex: 1) + 1
                : a.TakeWhile(c => char.IsLetterOrDigit(c) || c == '_' || c == @"\"[0]).Count();

            return (a[0..argumentLength], TrimLeadingWhitespace(a[argumentLength..]));
        }

        /// <summary>
        /// Returns the input unchanged when it has no leading whitespace, otherwise the suffix
        /// after it; a string of only whitespace becomes empty.
        /// </summary>
        private static string TrimLeadingWhitespace(string a)
        {
            int whitespaceLength = a.TakeWhile(char.IsWhiteSpace).Count();
            if (whitespaceLength == 0)
            {
                return a;
            }

            return a[whitespaceLength..];
        }
    }
}
