using System;
using Lornetec.Aspose.Words;
using Aspose.Words.Layout;
using Lornetec.Bind.Conversion;

namespace Lornetec.Bind.Progress
{
	/// <summary>
	/// Aspose's progress contract mapped onto a conversion's progress. Loading fills the first fifth of what lies
	/// above the floor. Layout approaches seven tenths. Pagination and saving then run on to the end.
	/// </summary>
	internal sealed class WordsProgressReporter(ConvertProgress progress, double floor = 0) : IWordsProgress
	{
		/// <summary>
		/// With floor 0.5, loading ends at 0.6 and layout at 0.85.
		/// </summary>
		private readonly double loaded = floor + 0.2 * (1 - floor), built = floor + 0.7 * (1 - floor);
		private int pagesLaidOut;
		private bool builtAnnounced;

		public void Loading(double percent) => progress.Within(floor, loaded, percent / 100);

		public void Layout(PageLayoutEvent e, int pageIndex)
		{
			switch (e)
			{
				case PageLayoutEvent.Progress:
					// Once pagination starts, later layout events are ignored so progress never
					// falls back.
					if (builtAnnounced) break;
					pagesLaidOut = Math.Max(pagesLaidOut, pageIndex + 1);
					// The ratio only approaches one: 1 page gives 0.2 of the band, 16 pages 0.8.
					progress.Within(loaded, built, (double) pagesLaidOut / (pagesLaidOut + 4));
					break;
				case PageLayoutEvent.StartingPagination:
					builtAnnounced = true;
					progress.At(built);
					break;
				case PageLayoutEvent.PageLayoutDone:
					// Max(1, ...) avoids dividing by zero when no layout page was counted.
					if (builtAnnounced)
						progress.Within(built, 1, (pageIndex + 1d) / Math.Max(1, pagesLaidOut));
					break;
			}
		}

		public void Saving(double percent)
		{
			if (builtAnnounced) progress.Within(built, 1, percent / 100);
		}
	}
}
