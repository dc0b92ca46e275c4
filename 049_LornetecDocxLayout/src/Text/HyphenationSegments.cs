/*
 * Two implicit-valued members: Every is 0 and the default, Leading is 1.
 */
namespace Lornetec.Docx.Layout.Text;

internal enum HyphenationSegments
{
    Every,
    Leading,
}
