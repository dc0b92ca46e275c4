/*
 * Each content node sits in a circular, doubly linked list of siblings that belongs to its parent
 * container, and that container reaches the list through LastChild, whose Next is the first child.
 * The navigation members here turn that ring into a list with null at both ends. Every method that
 * changes structure needs a parent and hands the work to the container's AddAfter, AddFirst,
 * Replace or Remove.
 */
using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    public abstract class DocxContent : IDocxContent
    {
        public DocxContentContainer Parent { get; internal set; }

        internal DocxContent Next { get; set; }

        internal DocxContent Previous { get; set; }

        protected DocxContent()
        {
            // Self-referenced temporarily until added to a different,
            // container, at which point they're all reconnected.
            Next = Previous = this;
        }

        public DocxContent PreviousElement
        {
            get
            {
                var isParentLess = Parent == null;
                var isFirstChild = this == Parent?.FirstChild;
                // The first child's Previous wraps around to the last child, so it must be
                // reported as null.
                return isParentLess || isFirstChild ? null : Previous;
            }
        }

        public DocxContent NextElement
        {
            get
            {
                var isParentLess = Parent == null;
                var isLastChild = this == Parent?.LastChild;
                return isParentLess || isLastChild ? null : Next;
            }
        }

        public IEnumerable<IDocxContent> ElementsAfterSelf()
        {
            // A node with a parent makes LastChild non-null. The walk follows Next until it
            // reaches the last child, so self is excluded and the last child yields nothing.
            if (Parent is not { LastChild: { } last }) yield break;

            var sibling = this;

            while (sibling != last)
            {
                sibling = sibling.Next;
                yield return sibling;
            }
        }

        public IEnumerable<IDocxContent> Ancestors()
        {
            var ancestor = Parent;

            while (ancestor is not null)
            {
                yield return ancestor;
                ancestor = ancestor.Parent;
            }
        }

        public IEnumerable<T> Ancestors<T>()
            where T : IDocxContent
        {
            return Ancestors().OfType<T>();
        }

        public void AddAfterSelf(IDocxContent content)
        {
            if (Parent == null) throw new System.InvalidOperationException();

            Parent.AddAfter(this, content);
        }

        public void AddAfterSelf(IEnumerable<IDocxContent> content)
        {
            if (Parent == null) throw new System.InvalidOperationException();

            // Each insert lands directly after this, so going in reverse keeps the input order:
            // for [a, b], b is added first, then a, giving this, a, b.
            foreach (var c in content.Reverse()) AddAfterSelf(c);
        }

        public void AddBeforeSelf(IDocxContent content)
        {
            if (Parent == null) throw new System.InvalidOperationException();

            // A plain AddAfter(Previous) would append to the end here, because the first child's
            // Previous is the last child.
            if (this == Parent.FirstChild)
                Parent.AddFirst(content);
            else
                Parent.AddAfter(Previous, content);
        }

        public void AddBeforeSelf(IEnumerable<IDocxContent> content)
        {
            if (Parent == null) throw new System.InvalidOperationException();

            // Each item goes directly before this, so the order is kept: a then b gives a, b,
            // this.
            foreach (var c in content) AddBeforeSelf(c);
        }

        public void ReplaceWith(IDocxContent content)
        {
            if (Parent == null) throw new System.InvalidOperationException();

            // Replacing with oneself is a no-op
            if (ReferenceEquals(content, this)) return;

            // Content that already has a parent is cloned on insert, so the argument itself may
            // not be what ends up in the tree.
            Parent.Replace(this, content);
        }

        public void ReplaceWith(IEnumerable<IDocxContent> content)
        {
            if (Parent == null) throw new System.InvalidOperationException();

            AddBeforeSelf(content);
            Parent.Remove(this);
        }

        public void Remove()
        {
            if (Parent == null) throw new System.InvalidOperationException();
            Parent.Remove(this);
        }

        public abstract DocxContent Clone();

        public abstract IEnumerable<XElement> ToXElement(IModelPartContext part);

        public override string ToString()
        {
            // A null part context is passed, so ToXElement overrides must cope with it.
            return ToXElement(null)
                .SelectMany(static e => e.ToFormattedWml())
                .StringConcat();
        }
    }
}
