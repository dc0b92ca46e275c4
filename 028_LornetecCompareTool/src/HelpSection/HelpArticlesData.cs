/*
 * Deserialization target for help data: a version number and named pages.
 */
namespace Lornetec.CompareTool.HelpSection;


public class HelpArticlesData
{
    public int Version { get; set; }
    public Dictionary<string, string> Pages { get; set; }
}
