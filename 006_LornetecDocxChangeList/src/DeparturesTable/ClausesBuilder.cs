using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lornetec.Docx.ChangeList.Models;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.Docx.ChangeList.DeparturesTable
{
	internal class ClausesBuilder
	{
		private static readonly ILog loggerData = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static ClausesData Build(ComparisonData comparisonData)
		{
			loggerData.Info("Building ClausesData");

			var documentTokensContainer = comparisonData.TokensByPart.MainDocTokens;
			var sectionsResolver = new SectionsResolver(comparisonData.ParagraphNumberings, documentTokensContainer);

			var clauseModels = GetClausesLine(documentTokensContainer, sectionsResolver).ToList();

			return new ClausesData
			{
				Clauses = clauseModels,
			};
		}

		private static IEnumerable<ClauseInfo> GetClausesLine(
			RootToken documentTokensContainer,
			SectionsResolver sectionsResolver)
		{
			// Resolved paragraphs as a collection of MainDocTokens
			var resolvedParagraphs = GetResolvedOrderedNodeTokens(documentTokensContainer);

			// Initialize some variable for the reference generator:
			// `currentSection` - Keep track for the current section header in the document.
			// `clauseIndex` - Keep a current index for each clause.
			// `clauseInfoBySectionId` - Keep a reference for clause in `ClausesData` by section id
			int clauseIndex = 0;
			ClauseSectionInfo currentSection = null;
			var clauseInfoBySectionId = new Dictionary<int, ClauseInfo>();

			foreach (var p in resolvedParagraphs)
			{
				// Resolve correct reference for the current paragraph
				var setSectionInfo = sectionsResolver.ResolveClauseSectionInfo(
					p,
					currentSection);

				var clauseSection = setSectionInfo.Item1;
				currentSection = setSectionInfo.Item2;
				var endSection = setSectionInfo.Item3;

				// When the resolver reports a section end, that section becomes the current one
				// for the next paragraph and takes the place of Item2.
				currentSection = endSection ?? currentSection;

				// The parent is only found when its section was recorded earlier in the loop. A
				// section that has not ended yet gives a null parent id.
				var parentClauseInfo = clauseSection != null ? clauseInfoBySectionId.GetValueOrDefault(clauseSection.Id) : null;

				// Unlike the filter above, this test also accepts text made only of whitespace.
				var isSectionTitle = p.ChildTokens.Any(t => t is TextToken tt && !tt.Text.IsNullOrEmpty());
				var isEndSection = endSection != null;
				var isMainSection = endSection?.IsMainSection == true;

				var clauseType = ClauseType.Unverified;

				if (isSectionTitle) clauseType |= ClauseType.SectionTitle;
				if (isEndSection) clauseType |= ClauseType.EndSection;
				if (isMainSection) clauseType |= ClauseType.MainSectionClause;

				// Create clause model
				clauseIndex++;
				var clauseModel = CreateClause(clauseIndex, p, parentClauseInfo?.Id, clauseType);

				// If we enter a new section we keep it for references
				if (endSection != null)
				{
					// A later paragraph with the same section id replaces the earlier entry, so
					// children point to the most recent clause for that section.
					clauseInfoBySectionId[endSection.Id] = clauseModel;
				}

				yield return clauseModel;
			}
		}

		// In Word a paragraph is not always a single top level node in the document tree (e.g. `ParagraphToken`). 
		// A paragraph can sometimes live inside a Table of Contents or a Field.
		//
		// To get the paragraphs in reading order we resolve all `ParagraphToken`s which are children of a `TableOfContentsToken` or `FieldToken`.
		// 
		// This method returns something like this:
		// Root
		// |------------------------------------------------
		// | Table of content
		// | |------------------------------------
		// | | ParagraphToken
		// | |------------------------------------
		// | | ParagraphToken
		// |-------------------------------------------------
		// | FieldToken  
		// |  |----------------------------------- 
		// |  | TextToken
		// |  |-----------------------------------
		// |  | ParagraphToken
		// |  |-----------------------------------
		// |  | ParagraphToken 
		// |---------------------------------------
		private static IReadOnlyList<ContainerToken> GetResolvedOrderedNodeTokens(RootToken documentTokensContainer)
		{
			var tokensById = documentTokensContainer.Descendants().ToDictionary(
				t => t.Id);

			var parentIndex = tokensById.ToDictionary(
				t => t.Key,
				t => tokensById.GetValueOrDefault(t.Value.ParentId));

			// Only paragraphs with visible text or numbering are kept, so blank paragraphs never
			// become clauses.
			var paragraphs = documentTokensContainer.DescendantsAndSelf(TokenType.TableOfContents, TokenType.Field)
				.OfType<ParagraphToken>()
				.Where(p => p.ChildTokens.Any(t => t is TextToken tt && !string.IsNullOrWhiteSpace(tt.Text) || t is NumberingToken))
				.Cast<ContainerToken>();

			// Sorting uses the string form of each id, so the final order is the order of
			// TokenId.ToString(), not the numeric order. Paragraphs merged per table row keep the
			// id of the row.
			return GetChildParagraphsWithCorrectSorting(
					GetParagraphsWithFieldText(paragraphs, parentIndex),
					parentIndex)
				.OrderBy(t => t.Id.ToString())
				.AsReadOnlyList();
		}

		private static IEnumerable<ContainerToken> GetParagraphsWithFieldText(
			IEnumerable<ContainerToken> paragraphs, Dictionary<TokenId, Token> parentIndex)
		{
			foreach (var p in paragraphs)
			{
				// Each FieldToken child is replaced by the text tokens inside it, so field results
				// count as the paragraph's text.
				yield return new ParagraphToken(
					p.Id,
					p.ParentId,
					p.ChildTokens
						.SelectMany(
							t => t is FieldToken ft
								? ft.Descendants().Where(d => d is TextToken)
								: t.ToEnumerable()
						).AsImmutableList()
				);
			}
		}

		private static IEnumerable<ContainerToken> GetChildParagraphsWithCorrectSorting(
			IEnumerable<ContainerToken> paragraphs, Dictionary<TokenId, Token> parentIndex)
		{
			// Only adjacent paragraphs that share a table row are grouped, so one row becomes one
			// clause. A row whose paragraphs are not next to each other gives more than one
			// clause.
			var list = paragraphs.GroupAdjacentBy(
					p => GetParentRowToken(p, parentIndex))
				.ToList();
			foreach (var p in list)
			{
				if (p.Key == null)
				{
					foreach (var t in p)
					{
						yield return t;
					}
				}
				else
				{
					yield return new ParagraphToken(
						p.Key.Id, 
						p.Key.ParentId,
						p.SelectMany(
							containerToken => containerToken.ChildTokens
						).AsImmutableList()
					);
				}
			}
		}

		private static Token GetParentRowToken(Token token, Dictionary<TokenId, Token> parentIndex)
		{
			var current = token;
			// Walks up through parentIndex until an ancestor is a TableRow. Null is returned when
			// the chain ends first, and the paragraph then stays its own clause.
			while ((current = parentIndex.GetValueOrDefault(current.Id)) != null)
			{
				if (current.Type == TokenType.TableRow)
				{
					return current;
				}
			}

			return null;
		}

		private static ClauseInfo CreateClause(int clauseIndex, ContainerToken clauseToken, int? parentIndex, ClauseType clauseType)
		{
			var clauseTokens = clauseToken.Descendants().ToList();
			// A clause counts as changed only when a revised token carries non-empty text or a
			// non-empty numbering value. Revisions that are only formatting do not mark it.
			var isChanged = clauseTokens.Any(
				c => c.Revision != null
				&&
					((c as TextToken)?.Text.IsNullOrEmpty() == false
						||
					(c as NumberingToken)?.Value.IsNullOrEmpty() == false)
				);

			var clauseText = clauseTokens.Select(t => t.Id.ToString()).ToList();

			var sectionTitle = new ClauseInfo(
				clauseIndex,
				parentIndex,
				isChanged,
				clauseType, 
				clauseText);
			return sectionTitle;
		}
	}
}
