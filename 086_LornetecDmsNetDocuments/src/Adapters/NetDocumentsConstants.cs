/*
 * Shared numeric limits: a 1000-character filename cap and 100-character ComApi path length.
 */
namespace Lornetec.Dms.NetDocuments.Adapters;

public static class NetDocumentsConstants
{
    public const int FilenameCharacterLimit = 1000;
    public const int ComApiMaxPathLength = 100;
}
