using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Lornetec.Collections;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.PDF.Compare
{
    /// <summary>
    /// Representation of a vertical line event with a y-interval of the vertical line and its type.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    internal readonly struct Event
    {
        public EventType Type { get; }

        /// <summary>
        /// X-coordinate of the vertical line.
        /// </summary>
        public int X { get; }
        
        /// <summary>
        /// Y-interval of the vertical line.
        /// </summary>
        public Interval YRange { get; }
        
        private Event(EventType type, int x, int yStart, int yEnd)
        {
            Type = type;
            X = x;
            YRange = new Interval(yStart, yEnd);
        }

        public void Deconstruct(out EventType type, out int x, out Interval yRange)
        {
            type = Type;
            x = X;
            yRange = YRange;
        }

        /// <summary>
        /// A list of events is created based on the given rectangles.
        /// Each rectangle corresponds to two events. One event is in charge of adding a 
        /// vertical line to the internal data structure. The other event is in charge
        /// of deleting the vertical line from that data structure.
        /// </summary>
        public static IEnumerable<Event> EventsFromRectangles(ICollection<Rectangle<int>> rectangles)
        {
            var result = new List<Event>(rectangles.Count);
            // Rectangles are clamped to non-negative x and y, and any rectangle that becomes empty
            // or inverted yields no events, so every rectangle adds either zero or two events.
            foreach (var (x1, x2, y1, y2) in rectangles)
            {
                var _x1 = x1;
                var _x2 = x2;
                var _y1 = y1;
                var _y2 = y2;
                
                _x1 = Math.Max(_x1, 0);
                _y1 = Math.Max(_y1, 0);
                if (_x1 >= _x2 || _y1 >= _y2) continue;
                // An Open event sits at the left edge and a Close event at the right edge, both
                // spanning the same y-interval.
                result.Add(new Event(EventType.Open, _x1, _y1, _y2));
                result.Add(new Event(EventType.Close, _x2, _y1, _y2));
            }
            // Sorted by X only; the relative order of events sharing an X is not defined here.
            result.Sort((left, right) => left.X.CompareTo(right.X));
            return result;
        }
    }
}
