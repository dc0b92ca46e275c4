/*
 * Describes an item with display text, an enabled flag and tooltip text.
 */
namespace Lornetec.WPF.Xaml
{
    public interface IConditionalItem
    {
        string DisplayValue { get; }
        bool IsEnabled { get; }
        string ToolTip { get; }
    }
}
