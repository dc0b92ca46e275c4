/*
 * Indexes one report's tokens by ID for each document context ("original", "modified", "inline"),
 * and indexes its move details by ID for the chosen comparison context. Operations are then
 * resolved to tokens. TokenIdsForContext turns an operation's token ID pair into root IDs.
 * GetNestedOperationTokensFlattened walks every descendant of those roots, while
 * FetchTextValueTokens keeps only tokens with values, up to a count limit. Moves resolve through
 * the parts of their move details rather than through their own token ID. All state is built in
 * the constructor and only read afterwards.
 */
using System;
using System.Collections.Generic;
using Lornetec.ComparisonData.Reporting.Model;

namespace Lornetec.ComparisonData.Reporting.Rows
{
	/// <summary>
	/// Per-document token lookups and operation → token resolution for one report.
	/// </summary>
	public sealed class TokenGraph
	{
		/// <summary>
		/// Token indexes this outer map directly, so any context name other than the three keys
		/// throws KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<string, Dictionary<string, ReportToken>> _tokensByDocumentContext;
		/// <summary>
		/// Holds details from one comparison context only. Details with a null or empty Id are
		/// skipped, and a later duplicate Id replaces the earlier one.
		/// </summary>
		private readonly Dictionary<string, ReportMoveOperationDetails> _moveDetailsById;

		public TokenGraph(ReportComparisonData data, string comparisonContext)
		{
			_tokensByDocumentContext = new Dictionary<string, Dictionary<string, ReportToken>>
			{
				["original"] = IndexById(data.DocumentTokens.Original),
				["modified"] = IndexById(data.DocumentTokens.Modified),
				["inline"] = IndexById(data.DocumentTokens.Inline),
			};

			_moveDetailsById = new Dictionary<string, ReportMoveOperationDetails>();
			// Any comparisonContext other than "inline" selects the side-by-side details.
			var moveDetails = comparisonContext == "inline"
				? data.MoveOperationDetails.Inline
				: data.MoveOperationDetails.SideBySide;

			foreach (var moveDetail in moveDetails)
			{
				if (!string.IsNullOrEmpty(moveDetail.Id))
				{
					_moveDetailsById[moveDetail.Id] = moveDetail;
				}
			}
		}

		public IReadOnlyDictionary<string, ReportMoveOperationDetails> MoveDetailsById => _moveDetailsById;

		/// <summary>
		/// Returns null when the operation has no MoveId or its MoveId is not indexed.
		/// </summary>
		public ReportMoveOperationDetails MoveDetails(ReportOperation op)
		{
			return op.MoveId != null && _moveDetailsById.TryGetValue(op.MoveId, out var details) ? details : null;
		}

		public static bool IsMove(ReportOperation op) =>
			op.Kind == "move-origin" || op.Kind == "move-destination";

		private static Dictionary<string, ReportToken> IndexById(List<ReportToken> tokens)
		{
			var dictionary = new Dictionary<string, ReportToken>();
			foreach (var token in tokens)
			{
				// If two tokens share an ID, the last one wins.
				dictionary[token.Id] = token;
			}

			return dictionary;
		}

		public ReportToken Token(string documentContext, string id)
		{
			return _tokensByDocumentContext[documentContext].TryGetValue(id, out var token) ? token : null;
		}

		/// <summary>
		/// For a move, the operation's own TokenId is ignored, and the tokens of each part are
		/// appended in part order. A move without details yields an empty list. Each part gets a
		/// fresh visited set, so a token shared by two parts appears twice.
		/// </summary>
		public List<ReportToken> GetNestedOperationTokensFlattened(
			ReportOperation operation,
			string documentContext)
		{
			var result = new List<ReportToken>();

			if (IsMove(operation))
			{
				var moveDetails = MoveDetails(operation);
				if (moveDetails != null)
				{
					foreach (var part in moveDetails.Parts)
					{
						AppendOperationTokensFlattened(part.TokenId, documentContext, result);
					}
				}

				return result;
			}

			AppendOperationTokensFlattened(operation.TokenId, documentContext, result);
			return result;
		}

		private void AppendOperationTokensFlattened(
			ReportTokenId tokenId,
			string documentContext,
			List<ReportToken> result)
		{
			var rootTokenIds = TokenIdsForContext(tokenId, documentContext);
			if (rootTokenIds.Count == 0)
			{
				return;
			}

			// Prevents a token from being repeated, or a cycle of child IDs from recursing
			// forever, within one operation's roots.
			var visited = new HashSet<string>();
			var flattenedTokenIds = new List<string>();
			// Collects in pre-order. For example, root A with children B and C, where B has child
			// D, gives A, B, D, C.
			CollectFlattenedTokenIds(rootTokenIds, documentContext, visited, flattenedTokenIds);

			foreach (var tokenIdValue in flattenedTokenIds)
			{
				var token = Token(documentContext, tokenIdValue);
				if (token != null)
				{
					result.Add(token);
				}
			}
		}

