/*
 * Holds the cover-page and index-page counts recorded under a key.
 */
namespace Lornetec.Bind.Engine.Views.Numbering;

internal sealed record MeasuredFrontMatter(string Key, int CoverPages, int IndexPages);
