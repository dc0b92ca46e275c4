/*
 * Keeps one slot per page of the document, fills a slot with a page wrapper on first access, and
 * inserts slots when pages are created, imported or copied. Reads use the page-list read lock and
 * switch to the write lock only when a slot is empty. Structural changes take the dispose guard,
 * the thread-unsafe-library write lock, the structural-tree write lock and the page-list write
 * lock, in that order. They then renumber the wrappers that moved, and the purge flag reads false
 * while a page goes in before the end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Concurrency;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Extensions;
using ResourceManager = Lornetec.Utilities.NetStandard.Concurrency.ResourceManager;

namespace Lornetec.PDF.PDFium
{
	public partial class PDFiumDocument
	{
		private partial class PageCollection : IReadOnlyList<InternalPage>
		{
			#region Fields, Properties and Constants

			private PageCollectionResources? _resources;

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			private PageCollectionResources Res() => _resources ?? (_resources = new(_document._documentResources));

			private readonly PDFiumDocument _document;
			private int _pageCount;
			private readonly List<InternalPage?> _pages;

			private bool _purgeNecessaryFlag = true;

			#endregion

			#region Constructors

			public PageCollection(PDFiumDocument document)
			{
				_document = document;
				_pageCount = _document._partialPageCount;

				// Slots start as nulls up to the known count, with spare capacity for a few
				// additions; for example, 3 pages give capacity 5 and 10 pages give 16.
				_pages = new(_pageCount < 4 ? _pageCount + 2 : _pageCount + 6);
				_pages.AddRange(Enumerable.Repeat((InternalPage?)null, _pageCount));
			}

			#endregion

			#region Properties

			/// <summary>
			/// Volatile reads let callers see the latest count and flag without taking the
			/// page-list lock.
			/// </summary>
			public int Count => Volatile.Read(in _pageCount);

			public bool PurgeNecessary => Volatile.Read(in _purgeNecessaryFlag);

			#endregion

			#region Get Pages

			public InternalPage this[int index]
			{
				get
				{
					using (_document.PreventDispose())
					{
						// On a miss under the read lock, the code takes the write lock and
						// Page_RAW_New checks the slot again, so threads racing on one index get
						// the same wrapper. An out-of-range index throws from Page_RAW before any
						// write lock is taken.
						using (Res().PageList.Read.Acquire())
						{
							var page = Page_RAW(index);
							if (page != null)
							{
								return page;
							}
						}

						using (Res().PageList.Write.Acquire())
						{
							return Page_RAW_New(index);
						}
					}
				}
			}

			public Size PageSize(int index, bool forceLoad = false)
			{
				using (_document.PreventDispose())
				{
					LockableDisposableBase.DisposeLock? pageDisposeLock = null;

					try
					{
						InternalPage? page;
						using (Res().PageList.Read.Acquire())
						{
							page = Page_RAW(index);
							// The page's dispose guard is taken while the list lock is still held,
							// so the page cannot be disposed between the lookup and the size
							// query; the finally block releases it.
							pageDisposeLock = page?.PreventDispose();
						}

						if (page == null)
						{
							using (Res().PageList.Write.Acquire())
							{
								page = Page_RAW_New(index);
								pageDisposeLock = page.PreventDispose();
							}
						}

						return page._PageSize(forceLoad);
					}
					finally
					{
						pageDisposeLock?.Dispose();
					}
				}
			}

			#endregion

			#region Get Pages (RAW + RAW_New)

			private InternalPage? Page_RAW(int index)
			{
				if (index < 0 || index >= _pageCount)
					throw new ArgumentOutOfRangeException(nameof(index), index, "`index` is out of bounds.");

				return _pages[index];
			}

			private InternalPage Page_RAW_New(int index)
			{
				// Only the upper bound is checked here; the list indexer itself rejects a negative
				// index.
				if (index >= _pageCount)
					throw new ArgumentOutOfRangeException(nameof(index), index, "`index` is out of bounds.");

				var page = _pages[index];

				if (page == null)
				{
					page = new(this, Res(), _document, index);
					_pages[index] = page;
				}

				return page;
			}

			#endregion

			#region Create Pages

			public InternalPage Create(int index, Size size)
			{
				// A negative index becomes 0 and one past the end becomes an append. With 5 pages,
				// Create(2) inserts the native page at 2, raises the count to 6 and renumbers old
				// pages 2–4 as 3–5. Create(9) appends at 5.
				if (index < 0)
					index = 0;

				InternalPage page;

				using (_document.PreventDispose())
				using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
				using (_document._documentResources.StructuralTreeAccess().Write.Acquire())
				using (Res().PageList.Write.Acquire())
				{
					try
					{
						if (index < _pageCount)
						{
							// Needed to be done before the page was created
							Volatile.Write(ref _purgeNecessaryFlag, false);
						}
						else
						{
							index = _pageCount;
						}

						var handle = API.FPDFPage_New(_document._handle, index, size.Width, size.Height);
						page = new(this, Res(), _document, index >= _pageCount ? _pageCount : index, handle);

						_pageCount++;

						if (index == _pageCount - 1)
						{
							// Happy path: Adding to the end, no shifting of existing pages/page-indexes needed
							_pages.Add(page);
						}
						else
						{
							_pages.Insert(index, page);
							FixBoundPageIndexes(index + 1);
						}
					}
					finally
					{
						// Restored even if native page creation throws.
						Volatile.Write(ref _purgeNecessaryFlag, true);
					}
				}

				return page;
			}

			/// <summary>
			/// Always appends at the current count, so no renumbering or purge-flag change is
			/// needed.
			/// </summary>
			public InternalPage Create_Internal(Size size)
			{
				InternalPage page;

				using (_document.PreventDispose())
				using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
				using (_document._documentResources.StructuralTreeAccess().Write.Acquire())
				using (Res().PageList.Write.Acquire())
				{
					var handle = API.FPDFPage_New(_document._handle, _pageCount, size.Width, size.Height);
					page = new(this, Res(), _document, index: _pageCount, handle);

					_pageCount++;
					_pages.Add(page);
				}

				return page;
			}

			#endregion

			#region Import Pages

			private void ImportPages_RAW(int index, PDFiumDocument source, IEnumerable<int> pageIndexes)
			{
				API.FPDF_ImportPages(_document._handle, source._handle, pageIndexes, index);
			}

			/// <summary>
			/// Takes no document-level locks of its own and relies on its caller for the list and
			/// tree locks, as CopyAt provides them for the single-page overload.
			/// </summary>
			private IEnumerable<InternalPage> ImportPages(int index, PDFiumDocument source, ICollection<int> pageIndexes)
			{
				try
				{
					if (index < 0)
						index = 0;

					if (index >= _pageCount)
						index = _pageCount;
					else
						Volatile.Write(ref _purgeNecessaryFlag, false);

					using (ResourceManager.Acquire(pageIndexes.Select(for_page_index => source[for_page_index].Res().Content.Read)))
						ImportPages_RAW(index, source, pageIndexes);

					var result = new List<InternalPage>();
					// One handle-less wrapper is made per imported page, at consecutive indexes.
					// With 4 pages, importing 3 at index 1 fills slots 1–3, raises the count to 7
					// and renumbers old pages 1–3 as 4–6.
					for (var i = 0; i < pageIndexes.Count; i++)
						result.Add(new(this, Res(), _document, index: index + i));

					if (index == _pageCount)
					{
						// Happy path: Add to the end, no shifting of existing pages/page-indexes needed
						_pages.AddRange(result);
						_pageCount += pageIndexes.Count;
					}
					else
					{
						_pages.InsertRange(index, result);
						_pageCount += pageIndexes.Count;
						FixBoundPageIndexes(index + pageIndexes.Count);
					}

					Assert.That(_pageCount == _pages.Count, "_pageCount == _pageManagers.Count");
					return result;
				}
				finally
				{
					Volatile.Write(ref _purgeNecessaryFlag, true);
				}
			}

			private InternalPage ImportPages(int index, PDFiumDocument source, int pageIndex)
			{
				try
				{
					if (index < 0)
						index = 0;

					if (index >= _pageCount)
						index = _pageCount;
					else
						Volatile.Write(ref _purgeNecessaryFlag, false);

					// Page_RAW_New creates the source wrapper if its slot is empty, so there is a
					// content lock to take.
					using (source.Pages_Internal().Page_RAW_New(pageIndex).Res().Content.Read.Acquire())
						ImportPages_RAW(index, source, new[] { pageIndex });

					var result = new InternalPage(this, Res(), _document, index);

					_pageCount++;

					if (index == _pageCount - 1)
					{
						// Happy path: Add to the end, no shifting of existing pages/page-indexes needed
						_pages.Add(result);
					}
					else
					{
						_pages.Insert(index, result);
						FixBoundPageIndexes(index + 1);
					}

					return result;
				}
				finally
				{
					Volatile.Write(ref _purgeNecessaryFlag, true);
				}
			}

			public InternalPage CopyAt(int insertIndex, Page pageToCopy)
			{
				if (insertIndex < 0)
					insertIndex = 0;

				// Copying within one document takes both write locks as a single combined
				// acquisition.
				if (pageToCopy.Document == _document)
				{
					using (_document.PreventDispose())
					using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
					using (_document._documentResources.StructuralTreeAccess().Write.And(Res().PageList.Write).Acquire())
						return ImportPages(insertIndex, _document, pageToCopy.PageIndex);
				}

				var source = pageToCopy.Document;

				using (_document.PreventDispose())
				using (source.PreventDispose())
				{
					var firstAccess  = _document._documentResources.StructuralTreeAccess().Write.And(Res().PageList.Write);
					var secondAccess = source._documentResources.StructuralTreeAccess().Read.And(source.Pages_Internal().Res().PageList.Read);

					// The locks of the two documents are taken in an order set by CompareTo, so
					// two copies running in opposite directions between the same pair cannot each
					// wait on the other's locks.
					if (_document.CompareTo(source) < 0)
						(firstAccess, secondAccess) = (secondAccess, firstAccess);

					using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
					using (firstAccess.Acquire())
					using (secondAccess.Acquire())
						return ImportPages(insertIndex, source, pageToCopy.PageIndex);
				}
			}

			#endregion

			#region Bound Page Maintenance

			/// <summary>
			/// Renumbers the wrappers from startIndex to the end and skips empty slots, which get
			/// their index when created. An out-of-range index calls Debugger.Break and the loop
			/// carries on.
			/// </summary>
			private void FixBoundPageIndexes(int startIndex)
			{
				Assert.That(_pages.Count == _pageCount, "_pageManagers.Count == _pageCount");
				for (var i = startIndex; i < _pageCount; i++)
				{
					try
					{
						assign(i);
					}
					catch (ArgumentOutOfRangeException)
					{
						// _pages and/or _pageManagers sizes unexpectedly got out of sync for some reason
						// Break into the debugger, but proceed
						Debugger.Break();
					}
				}

				// validate is passed to ExecutionFlags.RunDebug. It checks that each filled slot's
				// wrapper reports its own slot index and that no wrapper appears in two slots.
				ExecutionFlags.RunDebug(validate);

				void assign(int i)
				{
					_pages[i]?.UpdatePageIndex(i);
				}

				void validate()
				{
					var visited = new HashSet<InternalPage>();
					for (var i = 0; i < _pageCount; i++)
					{
						var page = Page_RAW(i);
						if (page == null)
							continue;
						Assert.That(page.PageIndex == i, $"page.{nameof(page.PageIndex)} == {i}");
						Assert.That(visited.Add(page));
					}
				}
			}

			#endregion
		}
	}
}
