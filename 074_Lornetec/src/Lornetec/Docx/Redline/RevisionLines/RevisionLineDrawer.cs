/*
 * Adds revision lines to a Word file. It calls the activator first, then builds a
 * RevisionLineDrawer2 from the input path and style options, inserts the lines and saves the
 * result to outPath.
 */
using Lornetec.Aspose.Words;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Files;
using RevisionLines;

namespace Lornetec.Docx.Redline.RevisionLines
{
  public class RevisionLineDrawer
  {
    private readonly WordsActivator wordsActivator;

    public RevisionLineDrawer(WordsActivator wordsActivator)
    {
      this.wordsActivator = wordsActivator;
    }

    public void AddRevisionLines(FilePath path, RedlineRevisedLineStyle options, FilePath outPath)
    {
      wordsActivator.Activate();
      RevisionLineDrawer2 task = new RevisionLineDrawer2(path, options);
      task.InsertRevisionLines();
      task.SaveDocument(outPath);
    }
  }
}