		/// <summary>
		/// For "inline", both IDs are returned, original first. Any other context yields one ID,
		/// taking Modified unless the context is "original".
		/// </summary>
		private static List<string> TokenIdsForContext(ReportTokenId tokenId, string documentContext)
		{
			var ids = new List<string>();
			if (tokenId == null)
			{
				return ids;
			}

			if (documentContext == "inline")
			{
				if (tokenId.Original != null)
				{
					ids.Add(tokenId.Original);
				}

				if (tokenId.Modified != null)
				{
					ids.Add(tokenId.Modified);
				}
			}
			else
			{
				var primaryId = documentContext == "original" ? tokenId.Original : tokenId.Modified;
				if (primaryId != null)
				{
					ids.Add(primaryId);
				}
			}

			return ids;
		}

		private void CollectFlattenedTokenIds(
			List<string> tokenIds,
			string documentContext,
			HashSet<string> visited,
			List<string> result)
		{
			foreach (var tokenId in tokenIds)
			{
				var token = Token(documentContext, tokenId);
				// A missing token is skipped together with its children, and so is an ID already
				// visited.
				if (token == null || !visited.Add(token.Id))
				{
					continue;
				}

				result.Add(token.Id);

				if (token.HasChildTokenIds)
				{
					CollectFlattenedTokenIds(token.ChildTokenIds, documentContext, visited, result);
				}
			}
		}

		/// <summary>
		/// documentContext only chooses which IDs of tokenId start the search, while
		/// tokenMapContext chooses the token map searched. The two can differ, so original IDs can
		/// be looked up among inline tokens. Unless expandChildren is set, only the root tokens are
		/// considered.
		/// </summary>
		public List<ReportToken> FetchTextValueTokens(
			ReportTokenId tokenId,
			string tokenMapContext,
			string documentContext,
			int limit,
			bool expandChildren = false)
		{
			var rootTokenIds = TokenIdsForContext(tokenId, documentContext);
			var result = new List<ReportToken>();
			if (rootTokenIds.Count == 0)
			{
				return result;
			}

			CollectTextTokensRecursive(rootTokenIds, tokenMapContext, limit, expandChildren,
				new HashSet<string>(), new HashSet<string>(), result);

			return result;
		}

		private void CollectTextTokensRecursive(
			List<string> tokenIds,
			string tokenMapContext,
			int limit,
			bool expandChildren,
			HashSet<string> addedIds,
			HashSet<string> expandedIds,
			List<ReportToken> result)
		{
			foreach (var tokenIdValue in tokenIds)
			{
				var token = Token(tokenMapContext, tokenIdValue);
				if (token == null)
				{
					continue;
				}

				// The check runs before each token. Returning only leaves the current recursion
				// level, but outer levels hit the same check on their next found token, so the
				// result never exceeds limit.
				if (addedIds.Count >= limit)
				{
					return;
				}

				// Only tokens with a value are added, yet a valueless token's children are still
				// expanded below.
				if (token.HasValue && addedIds.Add(token.Id))
				{
					result.Add(token);
				}

				if (expandChildren && token.HasChildTokenIds && !expandedIds.Contains(token.Id))
				{
					// Tracked apart from addedIds so that a valueless parent is still expanded
					// once.
					expandedIds.Add(token.Id);
					CollectTextTokensRecursive(token.ChildTokenIds, tokenMapContext, limit, expandChildren,
						addedIds, expandedIds, result);
				}
			}
		}

		/// <summary>
		/// Resolves the kind of an operation's primary token. A move resolves from its first part's
		/// first sub-operation; otherwise from the operation's own token. In the inline context both
		/// documents' token IDs are looked up among the inline tokens.
		/// </summary>
		public string GetPrimaryTokenKind(ReportOperation operation, string comparisonContext)
		{
			// A move whose details are missing, or have no parts or sub-operations, gets a null
			// tokenId, and the method then returns null.
			var tokenId = IsMove(operation)
				? MoveDetails(operation)?.Parts.Count > 0 && MoveDetails(operation).Parts[0].SubOperations.Count > 0
					? MoveDetails(operation).Parts[0].SubOperations[0].TokenId
					: null
				: operation.TokenId;

			var originalIds = new List<string>();
			var modifiedIds = new List<string>();

			if (tokenId?.Original != null)
			{
				originalIds.Add(tokenId.Original);
			}

			if (tokenId?.Modified != null)
			{
				modifiedIds.Add(tokenId.Modified);
			}

			if (comparisonContext == "inline")
			{
				var combinedIds = new List<string>(originalIds);
				combinedIds.AddRange(modifiedIds);
				// Returns the first inline token found with a non-empty kind, trying the original
				// ID before the modified one.
				return KindForTokens(combinedIds, "inline");
			}

			// In the side-by-side case, the original document's token kind is preferred, and the
			// modified one is the fallback.
			return KindForTokens(originalIds, "original") ?? KindForTokens(modifiedIds, "modified");
		}

		private string KindForTokens(List<string> tokenIds, string documentContext)
		{
			foreach (var tokenId in tokenIds)
			{
				var token = Token(documentContext, tokenId);
				if (token != null && !string.IsNullOrEmpty(token.Kind))
				{
					return token.Kind;
				}
			}

			return null;
		}
	}
}
