using Lornetec.Html.Compare.Utility.DocumentComparison.Default;
using Lornetec.Html.Model;

namespace Lornetec.Html.Compare;

/// <summary>
/// Target surface whose layout the output is tuned for.
/// </summary>
public enum LayoutOptimisation
{
    TaskPane,
    EmailBodyClassic,
    EmailBodyNew
}
