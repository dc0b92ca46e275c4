/*
 * Settable record implementing INextStepVisibilityCondition: a condition kind plus the item id and
 * value it checks.
 */
using ElraVan.WebHost;

namespace Lornetec.CompareTool.Exporters
{
    public class NextStepVisibilityCondition : INextStepVisibilityCondition
    {
        public ENextStepVisibilityConditionKind Kind { get; set; }

        public string ItemId { get; set; }

        public string ItemValue { get; set; }
    }
}
