// Stand-in for the VSTO runtime (Microsoft.Office.Tools.Ribbon, not served): the ribbon collection base
// the generated add-in code derives from.
namespace Microsoft.Office.Tools.Ribbon
{
    public interface RibbonFactory
    {
    }

    public class RibbonCollectionBase
    {
        protected RibbonCollectionBase(RibbonFactory factory)
        {
            Factory = factory;
        }

        protected RibbonFactory Factory { get; }
    }
}
