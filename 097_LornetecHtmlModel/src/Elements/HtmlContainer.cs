/*
 * Keeps each container's children in a circular doubly linked ring that is reached only through
 * LastChild, whose Next is the first child, and provides enumeration and editing over that ring.
 * Every insertion goes through AddAfter, which first decides whether to link the given element or
 * a clone of it, then splices it in and moves LastChild when needed. AddFirst reuses that append
 * and then restores the old LastChild, so the new items end up at the front. Removal unlinks the
 * element and resets it to a one-element ring with no parent. The traversals follow Next and
 * Parent links instead of keeping a stack, so they depend on every child's Parent and ring links
 * staying consistent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Model.Elements
{
    /// <summary>
    /// <para><see cref="HtmlElement"/>s that contain child <see cref="HtmlElement"/>s.</para>
    /// <para>All of these are a mutable element type and have a non enumerable list of children.</para>
    /// </summary>
    public abstract class HtmlContainer : HtmlElement, IHtmlContainer
    {
        protected HtmlContainer(Attributes attributes)
            : base(attributes)
        {
        }

        /// <summary>
        /// Null means the container has no children; otherwise this is the tail of the ring and its
        /// Next wraps around to the head.
        /// </summary>
        internal HtmlElement LastChild { get; private set; }
        /// <summary>
        /// The ring closes back on itself, so the head is simply the tail's Next.
        /// </summary>
        internal HtmlElement? FirstChild { get => LastChild?.Next; }

        public bool IsEmpty { get => LastChild is null; }

        /// <summary>
        /// Lets you enumerate the direct children of an element.  Cannot be used to modify the document.
        /// </summary>
        /// <returns>All the direct children of this <see cref="HtmlElement"/>.</returns>
        public IEnumerable<HtmlElement> Elements()
        {
            if (FirstChild is null)
                yield break;
            var n = FirstChild;
            // The loop stops before LastChild and that child is yielded after it, so a single
            // child whose Next is itself is yielded exactly once.
            while (!ReferenceEquals(n, LastChild))
            {
                Assert.That(ReferenceEquals(n.Parent, this));
                yield return n;
                n = n.Next;
            }
            yield return LastChild;
        }

        /// <summary>
        /// Enumerate the elements in the document after this element within its container, excluding this element.
        /// </summary>
        /// <returns>A sequence of elements after this element, not including the element itself.</returns>
        public IEnumerable<HtmlElement> ElementsAfterSelf()
        {
            // A parentless element has no siblings and yields nothing. If this element is already
            // its parent's LastChild, the loop ends at once.
            var last = Parent?.LastChild;
            if (last is null)
                yield break;
            HtmlElement node = this;
            while (!ReferenceEquals(node, last))
            {
                node = node.Next;
                yield return node;
            }
        }

        public IEnumerable<T> Elements<T>()
            => Elements().OfType<T>();

        public T? Element<T>()
                => Elements().OfType<T>().FirstOrDefault();

        public IEnumerable<T> Descendants<T>()
            => Descendants().OfType<T>();

        public IEnumerable<HtmlElement> Descendants()
            => DescendantsHelper();

        public IEnumerable<HtmlElement> DescendantsAndSelf()
            => DescendantsHelper(includeSelf: true);

        /// <summary>
        /// Walks the tree in pre-order. Each child is yielded before its subtree, and a container's
        /// subtree is entered only when shouldDescend returns true for it.
        /// </summary>
        public IEnumerable<HtmlElement> Descendants(Func<IHtmlElement, bool> shouldDescend)
        {
            foreach (var child in Elements())
            {
                yield return child;
                if (child is HtmlContainer container && shouldDescend(child))
                    foreach (var descendant in container.Descendants(shouldDescend))
                        yield return descendant;
            }
        }

        /// <summary>
        /// Walks the tree in pre-order without recursion. It steps into a container's first child
        /// when there is one; otherwise it climbs while the current node is its parent's last
        /// child, then moves to the next sibling.
        /// </summary>
        private IEnumerable<HtmlElement> DescendantsHelper(bool includeSelf = false)
        {
            HtmlElement node = this;
            if (includeSelf)
                yield return node;

            if (FirstChild is null)
                yield break;
            node = this;

            while (true)
            {
                if (node is HtmlContainer c && c.FirstChild is { } n)
                {
                    node = n;
                    yield return n; // descend
                }
                else
                {
                    // Climbing out of the last child of this container reaches this container and
                    // ends the walk, so nodes outside the subtree are never yielded.
                    while (ReferenceEquals(node, node.Parent.LastChild))
                    {
                        node = node.Parent;
                        if (ReferenceEquals(node, this))
                            yield break;
                    }

                    node = node.Next;
                    yield return node;
                }
            }
        }
        
        /// <summary>
        /// Yields the children strictly between start and end. A null start means the walk begins
        /// at the first child, and a null end means it runs to the last child. Equal arguments
        /// yield nothing.
        /// </summary>
        public IEnumerable<HtmlElement> ChildrenBetweenExclusive(HtmlElement start, HtmlElement end)
        {
            if (start is not null && !ReferenceEquals(start.Parent, this))
                throw new InvalidOperationException("child0 is not a child of element");
            if (end is not null && !ReferenceEquals(end.Parent, this))
                throw new InvalidOperationException("child1 is not a child of element");

            if (ReferenceEquals(start, end))
                yield break;

            // The walk begins just after start when start is given. Because end is excluded, the
            // scan stops as soon as end is met.
            using var iterator = (start?.NodesAfterSelf() ?? Elements()).GetEnumerator();
            while (iterator.MoveNext())
                if (ReferenceEquals(iterator.Current, end))
                    break;
                else
                    yield return iterator.Current;
        }

        public void Remove(HtmlElement content)
        {
            if (!ReferenceEquals(content.Parent, this))
                throw new InvalidOperationException(content + " is not a child of " + this);
            var prev = content.Previous;
            var next = content.Next;
            prev.Next = next;
            next.Previous = prev;
            if (ReferenceEquals(content, LastChild))
                LastChild = ReferenceEquals(prev, content) ? null : prev;
            content.Parent = null;
            // The removed node becomes a one-element ring with no parent, which lets
            // DetachOrClone1 reuse it in a later insertion without cloning it.
            content.Previous = content.Next = content;
        }

        public void Add(HtmlElement? content)
        {
            if (content is not null)
                AddAfter(LastChild, content);
        }

        public void Add(IEnumerable<HtmlElement?> contents)
        {
            foreach (var content in contents.WhereNotNull())
                AddAfter(LastChild, content);
        }

        public void Add(params HtmlElement?[] contents)
        {
            foreach (var content in contents.WhereNotNull())
                AddAfter(LastChild, content);
        }

        /// <summary>
        /// For children A, B and new item X, the append gives A, B, X. Restoring LastChild to B
        /// makes B.Next, which is X, the head, so the order becomes X, A, B. On an empty container,
        /// the appended item simply stays as the only child.
        /// </summary>
        public void AddFirst(HtmlElement? content)
        {
            if (content is null)
                return;
            var oldLast = LastChild;
            AddAfter(LastChild, content);

            if (oldLast is not null)
                LastChild = oldLast;
        }

        public void AddFirst(IEnumerable<HtmlElement?> contents)
        {
            // Several items are appended in their given order and then moved to the front
            // together, so X, Y added first to A, B gives X, Y, A, B.
            var oldLast = LastChild;
            foreach (var content in contents.WhereNotNull())
                AddAfter(LastChild, content);

            if (oldLast is not null)
                LastChild = oldLast;
        }

        public void AddFirst(params HtmlElement?[] content)
            => AddFirst((IEnumerable<HtmlElement?>)content);

        internal void Replace(HtmlElement oldContent, HtmlElement newContent)
        {
            // Inserting before removing means that, when oldContent was the tail, AddAfter has
            // already moved LastChild to newContent. Remove therefore never has to move LastChild.
            AddAfter(oldContent, newContent);
            Remove(oldContent);
        }

        /// <summary>
        /// A null child is allowed only on an empty container, where the element starts a new
        /// one-element ring. Otherwise the element is spliced in after the given child.
        /// </summary>
        internal void AddAfter(HtmlElement? child, HtmlElement c)
        {
            // The element that is actually linked may be a clone, so callers must not assume the
            // object they passed in is the one now in the tree.
            c = DetachOrClone1(c);

            c.Parent = this;

            if (child is null)
            {
                LastChild = c.Next = c.Previous = c;
                return;
            }

            var firstChild = child.Next;
            child.Next = c;
            c.Previous = child;
            c.Next = firstChild;
            firstChild.Previous = c;

            if (ReferenceEquals(child, LastChild))
                LastChild = c;
        }

        /// <summary>
        ///     Allow re-use of a child element only if it has no parent and is not the root of this container;
        ///     otherwise return a copy of the child.
        /// </summary>
        private HtmlElement DetachOrClone1(HtmlElement child)
        {
            if (child.Parent is not null)
                return child.Clone();

            HtmlContainer root = this;
            while (root.Parent is not null)
                root = root.Parent;

            // Linking the tree's own root beneath one of its descendants would make the tree
            // contain itself, so that case gets a copy instead.
            if (!ReferenceEquals(root, child))
                return child;
            return child.Clone();
        }

        public override HtmlElement Clone()
        {
            var container = CloneWithoutChildren();
            // Every original child still has this container as its Parent, so each one is cloned
            // on insertion, which makes the copy deep.
            container.Add(Elements());
            return container;
        }

        public virtual HtmlContainer CloneWithoutChildren()
        {
            // GetUninitializedObject runs no constructor or field initializer, so each field this
            // container needs is set by hand below, including the empty self-ring.
            var container = (HtmlContainer)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(GetType());
            container.Attributes = Attributes.Clone();
            container.Parent = null;
            container.LastChild = null;
            HtmlElement node = container;
            container.Previous = container;
            container.Next = node;
            return container;
        }

        public override string ToString()
            => new HtmlSerializer(capacity: 0).Serialize(this);
    }
}
