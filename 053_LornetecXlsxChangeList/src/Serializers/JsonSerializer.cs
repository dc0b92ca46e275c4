/*
 * Turns an EventRegistry of workbook and worksheet change events into a ChangeListDto. ToDto runs
 * ToOperations and then ToFormulas over one shared TokenDiffRenderer. That renderer interns every
 * sheet, region and text piece they reference as a deduplicated Token and returns its 1-based
 * index, which the DTOs carry as a string. Only after both passes are the collected tokens
 * rendered into TokenDtos whose ids equal those indices, each with a region address or text. A
 * TokenRefNamer numbers operation names per prefix across the whole registry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.Collections;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xlsx.ChangeList.DTO;
using Lornetec.Xlsx.ChangeList.Events;

namespace Lornetec.Xlsx.ChangeList.Serializers
{
    public static class JsonSerializer
    {
        // This is a record just to simplify
        // equality checks.
        internal abstract record Token;
        /// <summary>
        /// Two TextTokens with the same text are equal, so repeated text shares one index.
        /// </summary>
        internal sealed record TextToken(string Text) : Token;

        // This is an open record so that we can reuse
        // the worksheet id switch logic below.
        internal record WorkbookToken(WorksheetId SheetId) : Token;
        /// <summary>
        /// Record equality also compares the runtime type, so a RenameToken never equals a
        /// WorkbookToken for the same sheet, and a FormulaToken never equals a ContentToken with
        /// the same sheet and scope; each gets its own index.
        /// </summary>
        internal sealed record RenameToken(WorksheetId SheetId) : WorkbookToken(SheetId);

        // Same as above
        internal record ContentToken
            (WorksheetId SheetId, EditScope Scope) : Token;
        internal sealed record FormulaToken
            (WorksheetId SheetId, EditScope Scope) : ContentToken(SheetId, Scope);

        /// <summary>
        /// Collects tokens in first-reference order and hands out their indices to the edit
        /// rendering code; ToDto reads Tokens afterwards, so the list is append-only and its order
        /// defines every index.
        /// </summary>
        internal sealed class TokenDiffRenderer : ContentDiffRenderer.IEditTokenizer
        {
            /// <summary>
            /// Maps each token to its 1-based position in Tokens; the two must only change together
            /// in RefToken.
            /// </summary>
            private readonly Dictionary<Token, int> Indices = new();

            public List<Token> Tokens { get; init; } = new();

            /// <summary>
            /// Returns the existing index for an equal token, otherwise appends it and uses the new
            /// count, e.g. an empty list gives index 1 and the next new token 2.
            /// </summary>
            public int RefToken(Token token)
            {
                if (Indices.TryGetValue(token, out int index)) return index;
                Tokens.Add(token);
                index = Tokens.Count;
                Indices.Add(token, index);
                return index;
            }

            /// <summary>
            /// An insert and a delete of the same sheet both become equal WorkbookTokens and
            /// therefore share one index.
            /// </summary>
            public int InsDel(WorkbookEvent evt) => RefToken(ToToken(evt));

            public int InsDel(WorksheetId sheetId, WorksheetEvent evt) => RefToken(ToToken(sheetId, evt));

            public int InsDel(string content) => RefToken(new TextToken(content));

            private static WorkbookToken ToToken(WorkbookEvent evt) => evt switch
            {
                WorkbookEvent.InsertSheet insert => new WorkbookToken(insert.Id),
                WorkbookEvent.DeleteSheet delete => new WorkbookToken(delete.Id),
                WorkbookEvent.RenameSheet rename => new RenameToken(rename.Id),
                _ => throw new ArgumentOutOfRangeException(
                    nameof(evt), evt, "Encountered unexpected event type."
                )
            };

            private static ContentToken ToToken(WorksheetId sheetId, WorksheetEvent evt) => evt switch
            {
                WorksheetEvent.InsertSpan insert =>
                    new ContentToken(sheetId, insert.Span),
                WorksheetEvent.DeleteSpan delete =>
                    new ContentToken(sheetId, delete.Span),
                WorksheetEvent.ModifyData data =>
                    new ContentToken(sheetId, data.Range),
                WorksheetEvent.ModifyFormula formula =>
                    new FormulaToken(sheetId, formula.Range),
                _ => throw new ArgumentOutOfRangeException(
                    nameof(evt), evt, "Encountered unexpected event type."
                )
            };

            /// <summary>
            /// A matched piece of text has only a Modified reference; Original stays unset.
            /// </summary>
            public PrimitiveEditDto Match(string content) => new(
                PrimitiveEditKind.InlineSubMatch, new TokenRefDto
                {
                    Modified = RefToken(new TextToken(content)).IntToStr()
                }
            );

            /// <summary>
            /// Null or empty sides are not interned, so they add no tokens and leave their
            /// reference null.
            /// </summary>
            public PrimitiveEditDto DelIns(string? original, string? modified)
            {
                var originalIndex = original.IsNullOrEmpty()
                    ? null
                    : InsDel(original).IntToStr();
                var modifiedIndex = modified.IsNullOrEmpty()
                    ? null
                    : InsDel(modified).IntToStr();

                // Example: ("A1", null) gives Deletion with only Original set, (null, "B2") gives
                // Insertion, and both present gives Replacement; two empty sides throw.
                var kind = (originalIndex, modifiedIndex) switch
                {
                    ({ }, null) => PrimitiveEditKind.Deletion,
                    (null, { }) => PrimitiveEditKind.Insertion,
                    ({ }, { }) => PrimitiveEditKind.Replacement,
                    (null, null) => throw new InvalidOperationException(
                        "Attempted to serialize DelIns with both sides empty."
                    )
                };
                var content = new TokenRefDto
                {
                    Original = originalIndex,
                    Modified = modifiedIndex
                };
                return new(kind, content);
            }
        }

        /// <summary>
        /// Hands out names numbered from 1 per prefix, with a separate counter for each prefix.
        /// </summary>
        internal sealed class TokenRefNamer
        {
            private readonly Dictionary<string, int> NumsByPrefix = new();

            public string NameFor(string prefix)
            {
                if (!NumsByPrefix.TryGetValue(prefix, out var num))
                {
                    num = 0;
                }
                // First call for "mod" stores 1 and returns "mod1"; the next returns "mod2", while
                // "ins" still starts at "ins1".
                NumsByPrefix[prefix] = ++num;
                return prefix + num.ToString(CultureInfo.InvariantCulture);
            }
        }

        public static ChangeListDto ToDto(
            this EventRegistry changeList,
            ExcelRedlineMarkupSettings settings
        )
        {
            var tokens = new TokenDiffRenderer();
            // ToOperations is a lazy iterator that interns tokens as it runs, so it must be
            // materialized here before the token list is read.
            var operations = changeList.ToOperations(tokens).ToList();
            var formulas = changeList.SheetEvents
                .SelectMany(kv => kv.Key.ToFormulas(kv.Value, tokens, settings))
                .ToList();
            // Uses the index-passing Select overload and stays lazy until the initializer below
            // calls ToList, by which time both passes have added their tokens.
            var tokenDtos = tokens.Tokens.Select(RenderedToken);

            return new()
            {
                DocumentTokens = tokenDtos.ToList(),
                Operations = operations,
                Formulas = formulas.ToList(),
                InlineMarkupScheme = settings.ToDto()
            };
        }

        /// <summary>
        /// Non-text tokens carry no text, so this yields null for them.
        /// </summary>
        private static string? TokenText(Token token) =>
            (token as TextToken)?.Text;

        private static IEnumerable<OperationDto> ToOperations(
            this EventRegistry e, TokenDiffRenderer tokens
        )
        {
            // One namer spans both loops, so sheet-level names continue the numbering begun by
            // workbook events, e.g. a sheet insert after two workbook inserts becomes "ins3".
            var names = new TokenRefNamer();
            foreach (var evt in e.BookEvents)
            {
                // A rename gets a RenameToken reference plus the edit list that
                // ContentDiffRenderer builds from the old and new sheet names; insertions and
                // deletions carry no content.
                yield return evt switch
                {
                    WorkbookEvent.InsertSheet insert => OperationKind.Insertion.ToOperationDto(
                        names.NameFor("ins"), tokens.InsDel(insert)
                    ),
                    WorkbookEvent.DeleteSheet delete => OperationKind.Deletion.ToOperationDto(
                        names.NameFor("del"), tokens.InsDel(delete)
                    ),
                    WorkbookEvent.RenameSheet rename => OperationKind.SheetLabelModification.ToOperationDto(
                        names.NameFor("mod"),
                        tokens.InsDel(rename), ContentDiffRenderer.ToEditDto(
                            tokens, rename.Original, rename.Modified
                        ).ToReadOnlyCollection()
                    ),
                    _ => throw new ArgumentOutOfRangeException(
                        "evt", evt, "Attempted to serialize unexpected event."
                    )
                };
            }

            foreach (var (sheetId, changes) in e.SheetEvents)
            {
                foreach (var evt in changes.Events)
                {
                    // Only formula modifications carry edits, taken from the formula details
                    // stored in the registry; plain data modifications reference just their
                    // region.
                    yield return evt switch
                    {
                        WorksheetEvent.InsertSpan insert => OperationKind.Insertion.ToOperationDto(
                            names.NameFor("ins"), tokens.InsDel(sheetId, insert)
                        ),
                        WorksheetEvent.DeleteSpan delete => OperationKind.Deletion.ToOperationDto(
                            names.NameFor("del"), tokens.InsDel(sheetId, delete)
                        ),
                        WorksheetEvent.ModifyData data => OperationKind.Modification.ToOperationDto(
                            names.NameFor("mod"), tokens.InsDel(sheetId, data)
                        ),
                        WorksheetEvent.ModifyFormula formula => OperationKind.FormulaModification.ToOperationDto(
                            names.NameFor("mod"),
                            tokens.InsDel(sheetId, formula), e.ToEdits(tokens, sheetId, formula)
                        ),
                        _ => throw new ArgumentOutOfRangeException(
                            "evt", evt, "Attempted to serialize unexpected event."
                        )
                    };
                }
            }
        }

        /// <summary>
        /// The token index is written with the invariant culture; content stays null when not
        /// supplied.
        /// </summary>
        private static OperationDto ToOperationDto(
            this OperationKind kind, string name, int tokenRef,
            IReadOnlyList<PrimitiveEditDto>? content = null
        ) =>
            new(name, kind, tokenRef.ToString(CultureInfo.InvariantCulture))
            {
                Content = content
            };

        private static List<PrimitiveEditDto> ToEdits(
            this EventRegistry e, TokenDiffRenderer tokens, WorksheetId sheetId,
            WorksheetEvent.ModifyFormula modFormula
        )
        {
            // Formula details are looked up by the From cell of the event's range in that sheet's
            // registry.
            var details = e.SheetEvents[sheetId].Formulas[modFormula.Range.From];
            return ContentDiffRenderer.ToEditDto(
                tokens, details.Original, details.Modified
            ).ToList();
        }

        private static IEnumerable<FormulaDto> ToFormulas(
            this WorksheetId sheetId, WorksheetEventRegistry e,
            TokenDiffRenderer tokens, ExcelRedlineMarkupSettings settings
        )
        {
            // Each stored formula yields a FormulaDto addressed to its single cell; its diff goes
            // through the same tokens, so equal text already seen in ToOperations reuses its
            // existing index.
            foreach (var (reference, details) in e.Formulas)
            {
                var scope = sheetId.ToCellRef(RegionKind.Cell, reference);
                var content = ContentDiffRenderer.ToEditDto(
                    tokens, details.Original, details.Modified
                ).ToReadOnlyCollection();
                yield return new(scope, content);
            }
        }

        /// <summary>
        /// The index from Select is 0-based, so adding 1 makes the TokenDto id match the 1-based
        /// index RefToken gave out.
        /// </summary>
        private static TokenDto RenderedToken(this Token token, int index)
        {
            // RenameToken must come before WorkbookToken because it is a subtype and would
            // otherwise match that arm; FormulaToken has no arm of its own and renders through the
            // ContentToken arm.
            var (kind, address) = token switch
            {
                TextToken => (TokenKind.TextMeta, null),
                RenameToken rename =>
                    rename.SheetId.RegionFor(TokenKind.WorksheetLabel),
                WorkbookToken book => book.SheetId.RegionFor(),
                ContentToken content => content.SheetId.AddressFor(content.Scope),
                _ => throw new ArgumentOutOfRangeException(
                    "token", token, "Unexpected token"
                )
            };

            return new TokenDto((index + 1).IntToStr(), kind)
            {
                Address = address,
                Text = TokenText(token)
            };
        }

        /// <summary>
        /// Addresses a whole sheet; the kind defaults to Worksheet unless a caller such as the
        /// rename case supplies WorksheetLabel.
        /// </summary>
        private static (TokenKind, RegionDto) RegionFor(
            this WorksheetId id, TokenKind? kind = null
        ) => (kind ?? TokenKind.Worksheet, new(id.Id, RegionKind.Worksheet));

        /// <summary>
        /// Two parallel switches pick the token kind and the region, and their arm order must stay
        /// in step. Example: a ColSpan of size 1 from column 3 gives ElasticColumn with a Column
        /// region of Index 3, while a larger ColSpan gives ElasticVectorRange with a ColumnRange
        /// region whose Start and End are Column regions. A 1x1 Range is treated exactly like a
        /// CellRef.
        /// </summary>
        private static (TokenKind Kind, RegionDto Scope) AddressFor(
            this WorksheetId id, EditScope scope
        ) => (
            scope switch
            {
                // First we have the special cases
                EditScope.ColSpan { Size: 1 } => TokenKind.ElasticColumn,
                EditScope.RowSpan { Size: 1 } => TokenKind.ElasticRow,

                // Then the various composite regions
                EditScope.Span => TokenKind.ElasticVectorRange,

                EditScope.CellRef => TokenKind.ElasticCell,
                // Same as the cell check above - a single-cell range
                EditScope.Range { Width: 1, Height: 1 } => TokenKind.ElasticCell,
                EditScope.Range => TokenKind.ElasticCellRange,
                _ => throw new ArgumentOutOfRangeException(
                    "scope", scope, "Encountered unexpected edit scope."
                )
            },
            scope switch
            {
                EditScope.ColSpan { Size: 1 } col =>
                    id.ToCellRef(RegionKind.Column, col.From),
                EditScope.ColSpan col =>
                    id.ToCellSpan(RegionKind.ColumnRange, RegionKind.Column,
                                    col.From, col.End),
                EditScope.RowSpan { Size: 1 } row =>
                    id.ToCellRef(RegionKind.Row, row.From),
                EditScope.RowSpan row =>
                    id.ToCellSpan(RegionKind.RowRange, RegionKind.Row,
                                    row.From, row.End),
                EditScope.CellRef cell =>
                    id.ToCellRef(RegionKind.Cell, cell),
                EditScope.Range { Width: 1, Height: 1 } range =>
                    id.ToCellRef(RegionKind.Cell, range.From),
                EditScope.Range range =>
                    id.ToCellSpan(RegionKind.CellRange, RegionKind.Cell,
                                    range.From, range.End),
                _ => throw new ArgumentOutOfRangeException(
                    "scope", scope, "Encountered unexpected edit scope."
                )
            }
        );

        /// <summary>
        /// Builds a span over whole rows or columns, with Start and End as single-index regions of
        /// the atomic kind.
        /// </summary>
        private static RegionDto ToCellSpan(
            this WorksheetId id, RegionKind kind,
            RegionKind atomicKind, int from, int to
        ) => new(id.Id, kind)
        {
            Start = id.ToCellRef(atomicKind, from),
            End = id.ToCellRef(atomicKind, to),
        };

        /// <summary>
        /// Builds a cell range whose Start and End are regions holding both a column and a row
        /// index.
        /// </summary>
        private static RegionDto ToCellSpan(
            this WorksheetId id, RegionKind kind,
            RegionKind atomicKind,
            EditScope.CellRef from, EditScope.CellRef to
        ) => new(id.Id, kind)
        {
            Start = id.ToCellRef(atomicKind, from),
            End = id.ToCellRef(atomicKind, to),
        };

        /// <summary>
        /// Single row or column addresses set only Index.
        /// </summary>
        private static RegionDto ToCellRef(
            this WorksheetId id, RegionKind kind, int idx
        ) => new(id.Id, kind) { Index = idx };

        /// <summary>
        /// Cell addresses set both ColIndex and RowIndex from the cell reference.
        /// </summary>
        private static RegionDto ToCellRef(
            this WorksheetId id, RegionKind kind, EditScope.CellRef cell
        ) => new(id.Id, kind)
        {
            ColIndex = cell.Col,
            RowIndex = cell.Row
        };
    }
}
