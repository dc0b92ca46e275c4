/*
 * Compares two indivisible run-content elements of the same kind and returns one element for the
 * result. Images are not diffed: the right image is cloned, falling back to the left when right is
 * null. Sup and sub pairs go to one container comparer, built once from the given character
 * manager and options.
 */
namespace Lornetec.Html.Compare.Comparison.RunContent;

using Lornetec.Html.Compare.Utils;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;

internal class IndivisibleRunContentComparer
{
    private readonly RunContentContainerComparer containerComparer;

    public IndivisibleRunContentComparer(UniqueCharacterManager characterManager, HtmlCompareOptions? options = null)
    {
        this.containerComparer = new RunContentContainerComparer(characterManager, options);
    }

    public HtmlElement Compare(IIndivisibleRunContent left, IIndivisibleRunContent right)
    {
        // A pair of different kinds, such as an image against a sup, or any other type falls
        // through to the throw.
        return (left, right) switch {
            (HtmlImage x, HtmlImage y) => Compare(x, y),
            (HtmlSup x, HtmlSup y) => this.containerComparer.Compare(x, y),
            (HtmlSub x, HtmlSub y) => this.containerComparer.Compare(x, y),
            _ => throw new InvalidCaseException((left, right)),
        };
    }

    private static HtmlElement Compare(HtmlImage left, HtmlImage right)
    {
        HtmlImage source = (right ?? left).AssertNotNull();

        return source.Clone();
    }
}
