using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.Dms.SharePoint.Graph;

/// <summary>
/// Streams the items of a paged Graph collection: fetches the first page (next link null), yields
/// its items, then follows each page's next link until a page has none.
/// </summary>
public static class PagedAsyncEnumerable
{
	public static async IAsyncEnumerable<TItem> EnumerateAsync<TPage, TItem>(
		Func<string?, CancellationToken, Task<TPage?>> getPage,
		Func<TPage, IReadOnlyList<TItem>?> pickItems,
		Func<TPage, string?> pickNextLink,
		[EnumeratorCancellation] CancellationToken ct = default)
		where TPage : class
	{
		string? nextLink = null;
		do
		{
			ct.ThrowIfCancellationRequested();
			TPage? page = await getPage(nextLink, ct).ConfigureAwait(false);
			if (page is null)
				yield break;

			IReadOnlyList<TItem>? items = pickItems(page);
			if (items is not null)
			{
				foreach (TItem item in items)
					yield return item;
			}

			nextLink = pickNextLink(page);
		}
		while (!string.IsNullOrEmpty(nextLink));
	}
}
