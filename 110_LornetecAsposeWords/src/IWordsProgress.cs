/*
 * Callbacks that report progress while a document loads, lays out pages and saves.
 */
using Aspose.Words.Layout;

namespace Lornetec.Aspose.Words
{
    public interface IWordsProgress
    {
        void Loading(double percent);

        void Layout(PageLayoutEvent e, int pageIndex);

        void Saving(double percent);
    }
}
