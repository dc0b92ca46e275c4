/*
 * Compares FileName values by their full ToString text with the StringComparer given to the
 * private constructor; IgnoreCase is the only instance and uses OrdinalIgnoreCase, so "Report.PDF"
 * and "report.pdf" are equal.
 */
using System;
using System.Collections.Generic;

namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>Compares <see cref="FileName"/>s by their full text.</summary>
    public sealed class FileNameComparer : IEqualityComparer<FileName>, IComparer<FileName>
    {
        public static readonly FileNameComparer IgnoreCase = new FileNameComparer(StringComparer.OrdinalIgnoreCase);

        private readonly StringComparer comparer;

        private FileNameComparer(StringComparer comparer)
        {
            this.comparer = comparer;
        }

        /// <summary>
        /// A null on either side is compared as a null string, so two nulls are equal and null
        /// never equals a name.
        /// </summary>
        public bool Equals(FileName x, FileName y) => this.comparer.Equals(x?.ToString(), y?.ToString());

        public int GetHashCode(FileName obj) => obj == null ? 0 : this.comparer.GetHashCode(obj.ToString());

        public int Compare(FileName x, FileName y) => this.comparer.Compare(x?.ToString(), y?.ToString());
    }
}
