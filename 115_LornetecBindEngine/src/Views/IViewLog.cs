/*
 * Read side for views: view operations, a mark's info by id, find runs, and document versions
 * being rederived.
 */
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

internal interface IViewLog
{
    IReadOnlyList<ViewOp> ViewOps();
    MarkInfo InfoOf(string markId);
    IReadOnlyList<FindRunDto> FindRuns();
    IReadOnlyCollection<DocumentVersionRef> Rederiving();
}
