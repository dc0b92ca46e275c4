/*
 * Display names for five API regions, held as string constants so callers compare against one
 * fixed spelling each.
 */
namespace Lornetec.Dms.NetDocuments.Api;

public static class NetDocumentApiRegionConstants
{
    public const string UnitedStates = "United States";
    public const string UnitedKingdom = "United Kingdom";
    public const string Australia = "Australia";
    public const string Germany = "Germany";
    public const string Canada = "Canada";
}
