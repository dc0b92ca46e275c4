/*
 * Declares the immutable token records that stand for document content: run content (soft hyphens
 * and symbols) that can give its plain text, a section-end token carrying section properties, and
 * container tokens (content controls, tables, rows, cells, text boxes and tables of contents)
 * holding ordered child tokens. Each record fixes its own TokenType and hands the base record its
 * id, parent id and revision, with null as the last base argument.
 */
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Utilities.NetStandard.Chars;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.Docx.ChangeList.Models.Tokens
{
    internal abstract record RunContentToken(TokenId Id, TokenType Type, TokenId ParentId, Revision Revision)
        : Token(Id, Type, ParentId, Revision, null)
    {
        /// <summary>
        /// Each subclass returns the plain-text form of its content.
        /// </summary>
        public abstract string AsText();
    }

    internal sealed record SdtToken(
            TokenId Id,
            TokenId ParentId,
            string? SubType,
            bool? IsPlaceholder,
            ImmutableList<Token> ChildTokens,
            Revision? Revision)
        : ContainerToken(Id, TokenType.Sdt, ParentId, ChildTokens, Revision, null);

    /// <summary>
    /// Passes null as the revision, so a section end never carries a revision of its own.
    /// </summary>
    internal sealed record EndOfSectionToken(TokenId Id, TokenId ParentId, SectionProperties? Properties)
        : Token(Id, TokenType.SectionProperties, ParentId, null, null);

    internal sealed record SoftHyphenToken(TokenId Id, TokenId ParentId, Revision? Revision)
        : RunContentToken(Id, TokenType.SoftHyphen, ParentId, Revision!)
    {
        /// <summary>
        /// A soft hyphen shows as an ordinary hyphen both here and in AsText.
        /// </summary>
        public override string ToString() => "-";

        public override string AsText() => "-";
    }

    internal sealed record SymbolToken(TokenId Id, TokenId ParentId, char Character, string? Font, Revision? Revision)
        : RunContentToken(Id, TokenType.Symbol, ParentId, Revision!)
    {
        public override string ToString() => Character.ToString();

        public override string AsText()
        {
            // Maps a symbol-font character to its Unicode equivalent when a mapping exists,
            // otherwise falls back to the raw character.
            return CharCode.TryGetUnicodeFromWindowSymbol(Character.ToString(), out var unicode)
                ? unicode
                : Character.ToString();
        }
    }

    internal sealed record TableOfContentsToken(TokenId Id, TokenId ParentId, ImmutableList<Token> ChildTokens, Revision? Revision)
        : ContainerToken(Id, TokenType.TableOfContents, ParentId, ChildTokens, Revision, null);

    internal sealed record TableToken(TokenId Id, TokenId ParentId, ImmutableList<Token> ChildTokens, Revision? Revision)
        : ContainerToken(Id, TokenType.Table, ParentId, ChildTokens, Revision, null);

    internal sealed record TableRowToken(TokenId Id, TokenId ParentId, ImmutableList<Token> ChildTokens, Revision? Revision)
        : ContainerToken(Id, TokenType.TableRow, ParentId, ChildTokens, Revision, null);

    internal sealed record TableCellToken(TokenId Id, TokenId ParentId, int? GridSpan, string? VMerge, int? ColumnIndex, ImmutableList<Token> ChildTokens, Revision? Revision)
        : ContainerToken(Id, TokenType.TableCell, ParentId, ChildTokens, Revision, null);

    internal sealed record TextBoxToken(TokenId Id, TokenId ParentId, ImmutableList<Token> ChildTokens, Revision? Revision)
        : ContainerToken(Id, TokenType.TextBox, ParentId, ChildTokens, Revision, null);
}
