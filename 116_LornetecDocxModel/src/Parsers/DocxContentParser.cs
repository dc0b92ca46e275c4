/*
 * Turns WordprocessingML, Office Math and markup-compatibility elements into IDocxContent by
 * looking up each element's name in a table of specialised parsers. Most child parsers receive
 * this instance and call back into Parse for nested elements, so the whole tree is walked by
 * recursion through one dispatcher. Several parsers also share one ParseState object, which
 * carries information between elements parsed at different levels. Elements with no registered
 * parser are wrapped as unhandled content, except proofing-error marks, which produce nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers.Math;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
namespace Lornetec.Docx.Model.Parsers
{
	internal partial class DocxContentParser : IParser
	{
		/// <summary>
		/// One ParseState shared by every stateful child parser this instance creates, so it lives
		/// as long as the dispatcher and is not reset between calls.
		/// </summary>
		private readonly ParseState _sharedState;
		/// <summary>
		/// Element name to parser. Several names share one parser instance, so any state that
		/// instance keeps is common to all of its names.
		/// </summary>
		private readonly Dictionary<XName, IParser> _parsers;
		private static readonly HashSet<XName> ProofMarkContents;
		public DocxContentParser()
		{
			// Created before the parser table because several child parsers take it in their
			// constructors. Those constructors also receive this while _parsers is still null, so
			// a call back into Parse from inside one of them would fail.
			_sharedState = new ParseState();
			NoOpParser val2 = new NoOpParser();
			TextParser textParser = new TextParser();
			ContentRevisionParser parser = new ContentRevisionParser(this, _sharedState);
			MoveRangeParser parser2 = new MoveRangeParser(_sharedState);
			MathArgumentParser mathArgumentParser = new MathArgumentParser(this);
			MathElementParser mathElementParser = new MathElementParser(this, _sharedState);
			ReadingDirParser readingDirParser = new ReadingDirParser(this);
			// A collection initializer calls Add, so registering the same name twice would throw
			// here and make the whole parser unconstructible.
			_parsers = new Dictionary<XName, IParser>
			{
				{
					XNames.W.document,
					new DocumentParser(this)
				},
				{
					XNames.W.body,
					new BodyParser(this)
				},
				{
					XNames.W.p,
					new ParagraphParser(this, _sharedState)
				},
				{
					XNames.W.r,
					new RunParser(this, _sharedState)
				},
				{
					XNames.W.t,
					textParser
				},
				{
					XNames.W.delText,
					textParser
				},
				{
					XNames.W.cr,
					textParser
				},
				{
					XNames.W.tab,
					textParser
				},
				{
					XNames.W.softHyphen,
					textParser
				},
				{
					XNames.W.noBreakHyphen,
					textParser
				},
				{
					XNames.W.br,
					new BreakParser()
				},
				{
					XNames.W.sym,
					new SymbolParser()
				},
				{
					XNames.W.ptab,
					new PTabParser()
				},
				{
					XNames.W.fldChar,
					new FldCharParser()
				},
				{
					XNames.W.instrText,
					new InstrTextParser()
				},
				{
					XNames.W.fldSimple,
					new FldSimpleParser(this)
				},
				{
					XNames.W.delInstrText,
					new InstrTextParser()
				},
				{
					XNames.W.tbl,
					new TableParser(this)
				},
				{
					XNames.W.tr,
					new TableRowParser(this, _sharedState)
				},
				{
					XNames.W.tc,
					new TableCellParser(this, _sharedState)
				},
				{
					XNames.W.drawing,
					new DrawingParser(this)
				},
				{
					XNames.W.@object,
					new ObjectParser()
				},
				{
					XNames.W.pict,
					new PictParser(this)
				},
				{
					XNames.W.hyperlink,
					new HyperlinkParser(this)
				},
				{
					XNames.W.bookmarkStart,
					new BookmarkParser()
				},
				{
					XNames.W.bookmarkEnd,
					new BookmarkParser()
				},
				{
					XNames.W.commentRangeStart,
					new CommentRangeStartParser()
				},
				{
					XNames.W.commentRangeEnd,
					new CommentRangeEndParser()
				},
				{
					XNames.W.commentReference,
					new CommentReferenceParser()
				},
				{
					XNames.W.sdt,
					new SdtParser(this)
				},
				{
					XNames.W.txbxContent,
					new TextBoxContentParser(this)
				},
				{
					XNames.W.hdr,
					new HeaderParser(this)
				},
				{
					XNames.W.ftr,
					new FooterParser(this)
				},
				{
					XNames.W.footnote,
					new FootnoteParser(this)
				},
				{
					XNames.W.footnotes,
					new FootnotesParser(this)
				},
				{
					XNames.W.footnoteReference,
					new FootnoteReferenceParser()
				},
				{
					XNames.W.endnote,
					new EndnoteParser(this)
				},
				{
					XNames.W.endnotes,
					new EndnotesParser(this)
				},
				{
					XNames.W.endnoteReference,
					new EndnoteReferenceParser()
				},
				{
					XNames.W.smartTag,
					new SmartTagParser(this)
				},
				{
					XNames.W.del,
					parser
				},
				{
					XNames.W.ins,
					parser
				},
				{
					XNames.W.moveFrom,
					parser
				},
				{
					XNames.W.moveTo,
					parser
				},
				{
					XNames.W.moveFromRangeStart,
					parser2
				},
				{
					XNames.W.moveFromRangeEnd,
					parser2
				},
				{
					XNames.W.moveToRangeStart,
					parser2
				},
				{
					XNames.W.moveToRangeEnd,
					parser2
				},
				{
					XNames.W.customXmlDelRangeStart,
					val2
				},
				{
					XNames.W.customXmlDelRangeEnd,
					val2
				},
				{
					XNames.W.customXmlInsRangeStart,
					val2
				},
				{
					XNames.W.customXmlInsRangeEnd,
					val2
				},
				{
					XNames.W.dir,
					readingDirParser
				},
				{
					XNames.W.bdo,
					readingDirParser
				},
				{
					XNames.MC.AlternateContent,
					new AlternateContentParser(this)
				},
				{
					XNames.MC.Choice,
					new AlternateContentChoiceParser(this)
				},
				{
					XNames.MC.Fallback,
					new AlternateContentFallbackParser(this)
				},
				{
					XNames.M.oMath,
					new OMathParser(this)
				},
				{
					XNames.M.oMathPara,
					new OMathParagraphParser(this)
				},
				{
					XNames.M.r,
					new MathRunParser(this, _sharedState)
				},
				{
					XNames.M.t,
					new MathTextParser()
				},
				{
					XNames.M.e,
					mathArgumentParser
				},
				{
					XNames.M.num,
					mathArgumentParser
				},
				{
					XNames.M.deg,
					mathArgumentParser
				},
				{
					XNames.M.den,
					mathArgumentParser
				},
				{
					XNames.M.lim,
					mathArgumentParser
				},
				{
					XNames.M.fName,
					mathArgumentParser
				},
				{
					XNames.M.sub,
					mathArgumentParser
				},
				{
					XNames.M.sup,
					mathArgumentParser
				},
				{
					XNames.M.acc,
					mathElementParser
				},
				{
					XNames.M.bar,
					mathElementParser
				},
				{
					XNames.M.box,
					mathElementParser
				},
				{
					XNames.M.borderBox,
					mathElementParser
				},
				{
					XNames.M.d,
					mathElementParser
				},
				{
					XNames.M.eqArr,
					mathElementParser
				},
				{
					XNames.M.f,
					mathElementParser
				},
				{
					XNames.M.func,
					mathElementParser
				},
				{
					XNames.M.groupChr,
					mathElementParser
				},
				{
					XNames.M.limLow,
					mathElementParser
				},
				{
					XNames.M.limUpp,
					mathElementParser
				},
				{
					XNames.M.mr,
					mathElementParser
				},
				{
					XNames.M.m,
					mathElementParser
				},
				{
					XNames.M.nary,
					mathElementParser
				},
				{
					XNames.M.phant,
					mathElementParser
				},
				{
					XNames.M.rad,
					mathElementParser
				},
				{
					XNames.M.sPre,
					mathElementParser
				},
				{
					XNames.M.sSub,
					mathElementParser
				},
				{
					XNames.M.sSubSup,
					mathElementParser
				},
				{
					XNames.M.sSup,
					mathElementParser
				}
			};
		}


		/// <summary>
		/// Looks up the element's own name only, not its ancestors. Whatever the chosen parser
		/// returns, including a lazy sequence, is handed back unchanged.
		/// </summary>
		public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
		{
			if (!_parsers.TryGetValue(element.Name, out IParser value))
			{
				return ParseUnhandled(element);
			}

			return value.Parse(element, part);
		}

		/// <summary>
		/// An iterator method, so no ancestor lookup or wrapping happens until the caller
		/// enumerates the result.
		/// </summary>
		private static IEnumerable<IDocxContent> ParseUnhandled(IReadOnlyXElement element)
		{
			if (ProofMarkContents.Contains(element.Name))
			{
				yield break;
			}

			// Takes the first ancestor that is a run, paragraph or text box content. For example,
			// an unknown element inside w:r inside w:p yields Run when the run comes first. With
			// no such ancestor the result is null.
			ContainerTypes? containerType = element.Ancestors().Select(GetContainerType).WhereNotNull().FirstOrDefault();
			// TextBox and null both fall to the default arm. An unknown element under
			// w:txbxContent therefore becomes block content, the same as one directly under the
			// body.
			IDocxContent content = containerType switch
			{
				ContainerTypes.Paragraph => new UnhandledParagraphContent(element),
				ContainerTypes.Run => new UnhandledRunContent(element),
				_ => new UnhandledBlockContent(element),
			};
			yield return content;
		}

		/// <summary>
		/// Returns null for every other name, which is what lets WhereNotNull skip ancestors that
		/// do not mark a container.
		/// </summary>
		private static ContainerTypes? GetContainerType(IReadOnlyXElement element)
		{
			if (element.Name == XNames.W.r)
			{
				return ContainerTypes.Run;
			}

			if (element.Name == XNames.W.p)
			{
				return ContainerTypes.Paragraph;
			}

			return (element.Name == XNames.W.txbxContent) ? ((ContainerTypes?)ContainerTypes.TextBox) : default;
		}
		static DocxContentParser()
		{
			// Only w:proofErr is listed. Its occurrences are dropped silently instead of becoming
			// unhandled content.
			ProofMarkContents = new HashSet<XName> { XNames.W.proofErr };
		}
	}
}
