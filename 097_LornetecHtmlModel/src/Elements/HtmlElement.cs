/*
 * Base node of the HTML model that links siblings in a circular doubly linked ring through Next
 * and Previous. The parent's FirstChild and LastChild mark where the ring starts and ends. Sibling
 * lookups and NodesAfterSelf stop at those ends rather than at null links. The insert, remove and
 * replace methods throw InvalidOperationException when there is no parent, and otherwise pass the
 * list change to that HtmlContainer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Model.Elements;

public abstract class HtmlElement : IHtmlElement
{
    /// <summary>
    /// A new element links to itself both ways, forming a ring of one until a container splices it
    /// in; null attributes become a fresh Attributes, and a supplied instance is kept uncloned,
    /// unlike in the setter.
    /// </summary>
    protected HtmlElement(Attributes attributes)
    {
        Next = Previous = this;

        _attributes = attributes ?? new Attributes();
    }

    IHtmlElement IHtmlElement.Clone() => Clone();
    public abstract HtmlElement Clone();

    private HtmlContainer? _parent;
    public HtmlContainer? Parent
    {
        get => _parent;
        internal set => _parent = value;
    }

    IHtmlContainer? IHtmlElement.Parent => Parent;

    private Attributes _attributes;

    public Attributes Attributes
    {
        get => _attributes;
        set => _attributes = value.Clone();
    }

    public Style Style => Attributes.Style;

    /// <summary>
    /// Read from the HtmlTagAttribute on the runtime type, so a subclass without that attribute
    /// must override this, as HtmlParagraph does.
    /// </summary>
    public virtual string TagName => GetType().GetCustomAttribute<HtmlTagAttribute>().AssertNotNull($"expected HtmlTag for {GetType().Name}").TagName;

    /// <summary>
    /// Follows Next until the parent's LastChild is reached, yielding each step, so the last child
    /// or an element without a parent yields nothing.
    /// </summary>
    public IEnumerable<HtmlElement> NodesAfterSelf()
    {
        var last = Parent?.LastChild;
        if (last is null)
        {
            yield break;
        }

        var node = this;
        while (!ReferenceEquals(node, last))
        {
            node = node.Next;
            yield return node;
        }
    }

    public HtmlElement? GetNextSibling()
    {
        // Because the ring wraps, the last child's Next is the first child, and this check returns
        // null instead.
        return Parent is not null && !ReferenceEquals(this, Parent.LastChild) ? Next : null;
    }

    public HtmlElement? GetPreviousSibling()
    {
        return Parent is not null && !ReferenceEquals(this, Parent.FirstChild) ? Previous : null;
    }

    private HtmlElement? _previous;

    internal HtmlElement? Previous
    {
        get => _previous;
        set => _previous = value;
    }

    private HtmlElement? _next;

    internal HtmlElement? Next
    {
        get => _next;
        set => _next = value;
    }

    public IEnumerable<HtmlContainer> Ancestors()
    {
        var parent = Parent;

        while (parent is not null)
        {
            yield return parent;

            parent = parent.Parent;
        }
    }

    public IEnumerable<T> Ancestors<T>() => Ancestors().OfType<T>();

    /// <summary>
    ///   Adds the specified content immediately after this element.
    /// </summary>
    public void AddAfterSelf(HtmlElement content)
    {
        if (Parent is null)
        {
            throw new InvalidOperationException();
        }

        Parent.AddAfter(this, content);
    }

    public void AddAfterSelf(IEnumerable<HtmlElement> content)
    {
        if (Parent is null)
        {
            throw new InvalidOperationException();
        }

        // Each item goes directly after this element, so inserting in reverse keeps input order:
        // for a, b, b is added first, then a lands between this and b.
        foreach (var item in content.Reverse())
        {
            AddAfterSelf(item);
        }
    }

    /// <summary>
    ///   Adds the specified content immediately before this element.
    /// </summary>
    public void AddBeforeSelf(HtmlElement content)

    {
        if (Parent is null)
        {
            throw new InvalidOperationException();
        }

        // The first child's Previous wraps to the last child, so AddFirst is used instead of
        // AddAfter.
        if (this == Parent.FirstChild)
        {
            Parent.AddFirst(content);
        }
        else
        {
            Parent.AddAfter(Previous, content);
        }
    }

    public void AddBeforeSelf(IEnumerable<HtmlElement> content)
    {
        if (Parent is null)
        {
            throw new InvalidOperationException();
        }

        // Each item lands just before this element and after those already added, so input order
        // is kept.
        foreach (var item in content)
        {
            AddBeforeSelf(item);
        }
    }

    /// <summary>
    ///   Removes this element from its parent.
    /// </summary>
    public void Remove()
    {
        if (Parent is null)
        {
            throw new InvalidOperationException();
        }

        Parent.Remove(this);
    }

    /// <summary>
    ///   Replaces this element with the specified content.
    /// </summary>
    public void ReplaceWith(HtmlElement content)
    {
        if (Parent is null)
        {
            throw new InvalidOperationException();
        }

        if (ReferenceEquals(content, this))
        {
            return;
        }

        Parent.Replace(this, content);
    }

    public void ReplaceWith(IEnumerable<HtmlElement> content)
    {
        if (Parent is null)
        {
            throw new InvalidOperationException();
        }

        AddBeforeSelf(content);
        Parent.Remove(this);
    }
}
