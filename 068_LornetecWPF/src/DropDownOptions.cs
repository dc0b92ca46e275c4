using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.WPF;

/// <summary>
///     Represents an enum's value where the value has an associated display name and description.
/// </summary>
/// <param name="Value">the enum's value</param>
/// <param name="DisplayName">the display name</param>
/// <param name="ToolTip">the tooltip description</param>
/// <typeparam name="T">the enum's type</typeparam>
public record DropDownOption<T>(T Value, string DisplayName, string ToolTip = null) where T : System.Enum;

/// <summary>
///     Top-level class representing a combo-box in a window. This class can be used by the window to maintain a list of
///     options for the combo-box.
/// </summary>
/// <typeparam name="T">the enum type this combo-box represents.</typeparam>
public class DropDownOptions<T> : IEnumerable<DropDownOption<T>>, INotifyCollectionChanged where T : System.Enum
{
    /// <summary>
    /// Order here is the order shown in the drop-down.
    /// </summary>
    private readonly ObservableCollection<DropDownOption<T>> Options;

    public DropDownOptions()
    {
        Options = new ObservableCollection<DropDownOption<T>>();
    }

    /// <summary>
    /// The tuple overloads below build options the same way as calling Add on each item in
    /// sequence.
    /// </summary>
    public DropDownOptions(IEnumerable<DropDownOption<T>> items)
    {
        Options = new ObservableCollection<DropDownOption<T>>();
        items.ForEach(Add);
    }

    public DropDownOptions(IEnumerable<(T option, string name)> items)
    {
        Options = new ObservableCollection<DropDownOption<T>>();
        items.ForEach(Add);
    }

    public DropDownOptions(IEnumerable<(T option, string name, string toolTip)> items)
    {
        Options = new ObservableCollection<DropDownOption<T>>();
        items.ForEach(Add);
    }

    /// <summary>
    ///     Appends the option to the end of the list.
    /// </summary>
    public void Add(DropDownOption<T> option)
    {
        Options.Add(option);
    }

    /// <summary>
    ///     Appends the option to the end of the list without a ToolTip.
    /// </summary>
    public void Add((T option, string name) option)
    {
        Options.Add(new DropDownOption<T>(option.option, option.name));
    }

    /// <summary>
    ///     Appends the option to the end of the list with a ToolTip.
    /// </summary>
    public void Add((T option, string name, string toolTip) option)
    {
        Options.Add(new DropDownOption<T>(option.option, option.name, option.toolTip));
    }

    /// <summary>
    ///     Inserts the option at index.
    /// </summary>
    public void Insert(int index, DropDownOption<T> option)
    {
        Options.Insert(index, option);
    }


    /// <summary>
    ///     Removes the specified option.
    /// </summary>
    public void Remove(DropDownOption<T> option)
    {
        // Records compare by value, so any option with equal value, name and tooltip is removed;
        // the first match only.
        Options.Remove(option);
    }

    /// <summary>
    ///     Gets an iterator.
    /// </summary>
    public IEnumerator<DropDownOption<T>> GetEnumerator()
    {
        return Options.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    ///     The event raise then the collection of options changes.
    /// </summary>
    public event NotifyCollectionChangedEventHandler CollectionChanged
    {
        // Handlers go straight to the inner collection, so the sender they receive is that
        // collection, not this wrapper.
        add => Options.CollectionChanged += value;
        remove => Options.CollectionChanged -= value;
    }

    /// <summary>
    ///     Finds a specific DropDownOption with the given value.
    /// </summary>
    /// <param name="value">the enum value to lookup in the list.</param>
    public DropDownOption<T> GetOption(T value)
    {
        // Throws InvalidOperationException when no option has the value; with duplicates, the
        // first one wins.
        return Options.First(op => Equals(op.Value, value));
    }
}
