/*
 * One index row: a title, the output page it targets, and how many pages it spans.
 */
namespace Lornetec.Sweeper.Engine;

using Lornetec.PDF.Qpdf.Models;

readonly record struct BundleIndexEntry(
    string  Title,
    QPdfPage TargetPage,
    int     PageCount);
