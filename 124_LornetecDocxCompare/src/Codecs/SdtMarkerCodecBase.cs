/*
 * Gives tag-marker codecs a hash built from where the element sits in the tree, not from its own
 * content.
 */
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Xml;
using System.Linq;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Compare.Codecs
{
    internal class SdtMarkerCodecBase : BasicTagCodec
    {
        protected SdtMarkerCodecBase(
            SpecialCharacterManager characterManager,
            XName name
        ) : base(characterManager, name)
        {
        }

        protected override string GetTagHash(IReadOnlyXElement element)
        {
            // Joins the local names of the ancestors, in the order Ancestors() yields them, with
            // underscores. Example: ancestors p, txbxContent, body give "p", because the walk
            // stops at the first txbxContent.
            return string.Join(
                "_",
                element
                    .Ancestors()
                    .TakeWhile(
                        a =>
                            a.Name != W.txbxContent
                    ) // Do not include ancestors outside text boxes.
                    .Select(a => a.Name.LocalName)
            );
        }
    }
}
