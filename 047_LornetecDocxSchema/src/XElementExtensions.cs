/*
 * Keeps the child elements of WordprocessingML elements in schema sequence order. The parent
 * element's name is resolved to a complex type through DocxSchemaSet, which supplies a map from
 * each allowed child name to its position Index. Inserting, replacing and get-or-create all end in
 * one ordered scan that places a child before the first known sibling whose index is not lower.
 * Sorting instead rebuilds the element from scratch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using log4net;

namespace Lornetec.Docx.Schema
{
    public static class XElementExtensions
    {
        private static readonly ILog L = LogManager.GetLogger(typeof(XElementExtensions));

        /// <summary>
        /// For example, given known children with indices 0, 2 and 5, a new child with index 3 goes
        /// before the index-5 child, and a new child with index 7 is appended. A type passed in
        /// skips the lookup by element name.
        /// </summary>
        public static void InsertInWmlOrder(this XElement element, XElement child, ComplexTypeReference parentComplexType = null)
        {
            if (parentComplexType == null
                && !DocxSchemaSet.Instance.TryGetComplexTypeFromXName(element.Name, out parentComplexType))
            {
                throw new DocxSchemaException($"ambiguous classType. Options are: {parentComplexType}");
            }
            var parentOrderedChildren = DocxSchemaSet.Instance.GetOrderedChildren(parentComplexType);
            if (!parentOrderedChildren.TryGetValue(child.Name, out var childOxe))
            {
                throw new InvalidOperationException($"{child.Name} cannot be a descendant of {element.Name}");
            }
            // Existing children are assumed to be in schema order already, because the scan stops
            // at the first known child with an index not lower than the new child's.
            foreach (var nextElement in element.Elements())
            {
                if (!parentOrderedChildren.TryGetValue(nextElement.Name, out var existingChildOxe))
                {
                    // Unknown children stay where they are and neither block nor position the
                    // insert.
                    L.Warn($"Nonconformant WML: {nextElement.Name} cannot be a descendant of {element.Name}");
                    continue;
                }
                // Two names can share an index. Only the same index with the same name counts as a
                // duplicate; a different name at that index gets the new child placed before it.
                if (existingChildOxe.Index == childOxe.Index && existingChildOxe.Name == childOxe.Name)
                {
                    throw new InvalidOperationException($"{child.Name} is already a child of {element.Name}");
                }
                if (existingChildOxe.Index >= childOxe.Index)
                {
                    nextElement.AddBeforeSelf(child);
                    return;
                }
            }
            // This point is reached when there are no children, or when every known child has a
            // lower index.
            element.Add(child);
        }
        
        public static void InsertOrReplaceInWmlOrder(this XElement element, XElement child, ComplexTypeReference parentComplexType = null)
        {
            var existingElement = element.Element(child.Name);
            if (existingElement == null)
            {
                element.InsertInWmlOrder(child, parentComplexType);
                return;
            }
            // The new child takes the old child's place through a swap, with no schema lookup.
            // Only the first child with that name is replaced.
            existingElement.AddAfterSelf(child);
            existingElement.Remove();
        }

        /// <summary>
        /// Returns a new element with the same name, attributes and reordered children, and leaves
        /// the source unchanged.
        /// </summary>
        public static XElement SortElementsInWmlOrder(this IReadOnlyXElement element, ComplexTypeReference complexTypeRef = null)
        {
            if (complexTypeRef == null
                && !DocxSchemaSet.Instance.TryGetComplexTypeFromXName(element.Name, out complexTypeRef))
            {
                throw new DocxSchemaException("ambiguous classType. Options are: " + complexTypeRef.LocalName);
            }
            var t = DocxSchemaSet.Instance.GetOrderedChildren(complexTypeRef);
            var children = element.Elements().ToArray();
            return new XElement(
                element.Name,
                element.Attributes().ToArray(),
                children.OrderBy(c =>
                {
                    // AlternateContent sorts by the index of the first child of its Choice. A
                    // Choice with no children makes First throw.
                    if (c.Name == XNames.MC.AlternateContent)
                    {
                        var choiceElements = c.Element(XNames.MC.Choice).AssertNotNull().Elements();
                        return t[choiceElements.First().Name].Index;
                    }
                    // Unlike InsertInWmlOrder, there is no skip for unknown names. OrderBy is
                    // stable, so equal indices keep their original relative order.
                    return t[c.Name].Index;
                }).ToArray());
        }

        /// <summary>
        /// Returns the first child with this name, or else creates an empty one placed in schema
        /// order. The body matches GetOrCreateElementInWmlOrder.
        /// </summary>
        public static XElement GetOrCreateElement(this XElement element, XName name, ComplexTypeReference parentComplexType = null)
        {
            var newElement = element.Element(name);
            if (newElement != null) return newElement;
            newElement = new XElement(name);
            element.InsertInWmlOrder(newElement, parentComplexType);
            return newElement;
        }

        public static XElement GetOrCreateElementInWmlOrder(this XElement element, XName name, ComplexTypeReference complexTypeRef = null)
        {
            var newElement = element.Element(name);
            if (newElement != null) return newElement;
            newElement = new XElement(name);
            element.InsertInWmlOrder(newElement, complexTypeRef);
            return newElement;
        }

        /// <summary>
        /// Obtain the element itself (if it is one of FlowContainers as defined in <see cref="MarkupClass"/>) or the
        /// descendant elements that are one of FlowContainers as defined in <see cref="MarkupClass"/>.
        /// </summary>
        public static IEnumerable<XElement> DescendantFlowContainers(this XElement root)
        {
            return root.DescendantsAndSelf().Where(e => MarkupClass.FlowContainers.Contains(e.Name));
        }

        public static IEnumerable<XElement> ParagraphsInFlow(this XElement container)
        {
            // The predicate is true for the container itself and for every element that is not a
            // flow container. Nested flow containers are the only elements it rejects.
            return container.Descendants(XNames.W.p, e => e == container || !MarkupClass.FlowContainers.Contains(e.Name));
        }
    }
}
