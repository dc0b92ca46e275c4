namespace Lornetec.Utilities.NetStandard.Algorithms;

public static class ScanlineExtensions
{
    extension(Scanline)
    {
        /// <summary>
        /// Sweeps the items' ranges and calls onEvent with the item for every start and end event,
        /// in the order of <see cref="Scanline.ScanEvents{T,TPosition}"/>.
        /// </summary>
        public static void Scan<T, TPosition>(IReadOnlyList<T> items, Func<T, TPosition> getRangeStart,
            Func<T, TPosition> getRangeEnd, Action<T, Scanline.ScanEvent<TPosition>> onEvent)
        {
            foreach (var scanEvent in Scanline.ScanEvents(items, getRangeStart, getRangeEnd))
            {
                onEvent(items[scanEvent.ItemIndex], scanEvent);
            }
        }
    }
}
