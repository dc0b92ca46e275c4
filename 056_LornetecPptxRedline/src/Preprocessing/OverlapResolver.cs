using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Aspose.Slides;
using Lornetec.Docx.Common.Settings;
using Lornetec.Pptx.Redline.Extensions;
using Lornetec.Utilities.NetStandard.Algorithms.RectangleDispersion;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Pptx.Redline.Preprocessing
{
	/// <summary> Resolves overlaps between geometries prior to the comparison of slides.</summary>
	internal static class OverlapResolver
	{
		private const float ResolveOverlapsMargin = 10f;

		/// <summary> Spaces out the geometries so that they do not overlap.</summary>
		public static void ResolveOverlaps(ISlide slide, RedlineSettings redlineSettings)
		{
			// Shapes outlined in the deletion colour are laid out separately from the rest; each
			// set is grouped on its own, so no group mixes the two.
			var (uniqueShapes, duplicateShapes) = PartitionShapes(slide, redlineSettings);
			var uniqueGroups = GroupOverlappingShapes(uniqueShapes).ToList();
			var duplicateGroups = GroupOverlappingShapes(duplicateShapes).ToList();
			var groups = uniqueGroups.Concat(duplicateGroups).ToList();
			var uniqueBounds = uniqueGroups.Select(g => g.Bounds).Select(b => b.FilterEmpty()).ToList();
			var savedBounds = duplicateGroups.Select(g => g.Bounds).Select(b => b.FilterEmpty()).ToList();
			// Unique group bounds are padded by the margin before dispersion so neighbours end up
			// at least that far apart; saved bounds are first stretched towards their neighbours
			// instead.
			var bounds = RectangleDispersion.Disperse(uniqueBounds.Select(r => r.Expand(ResolveOverlapsMargin)).Concat(SpaceOutSavedRects(savedBounds)).ToList(), 1d, 10000);
			// Only the first uniqueBounds.Count rectangles carried the margin, so only they shrink
			// back; this relies on Disperse keeping input order.
			bounds = bounds.Take(uniqueBounds.Count).Select(r => r.Expand(-ResolveOverlapsMargin)).Concat(bounds.Skip(uniqueBounds.Count)).ToList();
			var before = groups.Select(g => g.Bounds).BoundingRect();
			var after = bounds.BoundingRect();
			// The dispersed layout is moved back so its bounding rectangle lines up with the
			// original one.
			var offset = after.OffsetFrom(before);
			bounds = bounds.Select(r => r.Translate(offset.Item1, offset.Item2)).ToList();
			// Scaling maps the dispersed layout back to the original extent, e.g. a 1200-wide
			// layout from a 1000-wide original gives scaleX of about 0.83.
			var scaleX = before.Width / after.Width;
			var scaleY = before.Height / after.Height;
			bounds = bounds.Select(r => r.Scale(scaleX, scaleY)).ToList();
			foreach (var (shapes, rect) in EnumerableExtensions.Zip(groups, bounds))
			{
				var (x, y) = shapes.Bounds.OffsetFrom(rect);
				foreach (var shape in shapes)
				{
					var r = shape.Frame.Rectangle;
					var (sx, sy) = (r.X + x, r.Y + y);
					// Sizes shrink whenever either axis scales below 1; a layout that came out
					// smaller keeps its shapes' original sizes.
					var (sw, sh) =
						(scaleX < 1 || scaleY < 1) ? (r.Width * scaleX, r.Height * scaleY) : (r.Width, r.Height);
					shape.SetGeometryPreservingFlip(sx, sy, sw, sh);
					if (scaleX < 1 || scaleY < 1)
					{
						if (shape is IAutoShape autoShape)
						{
							// Shrunk shapes may no longer fit their text, so normal autofit lets
							// the text scale down.
							autoShape.TextFrame.TextFrameFormat.AutofitType = TextAutofitType.Normal;
						}
					}
				}
			}
		}

		private static RectangleF FilterEmpty(this RectangleF bounds)
		{
			// Widths or heights of 1 or less are raised to 1, so lines and points still have area
			// for dispersion and overlap ratios.
			if (bounds.Width > 1 && bounds.Height > 1)
			{
				return bounds;
			}
			var b = bounds;
			b.Width = Math.Max(1, bounds.Width);
			b.Height = Math.Max(1, bounds.Height);
			return b;
		}

		/// <summary> Splits the shapes into those outlined in the deletion colour and all others.</summary>
		private static (IList<IShape>, IList<IShape>) PartitionShapes(ISlide slide, RedlineSettings redlineSettings)
		{
			return slide.Shapes.Partition(s => HasDeletionLineColour(s, redlineSettings));
		}

		private static bool HasDeletionLineColour(IShape shape, RedlineSettings redlineSettings)
		{
			var lineColour = shape.LineFormat.FillFormat.SolidFillColor.Color.ToArgb();
			return lineColour == redlineSettings.TextDeletion.TextColor?.ToArgb();
		}

		/// <summary> Tries to group the shapes together so just they can be arranged back together later, preserving the original geometry.</summary>
		private class ShapeGroup : IEnumerable<IShape>
		{
			private readonly List<IShape> _shapes;

			/// <summary> The bounding rectangle of all the shapes.</summary>
			public RectangleF Bounds { get; private set; }

			public ShapeGroup(IShape shape)
			{
				_shapes = new List<IShape> { shape };
				Bounds = shape.Frame.Rectangle;
			}

			/// <summary> Adds a new shape to the group.</summary>
			public void Add(IShape shape)
			{
				_shapes.Add(shape);
				Bounds = new[] { Bounds, shape.Frame.Rectangle }.BoundingRect();
			}

			/// <summary> Calculates how much the shapes overlap.</summary>
			public double Overlap(IShape shape)
			{
				var shapeBounds = shape.Frame.Rectangle.FilterEmpty();
				var maxOverlap = Math.Min(shapeBounds.GetArea(), Bounds.GetArea());
				shapeBounds.Intersect(Bounds);
				var actualOverlap = shapeBounds.GetArea();
				// The ratio is relative to the smaller area, so a shape fully inside the group
				// scores 1; the 0.1 floor avoids dividing by zero.
				return actualOverlap / Math.Max(0.1, maxOverlap);
			}

			public IEnumerator<IShape> GetEnumerator() => _shapes.GetEnumerator();

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
		}

		/// <summary> Groups the shapes using a simple grouping method; it's ok if a few shapes don't get grouped together.</summary>
		private static IEnumerable<ShapeGroup> GroupOverlappingShapes(IList<IShape> shapes)
		{
			if (!shapes.Any())
			{
				return Enumerable.Empty<ShapeGroup>();
			}
			// Largest shapes come first so they seed groups and smaller shapes attach to them.
			shapes = shapes.OrderBy(s => -s.Frame.Rectangle.GetArea()).ToList();
			var groups = new List<ShapeGroup> { new ShapeGroup(shapes[0]) };
			foreach (var shape in shapes.Skip(1))
			{
				// A shape joins the first group it overlaps by more than half, else it starts a
				// new group.
				var group = groups.FirstOrDefault(g => g.Overlap(shape) > 0.5);
				if (group == null)
				{
					groups.Add(new ShapeGroup(shape));
				}
				else
				{
					group.Add(shape);
				}
			}
			return groups;
		}

		/// <summary> Stretches each rectangle up to the nearest rectangle to its right and below it.</summary>
		private static List<RectangleF> SpaceOutSavedRects(List<RectangleF> rects)
		{
			var moved = rects.ToList();
			for (var i = 0; i < moved.Count; i++)
			{
				var current = moved[i];
				// A coordinate of 0 means no neighbour was found, so a neighbour sitting exactly
				// at 0 is ignored as well.
				var next = moved.Where(r => current.IntersectsHorizontally(r)).Where(r => r.X >= current.X + current.Width)
					.Select(r => r.X).MinOrDefault(0f);
				var below = moved.Where(r => current.IntersectsVertically(r)).Where(r => r.Y >= current.Y + current.Height)
					.Select(r => r.Y).MinOrDefault(0f);
				var updated = current;
				updated.Width = next == 0 ? current.Width : next - current.X;
				updated.Height = below == 0 ? current.Height : below - current.Y;
				// Later rectangles are measured against rectangles already stretched earlier in
				// this loop.
				moved[i] = updated;
			}
			return moved;
		}
	}
}
