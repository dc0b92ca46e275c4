/*
 * Classifies integer code points with four independent, stateless predicates, each built from
 * fixed inclusive ranges or a fixed set of values.
 */
namespace Lornetec.Docx.Layout.Engine;

internal static class EastAsianScript
{
	public static bool IsEastAsian(int cp)
	{
		// The result is true if cp lies in any listed inclusive range. Values between ranges, and
		// negative values, return false.
		if ((cp >= 4352 && cp <= 4607) || (cp >= 11904 && cp <= 12031) || (cp >= 12032 && cp <= 12255) || (cp >= 12288 && cp <= 12351) || (cp >= 12352 && cp <= 12447) || (cp >= 12448 && cp <= 12543) || (cp >= 12544 && cp <= 12591) || (cp >= 12592 && cp <= 12687) || (cp >= 12736 && cp <= 12783) || (cp >= 12784 && cp <= 12799) || (cp >= 12800 && cp <= 13055) || (cp >= 13056 && cp <= 13311) || (cp >= 13312 && cp <= 19903) || (cp >= 19968 && cp <= 40959) || (cp >= 40960 && cp <= 42191) || (cp >= 43360 && cp <= 43391) || (cp >= 44032 && cp <= 55295) || (cp >= 63744 && cp <= 64255) || (cp >= 65072 && cp <= 65103) || (cp >= 65280 && cp <= 65519) || (cp >= 110592 && cp <= 110959) || (cp >= 131072 && cp <= 195103) || (cp >= 196608 && cp <= 201551))
		{
			return true;
		}
		return false;
	}

	public static bool IsStrongLatin(int cp)
	{
		// The first condition holds only when cp is outside every range of the first group. Inside
		// one of those ranges, the values 215 and 247 are treated as outside. Such values still
		// return true if they fall in the final range.
		if ((cp < 97 || cp > 122) && (cp < 65 || cp > 90) && (cp < 192 || cp == 215 || cp == 247 || cp > 591) && (cp < 7680 || cp > 7935))
		{
			return cp >= 592 && cp <= 687;
		}
		return true;
	}

	public static bool IsNonStarter(int cp)
	{
		// Only the listed values return true. Every other value, including negative ones, falls to
		// false.
		switch (cp)
		{
		case 33:
		case 41:
		case 44:
		case 46:
		case 58:
		case 59:
		case 63:
		case 93:
		case 125:
		case 12289:
		case 12290:
		case 12293:
		case 12297:
		case 12299:
		case 12301:
		case 12303:
		case 12305:
		case 12309:
		case 12539:
		case 65281:
		case 65289:
		case 65292:
		case 65294:
		case 65306:
		case 65307:
		case 65311:
		case 65341:
		case 65373:
			return true;
		default:
			return false;
		}
	}

	public static bool IsNonEnder(int cp)
	{
		// As with IsNonStarter, this is an exact-match set with no ranges, and any unlisted value
		// returns false.
		switch (cp)
		{
		case 40:
		case 91:
		case 123:
		case 12296:
		case 12298:
		case 12300:
		case 12302:
		case 12304:
		case 12308:
		case 65288:
		case 65339:
		case 65371:
			return true;
		default:
			return false;
		}
	}
}
