using System;
using System.Threading.Tasks;

namespace Lornetec.Sweeper.UI.Ipc;

/// <summary>One seam for the main-thread dispatch the resolvers need.</summary>
internal interface IUiDispatcher
{
	/// <summary>Runs <paramref name="work"/> on the UI thread and returns its result.</summary>
	Task<T> InvokeAsync<T>(Func<T> work);
}
