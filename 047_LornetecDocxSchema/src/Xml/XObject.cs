/*
 * Holds the parent link shared by nodes and attributes, plus an optional annotation list that
 * callers add to and look up by type. Lookups match by assignability, so asking for a base type
 * also finds annotations of derived types.
 */
namespace Lornetec.Xml;

/// <summary>
/// Base of every node and attribute: the parent link and annotations.
/// </summary>
public abstract class XObject
{
    /// <summary>
    /// Any container, element or document; Parent exposes it only when it is an element.
    /// </summary>
    internal XContainer? _parent;
    private List<object>? _annotations;

    private protected XObject()
    {
    }

    /// <summary>
    /// The parent element, or null when detached or directly under a document.
    /// </summary>
    public XElement? Parent => _parent as XElement;

    public XDocument? Document
    {
        get
        {
            // Climbs to the topmost container. A tree whose root is an element has no document,
            // and neither has a detached object that is not itself a document.
            XObject n = this;
            while (n._parent != null) n = n._parent;
            return n as XDocument;
        }
    }

    public abstract System.Xml.XmlNodeType NodeType { get; }

    /// <summary>
    /// The list is created on the first add, so objects without annotations carry only a null
    /// field; the same annotation may be added more than once.
    /// </summary>
    public void AddAnnotation(object annotation)
    {
        if (annotation == null) throw new ArgumentNullException(nameof(annotation));
        (_annotations ??= new List<object>()).Add(annotation);
    }

    public object? Annotation(Type type)
    {
        if (type == null) throw new ArgumentNullException(nameof(type));
        // Returns the first match in insertion order, or null when nothing matches or nothing was
        // ever added.
        return _annotations?.FirstOrDefault(type.IsInstanceOfType);
    }

    public T? Annotation<T>() where T : class => _annotations?.OfType<T>().FirstOrDefault();

    /// <summary>
    /// Results are copied to a list, so callers can remove annotations while iterating them.
    /// </summary>
    public IEnumerable<object> Annotations(Type type) =>
        _annotations?.Where(type.IsInstanceOfType).ToList() ?? Enumerable.Empty<object>();

    public IEnumerable<T> Annotations<T>() where T : class =>
        _annotations?.OfType<T>().ToList() ?? Enumerable.Empty<T>();

    /// <summary>
    /// Removes every matching annotation, including instances of derived types; it does nothing
    /// when none were ever added.
    /// </summary>
    public void RemoveAnnotations(Type type) => _annotations?.RemoveAll(type.IsInstanceOfType);

    public void RemoveAnnotations<T>() where T : class => _annotations?.RemoveAll(a => a is T);
}
