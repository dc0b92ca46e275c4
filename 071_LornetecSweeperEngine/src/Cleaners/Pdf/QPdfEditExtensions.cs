using System;
using Lornetec.PDF.Qpdf;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf
{
    internal static class QPdfEditExtensions
    {
        /// <summary>
        /// Filters a name-tree /Names array in place. The array alternates key strings and values;
        /// a pair whose value is a <typeparamref name="T"/> the predicate rejects is dropped with its
        /// key, every other pair stays. Returns whether any pair is left.
        /// </summary>
        public static bool FilterNames<T>(this QPdfArray names, Predicate<T> keep) where T : QPdfObject
        {
            // Walked backwards from the last whole pair so removals do not shift pairs still to visit.
            for (var i = names.Length / 2 * 2 - 2; i >= 0; i -= 2)
            {
                if (names[i + 1] is T value && !keep(value))
                {
                    names.RemoveAt(i + 1);
                    names.RemoveAt(i);
                }
            }

            return names.Length > 0;
        }

        /// <summary>
        /// Filters an array in place: an item that is a <typeparamref name="T"/> the predicate rejects
        /// is removed, every other item stays. A missing array has nothing left. Returns whether any
        /// item is left.
        /// </summary>
        public static bool Filter<T>(this QPdfArray? array, Predicate<T> keep) where T : QPdfObject
        {
            if (array is null)
            {
                return false;
            }

            for (var i = array.Length - 1; i >= 0; i--)
            {
                if (array[i] is T item && !keep(item))
                {
                    array.RemoveAt(i);
                }
            }

            return array.Length > 0;
        }

        /// <summary>
        /// Detaches an annotation from the form field that owns it: it leaves its /Parent field's
        /// /Kids. Taking it off the page's /Annots is the caller's part.
        /// </summary>
        public static void Remove(this QPdfObject annot)
        {
            if (annot is not QPdfDict dict || !dict.IsIndirect()
                || dict.GetValueOrDefault<QPdfDict>("/Parent")?.GetValueOrDefault<QPdfArray>("/Kids") is not { } kids)
            {
                return;
            }

            var id = dict.GetId();
            for (var i = kids.Length - 1; i >= 0; i--)
            {
                var kid = kids[i];
                if (kid.IsIndirect() && kid.GetId() == id)
                {
                    kids.RemoveAt(i);
                }
            }
        }
    }
}
