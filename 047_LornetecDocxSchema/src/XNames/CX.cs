/*
 * Defines the fixed XML names of the chartex namespace as public static fields. Each is made
 * during static initialization by joining NS with a literal local name spelled exactly like the
 * field. The first block holds element names, and the second holds schema type names with CT_ and
 * ST_ prefixes, kept as plain XName values. Both blocks are in ordinal, case-sensitive order. No
 * field can be reassigned after initialization, so every caller sees the same value for a given
 * field.
 */
using Lornetec.Xml;
namespace Lornetec.Docx.Schema.XNames
{
    public static class CX
    {
        /// <summary>
        /// C# runs static field initializers in textual order, so NS must stay above every field
        /// that uses it; a field moved above it would be built while NS is still null. NS is
        /// private, so outside code gets these names only through the public fields, and this URI
        /// string is the single place the namespace is spelled.
        /// </summary>
        static readonly XNamespace NS = (XNamespace)"http://schemas.microsoft.com/office/drawing/2014/chartex";
        
        /// <summary>
        /// To add a name, add a field whose name and literal match, and place it by ordinal order.
        /// XML names are case-sensitive, so the literal must match the markup exactly: axisId and
        /// axisid would be two different names. Renaming a field alone leaves the XML name
        /// unchanged, since only the literal decides it.
        /// </summary>
        public static readonly XName address = NS + "address";
        public static readonly XName aggregation = NS + "aggregation";
        public static readonly XName axis = NS + "axis";
        public static readonly XName axisId = NS + "axisId";
        /// <summary>
        /// Ordinal order compares character codes, so binCount and binSize come before binary: C
        /// (67) and S (83) are lower than a (97). A case-insensitive sort would move binary first,
        /// so new entries should follow the same ordinal rule to keep the block in one order.
        /// </summary>
        public static readonly XName binCount = NS + "binCount";
        public static readonly XName binSize = NS + "binSize";
        public static readonly XName binary = NS + "binary";
        public static readonly XName binning = NS + "binning";
        public static readonly XName catScaling = NS + "catScaling";
        public static readonly XName chart = NS + "chart";
        public static readonly XName chartData = NS + "chartData";
        public static readonly XName chartSpace = NS + "chartSpace";
        public static readonly XName clear = NS + "clear";
        public static readonly XName clrMapOvr = NS + "clrMapOvr";
        public static readonly XName copyright = NS + "copyright";
        public static readonly XName copyrights = NS + "copyrights";
        public static readonly XName data = NS + "data";
        public static readonly XName dataId = NS + "dataId";
        public static readonly XName dataLabel = NS + "dataLabel";
        public static readonly XName dataLabelHidden = NS + "dataLabelHidden";
        public static readonly XName dataLabels = NS + "dataLabels";
        public static readonly XName dataPt = NS + "dataPt";
        public static readonly XName entityType = NS + "entityType";
        public static readonly XName evenFooter = NS + "evenFooter";
        public static readonly XName evenHeader = NS + "evenHeader";
        /// <summary>
        /// Under XML namespaces a name is the pair of namespace and local part, so an ext or extLst
        /// element from another namespace is a different name from these fields even though the
        /// local part is the same.
        /// </summary>
        public static readonly XName ext = NS + "ext";
        public static readonly XName extLst = NS + "extLst";
        /// <summary>
        /// externalData follows extLst because L (76) sorts before e (101), and extremeValue
        /// follows externalData since e is lower than r.
        /// </summary>
        public static readonly XName externalData = NS + "externalData";
        public static readonly XName extremeValue = NS + "extremeValue";
        /// <summary>
        /// f, like v, pt, tx and nf below, is a short local part copied verbatim into the field
        /// name; the field adds no prefix or expansion to it.
        /// </summary>
        public static readonly XName f = NS + "f";
        public static readonly XName firstFooter = NS + "firstFooter";
        public static readonly XName firstHeader = NS + "firstHeader";
        public static readonly XName fmtOvr = NS + "fmtOvr";
        public static readonly XName fmtOvrs = NS + "fmtOvrs";
        public static readonly XName geoCache = NS + "geoCache";
        public static readonly XName geoChildEntities = NS + "geoChildEntities";
        /// <summary>
        /// Most query names come in triplets of separate fields, such as geoChildEntitiesQuery,
        /// geoChildEntitiesQueryResult and geoChildEntitiesQueryResults, where Result and Results
        /// differ by one trailing s. geoDataPointQuery is the exception, with no Result or Results
        /// field in this class.
        /// </summary>
        public static readonly XName geoChildEntitiesQuery = NS + "geoChildEntitiesQuery";
        public static readonly XName geoChildEntitiesQueryResult = NS + "geoChildEntitiesQueryResult";
        public static readonly XName geoChildEntitiesQueryResults = NS + "geoChildEntitiesQueryResults";
        public static readonly XName geoChildTypes = NS + "geoChildTypes";
        public static readonly XName geoData = NS + "geoData";
        public static readonly XName geoDataEntityQuery = NS + "geoDataEntityQuery";
        public static readonly XName geoDataEntityQueryResult = NS + "geoDataEntityQueryResult";
        public static readonly XName geoDataEntityQueryResults = NS + "geoDataEntityQueryResults";
        public static readonly XName geoDataPointQuery = NS + "geoDataPointQuery";
        public static readonly XName geoDataPointToEntityQuery = NS + "geoDataPointToEntityQuery";
        public static readonly XName geoDataPointToEntityQueryResult = NS + "geoDataPointToEntityQueryResult";
        public static readonly XName geoDataPointToEntityQueryResults = NS + "geoDataPointToEntityQueryResults";
        public static readonly XName geoEntity = NS + "geoEntity";
        public static readonly XName geoHierarchyEntity = NS + "geoHierarchyEntity";
        public static readonly XName geoLocation = NS + "geoLocation";
        public static readonly XName geoLocationQuery = NS + "geoLocationQuery";
        public static readonly XName geoLocationQueryResult = NS + "geoLocationQueryResult";
        public static readonly XName geoLocationQueryResults = NS + "geoLocationQueryResults";
        public static readonly XName geoLocations = NS + "geoLocations";
        public static readonly XName geoParentEntitiesQuery = NS + "geoParentEntitiesQuery";
        public static readonly XName geoParentEntitiesQueryResult = NS + "geoParentEntitiesQueryResult";
        public static readonly XName geoParentEntitiesQueryResults = NS + "geoParentEntitiesQueryResults";
        /// <summary>
        /// geoParentEntity comes after the geoParentEntities names because at the first differing
        /// character i (105) is lower than y (121).
        /// </summary>
        public static readonly XName geoParentEntity = NS + "geoParentEntity";
        public static readonly XName geoPolygon = NS + "geoPolygon";
        public static readonly XName geoPolygons = NS + "geoPolygons";
        /// <summary>
        /// geography ends the geo group after geoPolygons because P (80) is lower than g (103), so
        /// this position follows the ordinal rule.
        /// </summary>
        public static readonly XName geography = NS + "geography";
        public static readonly XName headerFooter = NS + "headerFooter";
        public static readonly XName idx = NS + "idx";
        public static readonly XName layoutPr = NS + "layoutPr";
        public static readonly XName legend = NS + "legend";
        public static readonly XName lvl = NS + "lvl";
        public static readonly XName majorGridlines = NS + "majorGridlines";
        public static readonly XName majorTickMarks = NS + "majorTickMarks";
        /// <summary>
        /// max, mid and min each pair with a separate Color field; the pairs interleave here only
        /// because of ordinal order, and the code makes no link between them.
        /// </summary>
        public static readonly XName max = NS + "max";
        public static readonly XName maxColor = NS + "maxColor";
        public static readonly XName mid = NS + "mid";
        public static readonly XName midColor = NS + "midColor";
        public static readonly XName min = NS + "min";
        public static readonly XName minColor = NS + "minColor";
        public static readonly XName minorGridlines = NS + "minorGridlines";
        public static readonly XName minorTickMarks = NS + "minorTickMarks";
        public static readonly XName nf = NS + "nf";
        /// <summary>
        /// numDim, numFmt and number sort as D (68), F (70), b (98), since capitals precede
        /// lowercase letters in ordinal order.
        /// </summary>
        public static readonly XName numDim = NS + "numDim";
        public static readonly XName numFmt = NS + "numFmt";
        public static readonly XName number = NS + "number";
        public static readonly XName oddFooter = NS + "oddFooter";
        public static readonly XName oddHeader = NS + "oddHeader";
        public static readonly XName pageMargins = NS + "pageMargins";
        public static readonly XName pageSetup = NS + "pageSetup";
        public static readonly XName parentLabelLayout = NS + "parentLabelLayout";
        public static readonly XName percent = NS + "percent";
        public static readonly XName plotArea = NS + "plotArea";
        public static readonly XName plotAreaRegion = NS + "plotAreaRegion";
        public static readonly XName plotSurface = NS + "plotSurface";
        public static readonly XName printSettings = NS + "printSettings";
        public static readonly XName pt = NS + "pt";
        public static readonly XName qualified = NS + "qualified";
        public static readonly XName regionLabelLayout = NS + "regionLabelLayout";
        public static readonly XName rich = NS + "rich";
        public static readonly XName separator = NS + "separator";
        public static readonly XName series = NS + "series";
        public static readonly XName spPr = NS + "spPr";
        public static readonly XName statistics = NS + "statistics";
        public static readonly XName strDim = NS + "strDim";
        public static readonly XName subtotals = NS + "subtotals";
        public static readonly XName tickLabels = NS + "tickLabels";
        public static readonly XName title = NS + "title";
        /// <summary>
        /// tx, txData and txPr share a prefix but are three distinct names, so a match by prefix
        /// would catch all three where a whole-name comparison catches one.
        /// </summary>
        public static readonly XName tx = NS + "tx";
        public static readonly XName txData = NS + "txData";
        public static readonly XName txPr = NS + "txPr";
        public static readonly XName units = NS + "units";
        public static readonly XName unitsLabel = NS + "unitsLabel";
        public static readonly XName v = NS + "v";
        public static readonly XName valScaling = NS + "valScaling";
        public static readonly XName valueColorPositions = NS + "valueColorPositions";
        public static readonly XName valueColors = NS + "valueColors";
        /// <summary>
        /// visibility closes the element block; the CT_DataLabelVisibilities and
        /// CT_SeriesElementVisibilities type names below share its stem but are separate fields.
        /// </summary>
        public static readonly XName visibility = NS + "visibility";

