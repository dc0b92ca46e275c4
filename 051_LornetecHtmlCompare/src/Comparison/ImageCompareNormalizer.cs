/*
 * Removes inserted images and turns deleted images into unchanged ones across a compared document,
 * then tidies the paragraphs that held them. A first pass records each affected image's nearest
 * paragraph in one of two sets. A second pass drops paragraphs that lost an inserted image and now
 * hold only whitespace. It also marks as matched every revisable element of paragraphs whose
 * deleted images were their only real content.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Compare.Comparison
{
    /// <summary>
    /// Normalises image deletions and insertions, so as to minimise the notion of a block-level image insertion (which
    /// shouldn't really exist)
    /// </summary>
    internal static class ImageCompareNormalizer
    {
        public static void IgnoreImageChanges(HtmlDocument document)
        {
            var deletedParagraphs = new HashSet<HtmlParagraph>();
            var insertedParagraphs = new HashSet<HtmlParagraph>();
            // The descendants are copied to a list first because images are removed from the tree
            // inside the loop. Images with other change types are left alone.
            foreach (var image in document.Body.Descendants<HtmlImage>().ToList())
            {
                switch (image.ChangeType)
                {
                    // An inserted image is removed outright, and its paragraph goes into
                    // deletedParagraphs to be checked for emptiness afterwards.
                    case ChangeType.Insert:
                    case ChangeType.BlockInsert:
                        AddParent(deletedParagraphs, image);
                        image.Remove();

                        break;

                    // A deleted image stays in place but is marked as matched, so it no longer
                    // shows as a deletion.
                    case ChangeType.Delete:
                    case ChangeType.BlockDelete:
                        AddParent(insertedParagraphs, image);
                        image.SetMatched();
                        break;
                }
            }

            // Using sets means a paragraph holding several images is checked only once. The Parent
            // check skips paragraphs already detached from the tree.
            foreach (var deletedParagraph in deletedParagraphs)
            {
                if (deletedParagraph.Parent != null && ParagraphIsEmpty(deletedParagraph))
                {
                    deletedParagraph.Remove();
                }
            }

            foreach (var insertedParagraph in insertedParagraphs)
            {
                if (insertedParagraph.Parent != null && ParagraphHasOnlyImages(insertedParagraph))
                {
                    CollapseRevisableElements(insertedParagraph);
                }
            }
        }

        /// <summary>
        /// Images outside any paragraph are not tracked, though an inserted one is still removed.
        /// </summary>
        private static void AddParent(ISet<HtmlParagraph> nodes, HtmlImage image)
        {
            var parent = image.Ancestors<HtmlParagraph>().FirstOrDefault();
            if (parent != null)
            {
                nodes.Add(parent);
            }
        }

        private static bool ParagraphHasOnlyImages(HtmlParagraph paragraph)
        {
            if (paragraph == null)
            {
                return false;
            }

            // CheckImages returns false for hasImage whenever it meets other content. True
            // therefore means at least one image, with nothing but images, whitespace text and
            // containers of these.
            var (hasImage, _) = CheckImages(paragraph.Elements());

            return hasImage;
        }

        private static bool ParagraphIsEmpty(HtmlParagraph paragraph)
        {
            return paragraph.Elements().All(Check);
        }

        private static (bool hasImage, bool matchesElements) CheckImages(IEnumerable<HtmlElement> elements)
        {
            var hasImage = false;
            foreach (var element in elements)
            {
                switch (element)
                {
                    case HtmlImage:
                        hasImage = true;
                        break;

                    case HtmlTextElement textElement when IsWhitespace(textElement):
                        break;
                    
                    case HtmlContainer htmlContainer:
                        var (childHasImage, matchesElements) = CheckImages(htmlContainer.Elements());
                        if (!matchesElements)
                        {
                            return (false, false);
                        }
                        hasImage |= childHasImage;
                        break;

                    default:
                        return (false, false);
                }
            }
            return (hasImage, true);
        }

        /// <summary>
        /// Text counts as whitespace when it is blank or exactly the literal text "&amp;nbsp;";
        /// mixed text containing it does not.
        /// </summary>
        static bool IsWhitespace(HtmlElement element) => element is HtmlTextElement textElement &&
            (string.IsNullOrWhiteSpace(textElement.Value) || textElement.Value == "&nbsp;");
        

        /// <summary>
        /// Whitespace text passes, and a container passes when all its children do, so an empty
        /// container or paragraph passes. Any other element, an image included, fails.
        /// </summary>
        private static bool Check(HtmlElement element)
        {
            if (!IsWhitespace(element))
            {
                if (element is HtmlContainer htmlContainer)
                {
                    return htmlContainer.Elements().All(Check);


                }

                return false;
            }
        
            return true;
        }


        private static void CollapseRevisableElements(HtmlParagraph paragraph)
        {
            foreach (var element in paragraph.DescendantsAndSelf().OfType<IRevisable>())
            {
                element.SetMatched();
            }
        }
    }
}
