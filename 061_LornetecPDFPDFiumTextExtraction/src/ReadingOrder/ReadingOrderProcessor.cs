using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder
{
	/// <summary>
	/// Identifies the ordering in the elements.
	/// </summary>
	public class ReadingOrderProcessor
	{
		/// <summary>
		/// Emitted when a reading order has been prepared.
		/// </summary>
		public event EventHandler<ReadingOrderPreparedEventArgs>? ReadingOrderPrepared;

		private readonly ReadingOrderReporter _reporter;
		private readonly TextExtractionConfig _textExtractionConfig;
		private readonly ReadingOrderHelperWrapper _readingOrderHelperWrapper;

		/// <summary>
		/// Initializes a new instance of the <see cref="ReadingOrderProcessor"/> class.
		/// </summary>
		/// <param name="reporter">The reporter.</param>
		/// <param name="textExtractionConfig">The text Extraction Config.</param>
		/// <param name="readingOrderHelperWrapper">The reading order helper wrapper.</param>
		public ReadingOrderProcessor(
			ReadingOrderReporter reporter,
			TextExtractionConfig textExtractionConfig,
			ReadingOrderHelperWrapper readingOrderHelperWrapper)
		{
			_reporter = reporter;
			_textExtractionConfig = textExtractionConfig;
			_readingOrderHelperWrapper = readingOrderHelperWrapper;
		}

		/// <summary>
		/// Identifies the order of the grid rows and column by the specified item bounds.
		/// </summary>
		/// <param name="pageInformation">The page information.</param>
		/// <param name="items">The items.</param>
		/// <param name="itemBoundsSelector">The item bounds selector.</param>
		/// <returns>The order the elements should be printed in.</returns>
		/// <exception cref="Exception">Math failed to calculate.</exception>
		public IReadOnlyList<int> IdentifyReadingOrder<T>(
			ReadingOrderPageInformation pageInformation,
			IReadOnlyList<T> items,
			Func<T, int, ReadingOrderBound> itemBoundsSelector)
		{
			// The selector is also given each item's position, so the bounds keep the same
			// indexing as items.
			var bounds = items.Select(itemBoundsSelector).ToList();

			Assert.That(bounds.Count == items.Count, "bounds.Count == items.Count");

			return IdentifyReadingOrderWithDistanceInformation(pageInformation, bounds).ReadingOrder;
		}

		/// <summary>
		/// Identifies the order of the grid rows and column by the specified item bounds while also returning distance information.
		/// </summary>
		/// <param name="pageInformation">The page information.</param>
		/// <param name="items">The items.</param>
		/// <param name="itemBoundsSelector">The item bounds selector.</param>
		/// <returns>The order the elements should be printed in.</returns>
		/// <exception cref="Exception">Math failed to calculate.</exception>
		public AugmentedReadingOrder IdentifyReadingOrderWithDistanceInformation<T>(
			ReadingOrderPageInformation pageInformation,
			IReadOnlyList<T> items,
			Func<T, int, ReadingOrderBound> itemBoundsSelector)
		{
			var bounds = items.Select(itemBoundsSelector).ToList();

			Assert.That(bounds.Count == items.Count, "bounds.Count == items.Count");

			return IdentifyReadingOrderWithDistanceInformation(pageInformation, bounds);
		}

		/// <summary>
		/// Identifies the order of the grid rows and column by the specified item bounds.
		/// Additionally provides information on the matching process to be used to generate sections.
		/// </summary>
		/// <param name="pageInformation">The page information.</param>
		/// <param name="bounds">The bounds.</param>
		/// <returns>The order the elements should be printed in.</returns>
		/// <exception cref="Exception">Math failed to calculate.</exception>
		public AugmentedReadingOrder IdentifyReadingOrderWithDistanceInformation(
			ReadingOrderPageInformation pageInformation,
			IReadOnlyList<ReadingOrderBound> bounds)
		{
			// The false flag is passed through unchanged to the helper.
			var augmentedReadingOrder = _readingOrderHelperWrapper.IdentifyReadingOrderWithGreedAndMatching(pageInformation, bounds, false);

			if (_textExtractionConfig.IncludeReadingOrder)
			{
				// Raised before the report is written, so subscribers see the result even if
				// writing the report file fails.
				ReadingOrderPrepared?.Invoke(this, new ReadingOrderPreparedEventArgs(augmentedReadingOrder, bounds));
			}

			// Any side other than Left is reported as Right.
			_reporter.Report(
				new ReportId
				{
					Side = pageInformation.Side == Side.Left ? Side.Left.ToString() : Side.Right.ToString(),
					PageIndex = pageInformation.PageIndex,
				},
				augmentedReadingOrder.ReadingOrder.ToArray(),
				bounds);

			return augmentedReadingOrder;
		}

		/// <summary>
		/// Determines whether item a comes before item b in reading order.
		/// </summary>
		/// <param name="a">The upper item.</param>
		/// <param name="b">The lower item.</param>
		/// <returns>True if the items are next to each other in the correct order; otherwise False.</returns>
		private static bool UpperItemIsNextInReadindOrder(Rectangle a, Rectangle b)
		{
			// If A and B are in the same y level, and A left edge is left of the left edge of B, then
			// it comes next, with a tolerance of 1pt for floating point math imprecision.
			if ((a.Left <= b.Left && a.Top < b.Top - 1.0)
				|| (a.Left < b.Left - 1.0 && a.Top <= b.Top))
			{
				return true;
			}

			// If B begins underneath A, and A starts left of B's right edge
			// (ignoring 10% of B's width, at most 12pt), then A comes first.
			if (a.Bottom < b.Top - 1.0 && a.Left < (b.Right - (0.1 * b.Width).ClipBetween(0, 12)))
			{
				return true;
			}

			// If A lies entirely to the left of B and does not begin below B, then A comes first.
			if (a.Right <= b.Left && a.Top < b.Top + 1.0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Identifies the reading order relations.
		/// Outputs as a jagged 2D array - indexed by a.
		/// For item a, the items immediately below are given as a list of indices, in the order (top-to-bottom, left-to-right).
		/// Sorted by item index value (a), ascending.
		/// </summary>
		/// <param name="bounds">The bounds.</param>
		/// <returns>A collection of edges.</returns>
		public static EdgeList IdentifyReadingOrderRelations(IReadOnlyList<Rectangle> bounds)
		{
			var edgeList = new List<Edge>();

			var itemCount = bounds.Count;

			// The two sweeps below can add the same pair twice, so the list often grows past
			// itemCount; duplicates are removed after sorting.
			edgeList.Capacity = 8 * itemCount; // it is likely we end with more than itemCount items, so we set the capacity accodingly, opportunistically.

			var frontier = new Dictionary<int, Rectangle>();

			// Vertical sweep: each range is widened by the item's own height above and by its
			// height plus 224pt below, so items up to that far apart share the frontier and get
			// compared.
			Scanline.Scan(
				items: bounds,
				getRangeStart: r => r.Top - r.Height,
				getRangeEnd: r => r.Bottom + r.Height + 224f,
				(r, scanEvent) =>
				{
					if (scanEvent.IsRangeStart)
					{
						// Each pair is tested in both directions, but at most one edge is added
						// per pair, with the forward test winning when both would hold.
						foreach (var (key, value) in frontier)
						{
							if (UpperItemIsNextInReadindOrder(value, r))
							{
								edgeList.Add(new Edge(key, scanEvent.ItemIndex));
							}
							else if (UpperItemIsNextInReadindOrder(r, value))
							{
								edgeList.Add(new Edge(scanEvent.ItemIndex, key));
							}
						}

						// The item joins the frontier only after it is compared, so it is never
						// tested against itself.
						frontier.Add(scanEvent.ItemIndex, r);
					}
					else
					{
						frontier.Remove(scanEvent.ItemIndex);
					}
				});

			// Every range start has a matching end, so the frontier must be empty again before the
			// horizontal sweep reuses it.
			Assert.That(frontier.Count == 0, "frontier.Count == 0");

			// Horizontal sweep with the same widening on the x axis, catching side-by-side pairs
			// the vertical sweep left out; it can repeat pairs already found.
			Scanline.Scan(
				items: bounds,
				getRangeStart: r => r.Left - r.Width,
				getRangeEnd: r => r.Right + r.Width + 224f,
				(r, scanEvent) =>
				{
					if (scanEvent.IsRangeStart)
					{
						foreach (var (key, value) in frontier)
						{
							if (UpperItemIsNextInReadindOrder(value, r))
							{
								edgeList.Add(new Edge(key, scanEvent.ItemIndex));
							}
							else if (UpperItemIsNextInReadindOrder(r, value))
							{
								edgeList.Add(new Edge(scanEvent.ItemIndex, key));
							}
						}

						frontier.Add(scanEvent.ItemIndex, r);
					}
					else
					{
						frontier.Remove(scanEvent.ItemIndex);
					}
				});

			// Sorting by From, then To, puts duplicates next to each other, so comparing each edge
			// with the previous kept one removes them.
			edgeList.Sort();

			var edgesStartingIndices = new int[itemCount + 1];

			// Remove duplicates with CopyTo
			int actualCount = 0;
			// (-1, -1) can never equal a real edge, since indices start at 0.
			Edge lastEdge = new Edge(-1, -1);
			for (var currentEdgeIndex = 0; currentEdgeIndex < edgeList.Count; currentEdgeIndex++)
			{
				var edge = edgeList[currentEdgeIndex];
				var isDuplicate = edge.Equals(lastEdge);

				if (!isDuplicate)
				{
					if (actualCount != currentEdgeIndex)
					{
						edgeList[actualCount] = edge;
					}

					// Counts the kept edges per source node; the loop below turns these counts
					// into start offsets.
					edgesStartingIndices[edge.From]++;
					actualCount++;
					lastEdge = edge;
				}
			}

			// Exclusive prefix sum: counts [2, 0, 1, 0] become starts [0, 2, 2, 3], so node i's
			// edges lie in [starts[i], starts[i+1]). The extra last slot ends up holding the
			// total.
			int sum = 0;

			// Calculate start indices for each edgeList
			for (var i = 0; i <= itemCount; i++)
			{
				var previous = edgesStartingIndices[i];
				edgesStartingIndices[i] = sum;

				sum += previous;
			}

			// Only the first actualCount entries hold kept edges; anything after them is stale.
			Edge[] edges = new Edge[actualCount];
			edgeList.CopyTo(
				0,
				edges,
				0,
				actualCount);

			return new EdgeList(
				edges: edges,
				edgeStartingIndices: edgesStartingIndices);
		}

		/// <summary>
		/// Computes the transitive reduction of the given graph represented as an edge list.
		/// 
		/// NOTE: Post-condition is result is sorted.
		/// </summary>
		/// <param name="edgeListAndStartingIndices">The original edge list that must be transitively reduced.</param>
		/// <returns>The transitive reduction of the given edge list.</returns>
		/// <exception cref="Exception">Could not calculate.</exception>
		public static EdgeList FilterReadingOrderRelations(
			EdgeList edgeListAndStartingIndices)
		{
			var edgeList = edgeListAndStartingIndices.Edges.ToList();
			// EdgeStartingIndices has one more slot than there are nodes.
			var itemCount = edgeListAndStartingIndices.EdgeStartingIndices.ToArray().Length - 1;

			// Dense n×n matrix: memory grows as n² and the loops below take n³ steps, so cost
			// rises quickly with the number of elements on a page.
			bool[,] adjacencyMap = new bool[itemCount, itemCount];
			foreach (var edge in edgeList)
			{
				adjacencyMap[edge.From, edge.To] = true;
			}

			// Transitive closure.
			for (var k = 0; k < itemCount; k++)
			{
				for (var i = 0; i < itemCount; i++)
				{
					if (adjacencyMap[i, k])
					{
						for (var j = 0; j < itemCount; j++)
						{
							if (adjacencyMap[k, j])
							{
								adjacencyMap[i, j] = true;
							}
						}
					}
				}
			}

			// Transitive reduction
			var updatedMap = new bool[itemCount, itemCount];
			// A copy is needed because clearing edges while reading adjacencyMap would change
			// later tests in the same pass.
			for (var i = 0; i < itemCount; i++)
			{
				for (var j = 0; j < itemCount; j++)
				{
					updatedMap[i, j] = adjacencyMap[i, j];
				}
			}

			// Clears i→j whenever j can also be reached through some k. On the closed graph this
			// keeps only direct links: with a→b, b→c and a→c, a→c is removed.
			for (var k = 0; k < itemCount; k++)
			{
				for (var i = 0; i < itemCount; i++)
				{
					if (adjacencyMap[i, k])
					{
						for (var j = 0; j < itemCount; j++)
						{
							if (adjacencyMap[k, j])
							{
								updatedMap[i, j] = false;
							}
						}
					}
				}
			}

			// Convert to EdgeList.
			var resultList = new List<Edge>();
			var startingIndices = new int[itemCount + 1];
			// Walking i then j in ascending order yields edges already sorted, as the EdgeList
			// constructor requires.
			for (var i = 0; i < itemCount; i++)
			{
				startingIndices[i + 1] = startingIndices[i];
				for (var j = 0; j < itemCount; j++)
				{
					if (updatedMap[i, j])
					{
						resultList.Add(new Edge(i, j));
						startingIndices[i + 1]++;
					}
				}
			}

			return new EdgeList(resultList.ToArray(), startingIndices);
		}

		/// <summary>
		/// An edge from one node to the next.
		/// </summary>
		public struct Edge : IEquatable<Edge>, IComparable<Edge>, IComparable
		{
			/// <summary>
			/// The index at which the edge is incident.
			/// </summary>
			public readonly int From;

			/// <summary>
			/// The index of the target node.
			/// </summary>
			public readonly int To;

			/// <summary>
			/// Initializes a new instance of the <see cref="Edge"/> struct.
			/// </summary>
			/// <param name="from">From.</param>
			/// <param name="to">To.</param>
			public Edge(int from, int to)
			{
				From = from;
				To = to;
			}

			/// <inheritdoc />
			public int CompareTo(Edge other)
			{
				var fromComparison = From.CompareTo(other.From);
				if (fromComparison != 0)
				{
					return fromComparison;
				}

				// Ordering is by From, then To, which is the sort order that EdgeList and the
				// dedupe rely on.
				return To.CompareTo(other.To);
			}

			/// <inheritdoc />
			public int CompareTo(object? obj)
			{
				if (obj == null)
				{
					return 1;
				}

				if (!(obj is Edge))
				{
					throw new ArgumentException($"Object must be of type {nameof(Edge)}");
				}

				return CompareTo((Edge)obj);
			}

			/// <summary>Determines that one <see cref="Edge"/> is less than another.</summary>
			/// <param name="left">The left-hand edge.</param>
			/// <param name="right">The ride-hand edge.</param>
			/// <returns>True if the left-hand edge is strictly smaller than the right-hand edge; otherwise False.</returns>
			public static bool operator <(Edge left, Edge right) => left.CompareTo(right) < 0;

			/// <summary>Determines that one <see cref="Edge"/> is greater than another.</summary>
			/// <param name="left">The left-hand edge.</param>
			/// <param name="right">The ride-hand edge.</param>
			/// <returns>True if the left-hand edge is strictly greater than the right-hand edge; otherwise False.</returns>
			public static bool operator >(Edge left, Edge right) => left.CompareTo(right) > 0;

			/// <summary>Determines that one <see cref="Edge"/> is less than or equal to another.</summary>
			/// <param name="left">The left-hand edge.</param>
			/// <param name="right">The ride-hand edge.</param>
			/// <returns>True if the left-hand edge is less than or equal to the right-hand edge; otherwise False.</returns>
			public static bool operator <=(Edge left, Edge right) => left.CompareTo(right) <= 0;

			/// <summary>Determines that one <see cref="Edge"/> is greater than or equal to another.</summary>
			/// <param name="left">The left-hand edge.</param>
			/// <param name="right">The ride-hand edge.</param>
			/// <returns>True if the left-hand edge is greater than or equal to the right-hand edge; otherwise False.</returns>
			public static bool operator >=(Edge left, Edge right) => left.CompareTo(right) >= 0;

			/// <inheritdoc />
			public bool Equals(Edge other) => From == other.From && To == other.To;

			/// <inheritdoc />
			public override bool Equals(object? obj)
			{
				if (ReferenceEquals(null, obj))
				{
					return false;
				}

				return obj is Edge && Equals((Edge)obj);
			}

			/// <inheritdoc />
			public override int GetHashCode()
			{
				unchecked
				{
					// Multiplying by 397 makes (1, 2) and (2, 1) hash differently; unchecked lets
					// large indices wrap around instead of throwing.
					return (From * 397) ^ To;
				}
			}

			/// <summary>Determines that one <see cref="Edge"/> are equal to another.</summary>
			/// <param name="left">The left-hand edge.</param>
			/// <param name="right">The ride-hand edge.</param>
			/// <returns>True if the left-hand edge is equal to the right-hand edge; otherwise False.</returns>
			public static bool operator ==(Edge left, Edge right) => left.Equals(right);

			/// <summary>Determines that one <see cref="Edge"/> is difference from the other.</summary>
			/// <param name="left">The left-hand edge.</param>
			/// <param name="right">The ride-hand edge.</param>
			/// <returns>True if the left-hand edge is different from the right-hand edge; otherwise False.</returns>
			public static bool operator !=(Edge left, Edge right) => !left.Equals(right);
		}

		/// <summary>
		/// Represents an edge list.
		/// </summary>
		public class EdgeList
		{
			/// <summary>
			/// The edges, grouped by their source node.
			/// NOTE: Sorted by src ascending, then dest ascending.
			/// </summary>
			public readonly Edge[] Edges;

			/// <summary>
			/// The index at which the section of edges of each (dest) node bundled by the src node index.
			/// </summary>
			public readonly int[] EdgeStartingIndices;

			/// <summary>
			/// Initializes a new instance of the <see cref="EdgeList"/> class.
			/// </summary>
			/// <param name="edges">The edges.</param>
			/// <param name="edgeStartingIndices">The index at which the edges of each source node start.</param>
			public EdgeList(Edge[] edges, int[] edgeStartingIndices)
			{
				Edges = edges;
				EdgeStartingIndices = edgeStartingIndices;

				// Relies on the prefix-sum layout, where the final start index equals the edge
				// count.
				Assert.That(EdgeStartingIndices.Last() == Edges.Length, "EdgeStartingIndices is malformed - its last element should be the total number of edges.");
				// Strict less-than also rejects duplicates, not just out-of-order edges.
				Assert.That(Edges.SelectWithPrevious((previous, next) => previous < next).All(a => a), "Edges array is not sorted.");
			}

			/// <summary>
			/// Inverts this instance and returns a new one with the results.
			/// Is equivalent to changing edge dir.
			/// </summary>
			/// <returns>A list of inverted edges.</returns>
			public EdgeList GetInverted()
			{
				var itemCount = EdgeStartingIndices.Length - 1;
				var indices = new int[itemCount + 1];

				// compute frequency
				foreach (Edge edge in Edges)
				{
					// Counts go in slot To+1, so the running sum below gives the start of each
					// target's group in slot To.
					indices[edge.To + 1]++;
				}

				for (int i = 0; i < indices.Length - 1; i++)
				{
					indices[i + 1] += indices[i];
				}

				// indices[i] = start of edges pointing at #i
				Edge[] invertedEdges = new Edge[Edges.Length];

				Assert.That(invertedEdges.Length == indices[itemCount], "invertedEdges.Length == invertedEdgeStartingIndices[n]");

				// Per-target fill cursor. Because the source edges are sorted by From, each
				// inverted group comes out ordered by its new To, which keeps the result sorted.
				int[] unused = new int[itemCount];
				foreach (var edge in Edges)
				{
					invertedEdges[indices[edge.To] + (unused[edge.To]++)] = new Edge(edge.To, edge.From);
				}

				return new EdgeList(invertedEdges, indices);
			}
		}
	}
}
