using Lornetec.Collections;
using System;

namespace Lornetec.CDiff
{
    /// <summary>
    /// The <see cref="CharSet"/>s containing recognised block-delimiters, plus those
    /// "start" characters and those corresponding "end" characters.
    /// </summary>
    public sealed class BlockMarkers
    {
        private readonly IReadOnlyCharSet all;
        private readonly IReadOnlyCharSet starts;
        private readonly IReadOnlyCharSet ends;

        /// <summary>
        /// Instantiate new paired block delimiters.
        /// </summary>
        /// <param name="all">
        /// <see cref="CharSet"/> containing all of the recognised
        /// block delimiters: both the paired and the singleton.
        /// </param>
        /// <param name="starts">
        /// <see cref="CharSet"/> containing recognised "start"
        /// delimiters which mark the start of a block.
        /// </param>
        /// <param name="ends">
        /// <see cref="CharSet"/> containing recognised "end"
        /// delimiters which mark the end of a block.
        /// </param>
        public BlockMarkers(IReadOnlyCharSet all, IReadOnlyCharSet starts, IReadOnlyCharSet ends)
        {
            this.starts = starts;
            this.ends = ends;
            // Passes starts and ends along with all, so the combined set is built from all three
            // sets and not from the all argument alone.
            this.all = CharSet.From(all, starts, ends);
        }

        /// <summary>
        /// Checks the combined set built in the constructor, not the all argument as it was passed
        /// in.
        /// </summary>
        public bool Contains(char c)
        {
            return all.Contains(c);
        }

        public bool IsStart(char c)
        {
            return starts.Contains(c);
        }

        public bool IsEnd(char c)
        {
            return ends.Contains(c);
        }
    }
}
