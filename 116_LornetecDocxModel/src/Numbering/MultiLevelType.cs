/*
 * Lists whether a numbering definition is single-level, multilevel or hybrid.
 */
namespace Lornetec.Docx.Model.Numbering;

public enum MultiLevelType
{
    SingleLevel,
    Multilevel,
    HybridMultilevel,
}
