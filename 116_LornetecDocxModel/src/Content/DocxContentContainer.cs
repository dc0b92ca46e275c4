using System;
using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Model.Extensions;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.Content
{
    public abstract class DocxContentContainer : DocxContent
    {
        internal DocxContent LastChild { get; private set; }
        /// <summary>
        /// Children form a circular list, so the first child is always the one after LastChild;
        /// null when the container is empty.
        /// </summary>
        internal DocxContent FirstChild => LastChild?.Next;

        protected DocxContentContainer() { }

        protected DocxContentContainer(IEnumerable<DocxContent> content)
        {
            Add(content);
        }

        public abstract DocxContentContainer CloneWithoutChildren();

        #region Add

        public void Add(IDocxContent content)
        {
            if (content != null) AddAfter(LastChild, content);
        }

        public void Add(IEnumerable<IDocxContent> contents)
        {
            foreach (var c in contents.WhereNotNull()) AddAfter(LastChild, c);
        }

        public void AddFirst(IDocxContent content)
        {
            if (content == null) return;
            var oldLast = LastChild;
            // Appending after the last child puts the node between last and first in the loop;
            // restoring the old LastChild turns it into the first child.
            AddAfter(LastChild, content);

            if (oldLast != null)
                LastChild = oldLast;
        }

        public void AddFirst(IEnumerable<IDocxContent> contents)
        {
            var oldLast = LastChild;
            // Each item is appended after the previous one, which keeps the given order; restoring
            // LastChild then moves the whole run to the front.
            foreach (var c in contents.WhereNotNull()) AddAfter(LastChild, c);

            if (oldLast != null)
                LastChild = oldLast;
        }

        public void AddFirst(params IDocxContent[] content)
        {
            AddFirst((IEnumerable<IDocxContent>)content);
        }

        #endregion Add

        public void Remove(IDocxContent content)
        {
            if (content is not DocxContent c)
                throw new System.InvalidOperationException("expected DocxContent");

            if (c.Parent != this)
                throw new System.InvalidOperationException(
                    $"{content} is not a child of {this}"
                );

            // Find the old siblings on either side of the content.
            var prev = c.Previous;
            var next = c.Next;

            // Detach it's `Next` and `Previous` to make it a single
            // element loop.
            prev.Next = next;
            next.Previous = prev;

            // If it was at the end of the container, make the last child
            // its previous value, or null if the container is now empty
            // (i.e. `c == prev`).
            if (c == LastChild) LastChild = c == prev ? null : prev;

            // Make it the only element in it's loop and be without a parent.
            c.Parent = null;
            c.Previous = c.Next = c;
        }

        internal void Replace(DocxContent oldContent, IDocxContent newContent)
        {
            // The new content is linked in before the old content is unlinked, so the old node's
            // position is still available as the anchor.
            AddAfter(oldContent, newContent);
            Remove(oldContent);
        }

        internal void AddAfter(DocxContent child, IDocxContent content)
        {
            if (content is not DocxContent newChild)
                throw new System.InvalidOperationException();

            // Clone new child if it has already been added to a document.
            newChild = EnsureCanBeParented(newChild);
            newChild.Parent = this;

            // New container case
            if (child == null)
            {
                newChild.Next = newChild.Previous = newChild;
                LastChild = newChild;
            }
            // Insert into existing container
            else
            {
                // Existing -> inserted
                var tmp = child.Next;
                child.Next = newChild;

                // Inserted -> before
                newChild.Previous = child;

                // Inserted -> after
                newChild.Next = tmp;

                // after -> inserted
                tmp.Previous = newChild;

                if (child == LastChild)
                    LastChild = newChild;
            }
        }

        // Cloning ensure deep cloning in the case of inserting previously
        // parented DocxContent within this or another part.
        private DocxContent EnsureCanBeParented(DocxContent c)
        {
            // A node that already has a parent is cloned, so the original stays where it is.
            if (c.Parent != null) return c.Clone();

            var root = this;
            while (root.Parent != null)
                root = root.Parent;

            // Inserting a container into its own tree root would create a cycle, so the root is
            // cloned instead.
            return root != c ? c : c.Clone();
        }

        public IEnumerable<IDocxContent> Elements()
        {
            if (FirstChild == null) yield break;

            var element = FirstChild;
            // Stops at LastChild rather than at null, because the list is circular.
            while (element != LastChild)
            {
                Assert.That(element.Parent == this, "ReferenceEquals(e.Parent, this)");
                yield return element;
                element = element.Next;
            }

            yield return LastChild;
        }

        public IEnumerable<T> Elements<T>()
        {
            return Elements().OfType<T>();
        }

        public T Element<T>() where T : IDocxContent
        {
            return Elements<T>().First();
        }

        #region Descendant Queries

        public IEnumerable<DocxContent> Descendants()
        {
            return Descendants(false);
        }

        public IEnumerable<DocxContent> DescendantsAndSelf()
        {
            return Descendants(true);
        }

        public IEnumerable<T> Descendants<T>() where T : IDocxContent
        {
            return Descendants(false).OfType<T>();
        }

        /// <summary>
        /// Depth-first, pre-order walk without recursion or a stack: it descends into first
        /// children, and climbs through Parent when a last child is reached.
        /// </summary>
        private IEnumerable<DocxContent> Descendants(bool includeSelf = false)
        {
            if (includeSelf) yield return this;

            if (FirstChild is null) yield break;

            DocxContent descendant = this;

            do
            {
                // If the next descendant is a container we recurse with
                // that container as our new parent.
                if (descendant is DocxContentContainer { FirstChild: { } child })
                {
                    descendant = child;
                    yield return descendant;
                    continue;
                }

                // Otherwise, if our next sibling is not null and not
                // our parent's last child, we can just loop with the next
                // child in our current canary slot
                if (descendant == descendant.Parent.LastChild)
                {
                    do
                    {
                        descendant = descendant.Parent;
                        if (descendant == this) yield break;
                    } while (descendant == descendant.Parent.LastChild);
                }

                descendant = descendant.Next;
                yield return descendant;
            } while (true);
        }

        #endregion
    }
}
