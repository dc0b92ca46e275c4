#nullable enable

using Lornetec.ThirdParty.License;
using log4net;
using pdftron;
using pdftron.PDF;

namespace Lornetec.PDF.Tuner;

/// <summary>
/// Structure info from one PDF for comparison.
/// </summary>
/// <param name="HasStructTreeRoot">Whether the PDF has a StructTreeRoot in its catalog.</param>
/// <param name="HasMarkInfo">Whether the PDF has a MarkInfo entry in its catalog.</param>
/// <param name="StructParentsCount">Number of pages with a StructParents entry.</param>
/// <param name="TopLevelElementTypes">Types of top-level structure elements (e.g. "Document", "Part", "Sect").</param>
public record PdfStructureInfo(
    bool HasStructTreeRoot,
    bool HasMarkInfo,
    int StructParentsCount,
    IReadOnlyList<string> TopLevelElementTypes);

/// <summary>
/// Result of comparing structure info from two PDFs.
/// </summary>
/// <param name="AreCompatible">Whether the structure trees are compatible.</param>
/// <param name="ShouldStripLeft">Whether the left PDF should have its structure tags stripped before comparison.</param>
/// <param name="ShouldStripRight">Whether the right PDF should have its structure tags stripped before comparison.</param>
public record PdfStructureCompatibility(bool AreCompatible, bool ShouldStripLeft, bool ShouldStripRight);

/// <summary>
/// Inspects and compares PDF structure trees to assess their compatibility.
/// </summary>
public class PdfStructureAnalyzer
{
	private static readonly ILog Logger = LogManager.GetLogger(typeof(PdfStructureAnalyzer));
	/// <summary>
	/// Initialization runs at most once per analyzer; a failure is cached as false, so later calls
	/// throw rather than retry.
	/// </summary>
	private readonly Lazy<bool> m_initialized;

	public PdfStructureAnalyzer(LicenseRepository licenseRepository)
	{
		m_initialized = new Lazy<bool>(() =>
		{
			try
			{
				PDFNet.Initialize(licenseRepository.GetApryseLicense());
				return true;
			}
			catch (Exception e)
			{
				Logger.Error("Failed to initialize Apryse for structure analysis", e);
				return false;
			}
		});
	}

	/// <summary>
	/// Call before Analyze or StripStructureTags; throws when Apryse could not be initialized.
	/// </summary>
	public void EnsureInitialized()
	{
		if (!m_initialized.Value)
		{
			throw new InvalidOperationException("Could not initialize Apryse for PDF structure analysis");
		}
	}

	/// <summary>
	/// Analyzes the structure trees of a PDF.
	/// Does not take ownership of the PDFDoc.
	/// </summary>
	public PdfStructureInfo Analyze(PDFDoc pdf)
	{
		// Reads the catalog straight from the trailer, so a file without a Root yields no
		// structure, zero-free MarkInfo and no top-level types.
		var catalog = pdf.GetSDFDoc().GetTrailer().FindObj("Root");

		var hasStructTreeRoot = catalog?.FindObj("StructTreeRoot") != null;
		var hasMarkInfo = catalog?.FindObj("MarkInfo") != null;

		var structParentsCount = 0;
		// Pages are 1-based in PDFNet, so the loop runs from 1 through the page count inclusive.
		for (var i = 1; i <= pdf.GetPageCount(); i++)
		{
			var page = pdf.GetPage(i);
			var structParents = page.GetSDFObj().FindObj("StructParents");
			if (structParents != null)
			{
				structParentsCount++;
			}
		}

		var topLevelTypes = new List<string>();
		var structTreeRoot = catalog?.FindObj("StructTreeRoot");
		if (structTreeRoot != null)
		{
			// StructTreeRoot.K is the list of children - either a single element or an array
			var kObj = structTreeRoot.FindObj("K");
			if (kObj != null)
			{
				if (kObj.IsArray())
				{
					// Children without an S name, such as marked-content references, are skipped
					// rather than recorded.
					for (var i = 0; i < kObj.Size(); i++)
					{
						var child = kObj.GetAt(i);
						var sName = child?.FindObj("S")?.GetName();
						if (sName != null)
						{
							topLevelTypes.Add(sName);
						}
					}
				}
				else if (kObj.IsDict())
				{
					var sName = kObj.FindObj("S")?.GetName();
					if (sName != null)
					{
						topLevelTypes.Add(sName);
					}
				}
			}
		}

		return new PdfStructureInfo(hasStructTreeRoot, hasMarkInfo, structParentsCount, topLevelTypes);
	}

