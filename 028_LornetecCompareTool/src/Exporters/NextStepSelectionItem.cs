/*
 * Label and value pair implementing INextStepSelectionItem; both start as empty strings, so
 * neither is null unless set.
 */
using ElraVan.WebHost;

namespace Lornetec.CompareTool.Exporters
{
    public class NextStepSelectionItem : INextStepSelectionItem
    {
        public NextStepSelectionItem()
        {
            Label = string.Empty;
            Value = string.Empty;
        }

        public string Label { get; set; }

        public string Value { get; set; }
    }
}
