/*
 * Option enums; DivHandling chooses how DivConverter keeps, drops or marks div wrappers.
 */
namespace Lornetec.Html.Model
{
    public enum LayoutOptimisation
    {
        Word,
        Browser
    }
}

namespace Lornetec.Html.Model.Processing
{
    public enum DivHandling
    {
        Maintain,
        ConvertOrRemove,
        ConvertOrPreserve
    }
}
