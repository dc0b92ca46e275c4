/*
 * Assigns paths to the old and new sides by keywords in their file names, falling back to argument
 * order. Each path is offered to an ordered list of strategies, and the first one that accepts it
 * fills Old or New. Both properties persist across the paths of one call, so earlier paths
 * constrain later ones.
 */
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.BackgroundWorker.FileProcessing
{
    public class FileNameToParamHeuristic
    {
        private string Old { get; set; }

        private string New { get; set; }

        /// <summary>
        /// This is the setter behind every strategy. It returns false unless align holds; otherwise
        /// it writes the path to Old for Side.Left or New for Side.Right, whatever the file is
        /// named.
        /// </summary>
        private bool TrySetOldIf(bool align, string possibleOld, Side side = Side.Left)
        {
            if (!align)
            {
                return false;
            }
            if (side == Side.Left)
            {
                Old = possibleOld;
            }
            else
            {
                New = possibleOld;
            }
            return true;
        }

        private bool TrySetRightIfNoNew(string possibleRight)
        {
            // Only the file name is upper-cased and searched for the keyword as a substring, so
            // case is ignored and words that merely contain the keyword also match.
            return TrySetOldIf(string.IsNullOrEmpty(New)
                && PathExtensions.GetFileName(possibleRight).ToUpperInvariant().ContainsMatchingCase("RIGHT"),
                possibleRight, Side.Right);
        }

        private bool TrySetLeftIfNoLeft(string possibleLeft)
        {
            return TrySetOldIf(string.IsNullOrEmpty(Old)
                && PathExtensions.GetFileName(possibleLeft).ToUpperInvariant().ContainsMatchingCase("LEFT"),
                possibleLeft);
        }

        private bool TrySetOldIfNoLeft(string possibleOld)
        {
            return TrySetOldIf(string.IsNullOrEmpty(Old)
                && PathExtensions.GetFileName(possibleOld).ToUpperInvariant().ContainsMatchingCase("OLD"),
                possibleOld);
        }

        private bool TrySetNewIfNoNew(string possibleNew)
        {
            return TrySetOldIf(string.IsNullOrEmpty(New)
                && PathExtensions.GetFileName(possibleNew).ToUpperInvariant().ContainsMatchingCase("NEW"),
                possibleNew, Side.Right);
        }

        private bool TrySetOldIfOldEmpty(string possibleOld)
        {
            return TrySetOldIf(string.IsNullOrEmpty(Old), possibleOld);
        }

        private bool TryAssignNewIfNew(string possibleNew)
        {
            return TrySetOldIf(string.IsNullOrEmpty(New), possibleNew, Side.Right);
        }

        public (string, string) UseFileNameHeuristic(string[] paths)
        {
            foreach (var path in paths)
            {
                FileNameHeuristic(path);
            }
            return (Old, New);
        }

        private void FileNameHeuristic(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            // The order sets priority: LEFT, RIGHT, OLD, NEW, then the first free side. For
            // ["draft_new.docx", "draft_old.docx"], the first fills New and the second fills Old;
            // for ["a.docx", "b.docx"], a becomes Old and b New. A path that arrives when both
            // sides are set is dropped.
            var strategies = new List<Func<string, bool>>
            {
                TrySetLeftIfNoLeft,
                TrySetRightIfNoNew,
                TrySetOldIfNoLeft,
                TrySetNewIfNoNew,
                TrySetOldIfOldEmpty,
                TryAssignNewIfNew
            };

            // Any stops at the first strategy that returns true, and its result is discarded.
            strategies.Any(func => func(path));
        }
    }
}