        /// <summary>
        /// The type names are plain XName values, unlike CP.CT_CoreProperties, which is cast to
        /// ComplexTypeReference; where a ComplexTypeReference is expected, cast one the same way.
        /// They share the chartex namespace with the element names, so CT_Axis and axis differ only
        /// in local part.
        /// </summary>
        public static readonly XName CT_Address = NS + "CT_Address";
        public static readonly XName CT_Aggregation = NS + "CT_Aggregation";
        public static readonly XName CT_Axis = NS + "CT_Axis";
        /// <summary>
        /// Type names and element names don't pair one to one: the element block has a single title
        /// field while this block has both CT_AxisTitle and CT_ChartTitle, so one field can't be
        /// derived from the other by its stem.
        /// </summary>
        public static readonly XName CT_AxisTitle = NS + "CT_AxisTitle";
        public static readonly XName CT_AxisUnits = NS + "CT_AxisUnits";
        public static readonly XName CT_AxisUnitsLabel = NS + "CT_AxisUnitsLabel";
        public static readonly XName CT_Binning = NS + "CT_Binning";
        public static readonly XName CT_CategoryAxisScaling = NS + "CT_CategoryAxisScaling";
        public static readonly XName CT_Chart = NS + "CT_Chart";
        public static readonly XName CT_ChartData = NS + "CT_ChartData";
        public static readonly XName CT_ChartSpace = NS + "CT_ChartSpace";
        public static readonly XName CT_ChartTitle = NS + "CT_ChartTitle";
        public static readonly XName CT_Clear = NS + "CT_Clear";
        public static readonly XName CT_Copyrights = NS + "CT_Copyrights";
        public static readonly XName CT_Data = NS + "CT_Data";
        public static readonly XName CT_DataId = NS + "CT_DataId";
        public static readonly XName CT_DataLabel = NS + "CT_DataLabel";
        public static readonly XName CT_DataLabelHidden = NS + "CT_DataLabelHidden";
        public static readonly XName CT_DataLabelVisibilities = NS + "CT_DataLabelVisibilities";
        public static readonly XName CT_DataLabels = NS + "CT_DataLabels";
        public static readonly XName CT_DataPoint = NS + "CT_DataPoint";
        public static readonly XName CT_Extension = NS + "CT_Extension";
        public static readonly XName CT_ExtensionList = NS + "CT_ExtensionList";
        public static readonly XName CT_ExternalData = NS + "CT_ExternalData";
        /// <summary>
        /// CT_ExtremeValueColorPosition, CT_NumberColorPosition and CT_PercentageColorPosition
        /// reuse the stems of the extremeValue, number and percent element names, but they are type
        /// names, not element names.
        /// </summary>
        public static readonly XName CT_ExtremeValueColorPosition = NS + "CT_ExtremeValueColorPosition";
        public static readonly XName CT_FormatOverride = NS + "CT_FormatOverride";
        public static readonly XName CT_FormatOverrides = NS + "CT_FormatOverrides";
        public static readonly XName CT_Formula = NS + "CT_Formula";
        public static readonly XName CT_GeoCache = NS + "CT_GeoCache";
        public static readonly XName CT_GeoChildEntities = NS + "CT_GeoChildEntities";
        public static readonly XName CT_GeoChildEntitiesQuery = NS + "CT_GeoChildEntitiesQuery";
        public static readonly XName CT_GeoChildEntitiesQueryResult = NS + "CT_GeoChildEntitiesQueryResult";
        public static readonly XName CT_GeoChildEntitiesQueryResults = NS + "CT_GeoChildEntitiesQueryResults";
        public static readonly XName CT_GeoChildTypes = NS + "CT_GeoChildTypes";
        public static readonly XName CT_GeoData = NS + "CT_GeoData";
        public static readonly XName CT_GeoDataEntityQuery = NS + "CT_GeoDataEntityQuery";
        public static readonly XName CT_GeoDataEntityQueryResult = NS + "CT_GeoDataEntityQueryResult";
        public static readonly XName CT_GeoDataEntityQueryResults = NS + "CT_GeoDataEntityQueryResults";
        public static readonly XName CT_GeoDataPointQuery = NS + "CT_GeoDataPointQuery";
        public static readonly XName CT_GeoDataPointToEntityQuery = NS + "CT_GeoDataPointToEntityQuery";
        public static readonly XName CT_GeoDataPointToEntityQueryResult = NS + "CT_GeoDataPointToEntityQueryResult";
        public static readonly XName CT_GeoDataPointToEntityQueryResults = NS + "CT_GeoDataPointToEntityQueryResults";
        public static readonly XName CT_GeoEntity = NS + "CT_GeoEntity";
        public static readonly XName CT_GeoHierarchyEntity = NS + "CT_GeoHierarchyEntity";
        public static readonly XName CT_GeoLocation = NS + "CT_GeoLocation";
        public static readonly XName CT_GeoLocationQuery = NS + "CT_GeoLocationQuery";
        public static readonly XName CT_GeoLocationQueryResult = NS + "CT_GeoLocationQueryResult";
        public static readonly XName CT_GeoLocationQueryResults = NS + "CT_GeoLocationQueryResults";
        public static readonly XName CT_GeoLocations = NS + "CT_GeoLocations";
        public static readonly XName CT_GeoParentEntitiesQuery = NS + "CT_GeoParentEntitiesQuery";
        public static readonly XName CT_GeoParentEntitiesQueryResult = NS + "CT_GeoParentEntitiesQueryResult";
        public static readonly XName CT_GeoParentEntitiesQueryResults = NS + "CT_GeoParentEntitiesQueryResults";
        public static readonly XName CT_GeoParentEntity = NS + "CT_GeoParentEntity";
        public static readonly XName CT_GeoPolygon = NS + "CT_GeoPolygon";
        public static readonly XName CT_GeoPolygons = NS + "CT_GeoPolygons";
        public static readonly XName CT_Geography = NS + "CT_Geography";
        public static readonly XName CT_Gridlines = NS + "CT_Gridlines";
        public static readonly XName CT_HeaderFooter = NS + "CT_HeaderFooter";
        public static readonly XName CT_Legend = NS + "CT_Legend";
        public static readonly XName CT_NumberColorPosition = NS + "CT_NumberColorPosition";
        public static readonly XName CT_NumberFormat = NS + "CT_NumberFormat";
        public static readonly XName CT_NumericDimension = NS + "CT_NumericDimension";
        public static readonly XName CT_NumericLevel = NS + "CT_NumericLevel";
        public static readonly XName CT_NumericValue = NS + "CT_NumericValue";
        public static readonly XName CT_PageMargins = NS + "CT_PageMargins";
        public static readonly XName CT_PageSetup = NS + "CT_PageSetup";
        public static readonly XName CT_ParentLabelLayout = NS + "CT_ParentLabelLayout";
        public static readonly XName CT_PercentageColorPosition = NS + "CT_PercentageColorPosition";
        public static readonly XName CT_PlotArea = NS + "CT_PlotArea";
        public static readonly XName CT_PlotAreaRegion = NS + "CT_PlotAreaRegion";
        public static readonly XName CT_PlotSurface = NS + "CT_PlotSurface";
        public static readonly XName CT_PrintSettings = NS + "CT_PrintSettings";
        public static readonly XName CT_RegionLabelLayout = NS + "CT_RegionLabelLayout";
        /// <summary>
        /// CT_RelId has no element field with a matching stem in this class; it appears here only
        /// as a type name.
        /// </summary>
        public static readonly XName CT_RelId = NS + "CT_RelId";
        public static readonly XName CT_Series = NS + "CT_Series";
        public static readonly XName CT_SeriesElementVisibilities = NS + "CT_SeriesElementVisibilities";
        public static readonly XName CT_SeriesLayoutProperties = NS + "CT_SeriesLayoutProperties";
        public static readonly XName CT_Statistics = NS + "CT_Statistics";
        public static readonly XName CT_StringDimension = NS + "CT_StringDimension";
        public static readonly XName CT_StringLevel = NS + "CT_StringLevel";
        public static readonly XName CT_StringValue = NS + "CT_StringValue";
        public static readonly XName CT_SubtotalIndex = NS + "CT_SubtotalIndex";
        public static readonly XName CT_Subtotals = NS + "CT_Subtotals";
        public static readonly XName CT_Text = NS + "CT_Text";
        public static readonly XName CT_TextData = NS + "CT_TextData";
        public static readonly XName CT_TickLabels = NS + "CT_TickLabels";
        public static readonly XName CT_TickMarks = NS + "CT_TickMarks";
        public static readonly XName CT_ValueAxisScaling = NS + "CT_ValueAxisScaling";
        public static readonly XName CT_ValueColorEndPosition = NS + "CT_ValueColorEndPosition";
        public static readonly XName CT_ValueColorMiddlePosition = NS + "CT_ValueColorMiddlePosition";
        public static readonly XName CT_ValueColorPositions = NS + "CT_ValueColorPositions";
        public static readonly XName CT_ValueColors = NS + "CT_ValueColors";
        /// <summary>
        /// The ST_ names come last because S (83) is higher than C (67); ST_AxisId and
        /// ST_EntityType share stems with the axisId and entityType element fields, which are
        /// separate names in the same namespace.
        /// </summary>
        public static readonly XName ST_AxisId = NS + "ST_AxisId";
        public static readonly XName ST_EntityType = NS + "ST_EntityType";
    }
}
