namespace Lornetec.Interface
{
    /// <summary>
    /// An interface for controls that can be conditionally enabled.
    /// </summary>
    public interface IConditionalItem
    {
        /// <summary>
        /// Human readable information about the item.
        /// This is usually printed next to the UI element in a <see cref="Label"/> or 
        /// <see cref="TextBlock"/> type of container.
        /// </summary>
        string DisplayValue { get; }

        /// <summary>
        /// A flag that determines whether or not a controls is enabled.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Any information provided to format a tool tip for a control.
        /// </summary>
        string ToolTip { get; }
    }
}
