/*
 * Holds a property name together with the new value it takes.
 */
namespace Lornetec.CompareTool.ComparisonDisplay;

public class StateChange
{
    public string PropertyName { get; set; }
    public object NewValue { get; set; }
}
