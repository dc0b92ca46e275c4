/*
 * Picks the header or footer that applies to a given page of a section. The page's position sets
 * the type: the first type if it is the section's first page and different-first-page is on,
 * otherwise the even or primary type when odd/even differ, otherwise the primary type. The content
 * is then looked up in that section and, failing that, in the sections before it.
 */
using Aw = Aspose.Words;

namespace Lornetec.Docx.Compare.TextOnly.Transform;

internal static class HeaderFooterResolver
{
    public static Aw::HeaderFooter? ResolvePageHeader(Aw::Section section, int pageIndex, int sectionStartPageIndex)
    {
        var headerFooterType = GetHeaderType(section, pageIndex, sectionStartPageIndex);

        return headerFooterType is { } type ? GetHeaderFooterContent(section, type) : null;
    }

    public static Aw::HeaderFooter? ResolvePageFooter(Aw::Section section, int pageIndex, int sectionStartPageIndex)
    {
        var headerFooterType = GetFooterType(section, pageIndex, sectionStartPageIndex);

        return headerFooterType is { } type ? GetHeaderFooterContent(section, type) : null;
    }

    private static Aw::HeaderFooterType? GetHeaderType(Aw::Section s, int pageIndex, int sectionStartPageIndex)
    {
        var pageSetup = s.PageSetup;
        var isFirstPageOfSection = pageIndex == sectionStartPageIndex;
        // Evenness comes from pageIndex as given. With odd/even on, 4 gives HeaderEven and 5 gives
        // HeaderPrimary, so the caller's index base decides which pages count as even.
        var isEvenPage = pageIndex % 2 == 0;

        // The first-page check wins. With both settings on, page 3 of a section starting at 3 gets
        // HeaderFirst.
        if (isFirstPageOfSection && pageSetup.DifferentFirstPageHeaderFooter)
            return Aw::HeaderFooterType.HeaderFirst;

        if (pageSetup.OddAndEvenPagesHeaderFooter)
            return isEvenPage ? Aw::HeaderFooterType.HeaderEven : Aw::HeaderFooterType.HeaderPrimary;

        return Aw::HeaderFooterType.HeaderPrimary;
    }

    private static Aw::HeaderFooterType? GetFooterType(Aw::Section s, int pageIndex, int sectionStartPageIndex)
    {
        var pageSetup = s.PageSetup;
        var isFirstPageOfSection = pageIndex == sectionStartPageIndex;
        var isEvenPage = pageIndex % 2 == 0;

        if (isFirstPageOfSection && pageSetup.DifferentFirstPageHeaderFooter)
            return Aw::HeaderFooterType.FooterFirst;

        if (pageSetup.OddAndEvenPagesHeaderFooter)
            return isEvenPage ? Aw::HeaderFooterType.FooterEven : Aw::HeaderFooterType.FooterPrimary;

        return Aw::HeaderFooterType.FooterPrimary;
    }

    private static Aw::HeaderFooter? GetHeaderFooterContent(Aw::Section s, Aw::HeaderFooterType type)
    {
        // This returns the nearest section, going backwards, that holds this type, or null if none
        // does.
        for (var currentSection = s; currentSection != null; currentSection = currentSection.PreviousSibling as Aw::Section)
        {
            var content = currentSection.HeadersFooters?[type];
            if (content != null)
                return content;
        }

        return null;
    }
}
