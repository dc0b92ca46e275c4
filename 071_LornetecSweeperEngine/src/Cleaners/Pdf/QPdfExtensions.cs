/*
 * Extension helpers for walking and flattening QPdf object graphs. SelfOrDescendants and
 * Descendants walk nested arrays breadth-first, EnumerateOutlineItems walks the document outline
 * tree depth-first, and Serialize turns any object into a flat text value. Serialize and
 * SerializeDictContents call each other to handle nested arrays and dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lornetec.PDF.Qpdf;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf
{
    internal static class QPdfExtensions
    {
        public static IEnumerable<T> SelfOrDescendants<T>(this QPdfObject obj)
            where T : QPdfObject
        {
            if (obj is T self)
            {
                yield return self;
            }

            // The root array itself goes through the check above, not through Descendants, so it
            // is yielded at most once.
            if (obj is QPdfArray array)
            {
                foreach (T qPdfObject in array.Descendants<T>())
                {
                    yield return qPdfObject;
                }
            }
        }

        /// <summary>
        /// Yields the items of every array nested under root, level by level, but not root itself.
        /// For example, [1 [2]] yields 1 and [2] from the first level, then 2.
        /// </summary>
        public static IEnumerable<T> Descendants<T>(this QPdfArray root)
            where T : QPdfObject
        {
            Queue<QPdfArray> queue = new Queue<QPdfArray>();
            queue.Enqueue(root);

            HashSet<QPdfObjectId> seen = new HashSet<QPdfObjectId>();

            while (queue.Count > 0)
            {
                foreach (QPdfObject qPdfObject in queue.Dequeue().Items)
                {
                    if (qPdfObject is T asT)
                    {
                        yield return asT;
                    }

                    if (qPdfObject is QPdfArray asArray)
                    {
                        queue.Enqueue(asArray);
                    }
                }
            }
        }

        public static IEnumerable<QPdfDict> EnumerateOutlineItems(this QPdfDoc doc)
        {
            if (!doc.Root.TryGetValue("/Outlines", out QPdfDict outlines)) yield break;
            if (!outlines.TryGetValue("/First", out QPdfDict first)) yield break;

            // Next is pushed before First, so the child is popped first. A with child A1 and next
            // B comes out as A, A1, then B.
            Stack<QPdfDict> todo = new Stack<QPdfDict>();
            todo.Push(first);

            while (todo.Count > 0)
            {
                QPdfDict current = todo.Pop();
                yield return current;

                if (current.TryGetValue("/Next", out QPdfDict next)) todo.Push(next);
                if (current.TryGetValue("/First", out QPdfDict child)) todo.Push(child);
            }
        }

        /// <summary>
        /// Serializes any QPdfObject to its value as a string.
        /// </summary>
        public static string Serialize(this QPdfObject obj)
        {
            // Names drop their first character ("/Title" becomes "Title"). Null and other objects
            // give "" so that the array and dictionary callers can skip them.
            return obj switch
            {
                QPdfString s   => s.Value,
                QPdfName n     => n.Value.Substring(1),
                QPdfInteger i  => i.Value.ToString(System.Globalization.CultureInfo.InvariantCulture),
                QPdfReal r     => r.Value,
                QPdfNull       => "",
                QPdfArray arr  => string.Join(", ", arr.Items.Select(o => o.Serialize()).Where(s => s.Length > 0)),
                QPdfDict d     => SerializeDictContents(d),
                QPdfOtherObject
                               => "",
                _              => throw new InvalidCastException($"Cannot serialize QPdf object of type {obj.GetType().Name}"),
            };
        }

        private static string SerializeDictContents(QPdfDict dict)
        {
            StringBuilder sb = new StringBuilder();
            // Keys with empty values are skipped. {/Author: (x), /X: null} gives "Author=x".
            foreach (string key in dict.GetKeys())
            {
                if (dict.TryGetValue(key, out QPdfObject value))
                {
                    string serialized = value.Serialize();
                    if (serialized.Length > 0)
                    {
                        if (sb.Length > 0) sb.Append(", ");
                        _ = sb.Append(key.AsSpan(1)).Append('=').Append(serialized);
                    }
                }
            }
            return sb.ToString();
        }
    }
}
