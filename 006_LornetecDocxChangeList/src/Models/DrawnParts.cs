/*
 * Works out which document parts are actually shown: the main body, the headers and footers that
 * sections use, and the footnotes and endnotes referenced from those. Of reads section properties
 * from the end-of-section tokens of the main document, uses Runners to get the header and footer
 * ids in effect, then scans those parts for note references. Contains then answers membership.
 */
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;

namespace Lornetec.Docx.ChangeList.Models;

internal sealed class DrawnParts
{
	private readonly HashSet<PartAnnotation> _parts;

	private DrawnParts( HashSet<PartAnnotation> parts )
	{
		_parts = parts;
	}

	public static DrawnParts Of( TokensByPart tokensByPart, bool evenAndOddHeaders )
	{
		var sections = tokensByPart.MainDocTokens
			.Descendants()
			.OfType<EndOfSectionToken>()
			.Select( t => t.Properties )
			.ToList();

		// The main part is always included, and the set removes the duplicate ids that Runners
		// yields for consecutive sections.
		var parts = new HashSet<PartAnnotation>(
				Runners( sections, evenAndOddHeaders, s => (s.DefaultHeaderId, s.FirstHeaderId, s.EvenHeaderId) )
					.Select( id => new PartAnnotation( PartType.Header, id.ToString() ) )
				.Concat(
					Runners( sections, evenAndOddHeaders, s => (s.DefaultFooterId, s.FirstFooterId, s.EvenFooterId) )
						.Select( id => new PartAnnotation( PartType.Footer, id.ToString() ) ) )
			)
			{ new PartAnnotation( PartType.Main, null ) };

		// ToList materialises the tokens before the loop, because the Where filter reads the same
		// set the loop adds to. Notes added here are not scanned in turn.
		foreach ( var token in tokensByPart.Parts()
			         .Where( p => parts.Contains( p.Annotation ) )
			         .SelectMany( p => p.Tokens.Descendants() )
			         .ToList() )
		{
			switch ( token )
			{
				case FootnoteReferenceToken footnoteRef:
					parts.Add( new PartAnnotation( PartType.Footnote, footnoteRef.FootnoteId.ToString() ) );
					break;

				case EndnoteReferenceToken endnoteRef:
					parts.Add( new PartAnnotation( PartType.Endnote, endnoteRef.EndnoteId.ToString() ) );
					break;
			}
		}

		return new DrawnParts( parts );
	}

	public bool Contains( PartAnnotation part ) => _parts.Contains( part );

	/// <summary>
	/// Yields the ids in effect for each section, carrying an id forward when a later section
	/// leaves it null; for example, if section one sets default H1 and section two sets none, H1 is
	/// yielded for both.
	/// </summary>
	private static IEnumerable<TId>
		Runners<TId>( IEnumerable<SectionProperties> sections, bool evenAndOddHeaders,
			Func<SectionProperties, (TId? Default, TId? First, TId? Even)> runners )
		where TId : class
	{
		TId? default_ = null;
		TId? first = null;
		TId? even = null;

		foreach ( var section in sections )
		{
			var (sectionDefault, sectionFirst, sectionEven) = runners( section );

			default_ = sectionDefault ?? default_;
			first = sectionFirst ?? first;
			even = sectionEven ?? even;

			if ( default_ is not null )
			{
				yield return default_;
			}

			// The first-page id counts only when the section's TitlePg is true, and the even id
			// only when even and odd headers are enabled.
			if ( first is not null && section.GetValueOrDefault<TitlePg>()?.Value == true )
			{
				yield return first;
			}

			if ( even is not null && evenAndOddHeaders )
			{
				yield return even;
			}
		}
	}
}
