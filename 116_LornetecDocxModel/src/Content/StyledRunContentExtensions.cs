using System;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;

namespace Lornetec.Docx.Model.Content;

/// <summary>
/// Helpers for changing the run properties of styled run content in place.
/// </summary>
public static class StyledRunContentExtensions
{
    /// <summary>
    /// Updates the style of the content by applying the provided update to the
    /// existing run properties. Returns the same content with the updated style.
    /// </summary>
    /// <param name="content">The styled run content to update</param>
    /// <param name="update">
    /// A function that receives the old run properties
    /// and returns an updated <see cref="RunProperties" /> instance with the applied
    /// changes.
    /// </param>
    /// <typeparam name="T">
    /// Type of the run content, implementing <see cref="IStyledRunContent" />
    /// </typeparam>
    /// <returns>The same content instance, with the updated style.</returns>
    public static T UpdateStyle<T>(this T content, Func<RunProperties, RunProperties> update)
        where T : IStyledRunContent
    {
        // The object is changed in place. The `with` expression creates a new style record that
        // keeps every other member and replaces only Properties.
        content.Style = content.Style with { Properties = update(content.Style.Properties) };
        return content;
    }
}
