/*
 * Maps raw operations to ComparisonOperations. CreateOperation dispatches on the raw type: the
 * four atomic kinds go through MapAtomicMarkOperation, replacement through
 * MapReplacementOperation, and moveFrom and moveTo through MapMoveOperation. Any other type yields
 * null, and a non-main part is attached as DocumentPartDetails. Every operation ID comes from the
 * OperationIdSession, keyed by kind plus token IDs or move name, and MoveBuilder uses
 * CreateMoveSubOperation for operations nested inside a moveTo.
 */
using System.Collections.Generic;
using Lornetec.ComparisonData.Converters.Docx;
using Lornetec.ComparisonData.Converters.Ideal;

namespace Operations
{
    internal static class OperationFactory
    {
        private static readonly HashSet<string> AtomicOperationTypes = new HashSet<string>
        {
            "match",
            "deletion",
            "insertion",
            "modification"
        };

        /// <summary>
        /// Only these two exact strings count; moveToDeletion and moveToInsertion, which appear
        /// only as sub-operations, do not.
        /// </summary>
        public static bool IsMoveType(string operationType)
        {
            return operationType == "moveFrom" || operationType == "moveTo";
        }

        /// <summary>
        /// Inline-token-based operations.
        /// </summary>
        private static ComparisonOperation MapAtomicMarkOperation(RawOperation operation, OperationIdSession ids)
        {
            // Each kind puts the raw TokenId on its own side: match on both, deletion on Original,
            // and insertion and modification on Modified. Marks are empty lists, on Modified for
            // deletion, on Original for insertion and on both sides for modification; match gets
            // none.
            var sourceTokenId = operation.TokenId;

            switch (operation.Type)
            {
                case "match":
                    return new ComparisonOperation
                    {
                        Id = ids.ForToken("match", sourceTokenId),
                        Kind = "match",
                        TokenId = new OperationTokenId
                        {
                            Original = sourceTokenId,
                            Modified = sourceTokenId
                        }
                    };

                case "modification":
                    return new ComparisonOperation
                    {
                        Id = ids.ForToken("modification", sourceTokenId),
                        Kind = "modification",
                        TokenId = new OperationTokenId
                        {
                            Modified = sourceTokenId
                        },
                        Marks = new OperationMarks
                        {
                            Original = new List<Mark>(),
                            Modified = new List<Mark>()
                        }
                    };

                case "deletion":
                    return new ComparisonOperation
                    {
                        Id = ids.ForToken("deletion", sourceTokenId),
                        Kind = "deletion",
                        TokenId = new OperationTokenId
                        {
                            Original = sourceTokenId
                        },
                        Marks = new OperationMarks
                        {
                            Modified = new List<Mark>()
                        }
                    };

                case "insertion":
                    return new ComparisonOperation
                    {
                        Id = ids.ForToken("insertion", sourceTokenId),
                        Kind = "insertion",
                        TokenId = new OperationTokenId
                        {
                            Modified = sourceTokenId
                        },
                        Marks = new OperationMarks
                        {
                            Original = new List<Mark>()
                        }
                    };

                default:
                    return null;
            }
        }

