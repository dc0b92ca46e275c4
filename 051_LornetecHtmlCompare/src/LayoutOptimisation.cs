/*
 * Names the layout targets: a task pane and two email-body variants.
 */
using Lornetec.Html.Model;

namespace Lornetec.Html.Compare;

public enum LayoutOptimisation
{
    TaskPane,
    EmailBodyClassic,
    EmailBodyNew
}
