/*
 * Holds one page's inputs for a whitespace reconstruction run: document path, page size, block
 * fragments, page index and obstacles. All are set once in the constructor and exposed only
 * through getters.
 */
using JetBrains.Annotations;

namespace Lornetec.PDF.PDFiumTextExtraction
{
  /// <summary>
  /// DTO containing the data needed to run one whitespace reconstruction processor.
  /// </summary>
  public class WhitespaceReconstructorInputPageData
  {
    private readonly string m_documentFilePath;
    private readonly PDF.Common.Primitives.Size m_pageSize;
    /// <summary>
    /// The array is stored and returned by reference, so the constructor's caller and every reader
    /// share the same elements.
    /// </summary>
    private readonly BlockFragment[] m_blockFragments;
    private readonly int m_pageIndex;
    private readonly PDFiumTextExtraction.Obstacles.HorizontalAndVerticalObstacles m_obstacles;

    [PublicAPI]
    public WhitespaceReconstructorInputPageData(
      string documentFilePath,
      PDF.Common.Primitives.Size pageSize,
      BlockFragment[] blockFragments,
      int pageIndex,
      PDFiumTextExtraction.Obstacles.HorizontalAndVerticalObstacles obstacles)
    {
      m_documentFilePath = documentFilePath;
      m_pageSize = pageSize;
      m_blockFragments = blockFragments;
      m_pageIndex = pageIndex;
      m_obstacles = obstacles;
    }

    public string DocumentFilePath => m_documentFilePath;
    public PDF.Common.Primitives.Size PageSize => m_pageSize;
    public BlockFragment[] BlockFragments => m_blockFragments;
    public int PageIndex => m_pageIndex;
    public PDFiumTextExtraction.Obstacles.HorizontalAndVerticalObstacles HorizontalAndVerticalObstacles => m_obstacles;
  }
}