        /// <summary>
        /// Ops that live inside a moveTo's subOperations.
        /// </summary>
        public static ComparisonOperation CreateMoveSubOperation(RawOperation operation, OperationIdSession ids)
        {
            // A nested moveTo becomes an inline-sub-match holding only the Modified token.
            // moveToDeletion and moveToInsertion are built like top-level deletions and
            // insertions, with the same ID kinds. Other types return null.
            var sourceTokenId = operation.TokenId;

            switch (operation.Type)
            {
                case "moveTo":
                    return new ComparisonOperation
                    {
                        Id = ids.ForToken("inline-sub-match", sourceTokenId),
                        Kind = "inline-sub-match",
                        TokenId = new OperationTokenId
                        {
                            Modified = sourceTokenId
                        }
                    };

                case "moveToDeletion":
                    return new ComparisonOperation
                    {
                        Id = ids.ForToken("deletion", sourceTokenId),
                        Kind = "deletion",
                        TokenId = new OperationTokenId
                        {
                            Original = sourceTokenId
                        },
                        Marks = new OperationMarks
                        {
                            Modified = new List<Mark>()
                        }
                    };

                case "moveToInsertion":
                    return new ComparisonOperation
                    {
                        Id = ids.ForToken("insertion", sourceTokenId),
                        Kind = "insertion",
                        TokenId = new OperationTokenId
                        {
                            Modified = sourceTokenId
                        },
                        Marks = new OperationMarks
                        {
                            Original = new List<Mark>()
                        }
                    };

                default:
                    return null;
            }
        }

        /// <summary>
        /// Holds two tokens in one operation: DeletionTokenId becomes the Original side and
        /// InsertionTokenId the Modified side, with empty mark lists on both. CreateOperation calls
        /// it only for type "replacement", so both the kind and the ID kind are "replacement"
        /// there.
        /// </summary>
        private static ComparisonOperation MapReplacementOperation(RawOperation operation, OperationIdSession ids)
        {
            return new ComparisonOperation
            {
                Id = ids.ForReplacement(
                    operation.Type ?? "replacement",
                    operation.DeletionTokenId,
                    operation.InsertionTokenId),
                Kind = operation.Type ?? "replacement",
                Marks = new OperationMarks
                {
                    Original = new List<Mark>(),
                    Modified = new List<Mark>()
                },
                TokenId = new OperationTokenId
                {
                    Original = operation.DeletionTokenId,
                    Modified = operation.InsertionTokenId
                }
            };
        }

        /// <summary>
        /// The result has no TokenId; DocxDataConverter reaches the moved content through MoveId,
        /// which must equal a MoveBuilder move name. With a null MoveName, MoveId stays null while
        /// MoveBuilder files the move under "undefined", so the converter treats the operation as
        /// not a move.
        /// </summary>
        private static ComparisonOperation MapMoveOperation(RawOperation operation, OperationIdSession ids)
        {
            // Any type other than moveFrom is treated as a destination; CreateOperation sends only
            // moveFrom and moveTo here.
            var valueType = operation.Type == "moveFrom" ? "move-origin" : "move-destination";
            return new ComparisonOperation
            {
                Id = ids.ForMove(valueType, operation.MoveName),
                Kind = valueType,
                MoveId = operation.MoveName
            };
        }

        /// <summary>
        /// The main part gets no details, so operations on it leave Part unset; a null PartType
        /// becomes an empty Kind.
        /// </summary>
        private static DocumentPartDetails CreatePartDetails(RawPart part)
        {
            if (part == null || part.PartType == "main")
            {
                return null;
            }

            return new DocumentPartDetails
            {
                Id = part.Id,
                Kind = part.PartType ?? string.Empty
            };
        }

        public static ComparisonOperation CreateOperation(RawOperationPartPair operationPartPair, OperationIdSession ids)
        {
            var operation = operationPartPair.Operation;
            // Part details are built before the type check, even for operations that end up null.
            var partDetails = CreatePartDetails(operationPartPair.Part);

            ComparisonOperation result;
            switch (operation.Type)
            {
                case "match":
                case "deletion":
                case "insertion":
                case "modification":
                    result = MapAtomicMarkOperation(operation, ids);
                    break;

                case "replacement":
                    result = MapReplacementOperation(operation, ids);
                    break;

                case "moveFrom":
                case "moveTo":
                    result = MapMoveOperation(operation, ids);
                    break;

                default:
                    result = null;
                    break;
            }

            // Unknown types stop here, and Convert skips null results.
            if (result == null)
            {
                return null;
            }

            if (partDetails != null)
            {
                result.Part = partDetails;
            }

            return result;
        }
    }
}