	/// <summary>
	/// Compares structure info from two PDFs and returns compatibility result.
	/// </summary>
	public PdfStructureCompatibility Compare(PdfStructureInfo left, PdfStructureInfo right)
	{
		var leftHasStructure = left.HasStructTreeRoot;
		var rightHasStructure = right.HasStructTreeRoot;

		// Two untagged files are treated as compatible; nothing needs stripping.
		if (!leftHasStructure && !rightHasStructure)
		{
			return new PdfStructureCompatibility(AreCompatible: true, ShouldStripLeft: false, ShouldStripRight: false);
		}

		// When only one side is tagged, only that side is stripped so both reach comparison
		// untagged.
		if (leftHasStructure && !rightHasStructure)
		{
			return new PdfStructureCompatibility(AreCompatible: false, ShouldStripLeft: true, ShouldStripRight: false);
		}

		if (!leftHasStructure && rightHasStructure)
		{
			return new PdfStructureCompatibility(AreCompatible: false, ShouldStripLeft: false, ShouldStripRight: true);
		}

		// Both have structure trees - check compatibility

		// Check: Same top-level structure element types (order-independent)
		var leftTopLevel = new HashSet<string>(left.TopLevelElementTypes);
		var rightTopLevel = new HashSet<string>(right.TopLevelElementTypes);
		// Duplicates collapse, so [Document, Document] matches [Document]; an empty list matches
		// only another empty list.
		var topLevelMatch = leftTopLevel.SetEquals(rightTopLevel);

		// Check: Same MarkInfo declaration
		var markInfoMatch = left.HasMarkInfo == right.HasMarkInfo;

		// Check: Both have StructParents OR both don't
		var bothHaveStructParents = left.StructParentsCount > 0 && right.StructParentsCount > 0;
		var neitherHasStructParents = left.StructParentsCount == 0 && right.StructParentsCount == 0;
		// Only presence is compared, not the count: 3 pages against 40 pages still matches.
		var structParentsMatch = bothHaveStructParents || neitherHasStructParents;

		if (topLevelMatch && markInfoMatch && structParentsMatch)
		{
			return new PdfStructureCompatibility(AreCompatible: true, ShouldStripLeft: false, ShouldStripRight: false);
		}

		Logger.Info(
			$"Both PDFs tagged but incompatible: " +
			$"topLevelTypes={topLevelMatch} (left=[{string.Join(",", left.TopLevelElementTypes)}] right=[{string.Join(",", right.TopLevelElementTypes)}]), " +
			$"markInfo={markInfoMatch}, structParents={structParentsMatch} (left={left.StructParentsCount} right={right.StructParentsCount})");

		// Any mismatch strips both sides, never just one, so neither file keeps tags the other
		// lacks.
		return new PdfStructureCompatibility(AreCompatible: false, ShouldStripLeft: true, ShouldStripRight: true);
	}

	/// <summary>
	/// Removes StructTreeRoot, MarkInfo, and StructParents from a PDF.
	/// This makes the PDF appear untagged to Apryse.
	/// Does not take ownership of the PDFDoc.
	/// </summary>
	public void StripStructureTags(PDFDoc pdf)
	{
		var sdfDoc = pdf.GetSDFDoc();
		var trailer = sdfDoc.GetTrailer();
		var catalog = trailer.FindObj("Root");

		if (catalog == null)
		{
			return;
		}

		// Remove StructTreeRoot from catalog
		if (catalog.FindObj("StructTreeRoot") != null)
		{
			// StructTreeRoot and MarkInfo are both erased so the file no longer reads as tagged;
			// the tree objects may stay in the file until a save removes unused objects.
			catalog.Erase("StructTreeRoot");
			Logger.Debug("Removed StructTreeRoot from catalog");
		}

		// Remove MarkInfo from catalog
		if (catalog.FindObj("MarkInfo") != null)
		{
			catalog.Erase("MarkInfo");
			Logger.Debug("Removed MarkInfo from catalog");
		}

		// Remove StructParents from all pages
		var pageCount = pdf.GetPageCount();
		// Page-level StructParents keys point into the removed tree, so they are dropped on every
		// page too.
		for (var i = 1; i <= pageCount; i++)
		{
			var page = pdf.GetPage(i);
			var pageObj = page.GetSDFObj();
			var structParents = pageObj.FindObj("StructParents");
			if (structParents != null)
			{
				pageObj.Erase("StructParents");
			}
		}

		Logger.Debug("Stripped all structure tags from PDF");
	}
}
