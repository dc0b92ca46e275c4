/*
 * Builds PDF content-stream operators that paint filled redaction boxes and, when asked, the
 * reason text as filled glyph outlines. Ops fills either the whole crop rectangle or each source
 * quad with the style's fill colour. Glyphs labels each quad that has a non-empty reason and no
 * later labelled quad enclosing it. It measures and shapes the text with Skia in display space,
 * then maps every outline point back to user space through the DisplaySpace. The typeface is
 * loaded once, when the class is first used, from an embedded resource.
 */
namespace Lornetec.Bind.Pdf.Assemble;

using System.Text;

using Lornetec.Bind.Pdf;
using Lornetec.Bind.Text;

using SkiaSharp;

/// <summary>The coloured boxes a sanitized page is drawn with: one per source-geometry area, or one covering the whole crop for a whole-page redaction.</summary>
internal static class RedactionBoxes{
	private static readonly SKTypeface GlyphFont=OpenSans();

	public static string? Ops(SourceRedaction redaction,DisplaySpace space,Extent crop,BoxStyle style,bool labels){
		StringBuilder ops=new();
		string fill=Colour(style.Fill);

		if(redaction.WholePage){
			// A whole-page redaction ignores its areas and reasons and is painted as one box over
			// the crop, with no label.
			ops.Append(fill).Append(' ').Append(Polygon((crop.X0,crop.Y0),(crop.X1,crop.Y0),(crop.X1,crop.Y1),(crop.X0,crop.Y1))).Append(" f\n");
			return ops.ToString();
		}

		var areas=redaction.Areas.ToList();
		// Null means there is nothing to draw, which is distinct from the operators for a
		// whole-page box.
		if(areas.Count==0){
			return null;
		}

		for(int i = 0; i < areas.Count; i++){
			var quad=areas[i];
			ops.Append(fill).Append(' ').Append(Polygon((quad.P0.X,(double)quad.P0.Y),(quad.P1.X,(double)quad.P1.Y),(quad.P2.X,(double)quad.P2.Y),(quad.P3.X,(double)quad.P3.Y))).Append(" f\n");

			if(labels){
				string? reason=Reason(redaction,i);
				if(reason is not null&&!Superseded(redaction,areas,i)){
					// The label box is the quad's bounding extent converted to display space, so
					// text is laid out axis-aligned even for a rotated quad.
					ops.Append(Glyphs(reason,Extent.Of(quad).Transform(space.ToDisplay),space,style));
				}
			}
		}

		return ops.ToString();
	}

	private static string? Reason(SourceRedaction redaction,int index){
		// Reasons may be shorter than Areas; a missing or empty reason gives null, so no label is
		// drawn for that area.
		string? reason=index<redaction.Reasons.Count ? redaction.Reasons[index] : null;
		return reason is { Length:>0 } ? reason : null;
	}

	private static bool Superseded(SourceRedaction redaction,List<Quad> areas,int index){
		var quad=areas[index];
		// Only later indices are checked, so of two nested labelled quads only the later,
		// enclosing one carries the text.
		return Enumerable.Range(index+1,areas.Count-index-1).Any(j=>Reason(redaction,j)is not null&&areas[j].Encloses(quad));
	}

	/// <summary>The reason text as filled glyph outlines in user space, centred in the label box. Empty when the text would be too small.</summary>
	private static string? Glyphs(string reason,Extent label,DisplaySpace space,BoxStyle style){
		using var measure=new SKFont(GlyphFont,100f){ Hinting=SKFontHinting.None };
		float onUnit=measure.MeasureText(reason);
		// Text is measured at 100 pt, so width scales linearly. For example, a 50-wide, 20-high
		// box with onUnit 250 gives min(50*0.9*100/250=18, 20*0.7=14, LabelFontSize), which is at
		// most 14.
		double pointSize=Math.Min(style.LabelFontSize,Math.Min(label.Height*0.7,onUnit>0 ? label.Width*0.9*100/onUnit : double.MaxValue));
		if(pointSize<MinLabelSize){
			// An empty string rather than null, so the caller appends nothing and still emits the
			// box.
			return "";
		}

		using var font=new SKFont(GlyphFont,(float)pointSize){ Hinting=SKFontHinting.None };
		float width=font.MeasureText(reason);
		using var path=font.GetTextPath(reason,new SKPoint(0,0));

		// Skia's glyph path grows downwards in y, so points are flipped about the baseline.
		var metrics=font.Metrics;
		var left=(label.X0+label.X1-width)/2;
		// Lowering the baseline by half the cap height centres capital letters on the box's
		// middle.
		var baseline=(label.Y0+label.Y1)/2-metrics.CapHeight/2;

		StringBuilder ops=new StringBuilder(Colour(style.LabelColour)).Append('\n');
		using var iterator=path.CreateRawIterator();
		var points=new SKPoint[4];
		var previous=new SKPoint();
		SKPathVerb verb;

		while((verb=iterator.Next(points)) is not SKPathVerb.Done){
			switch(verb){
				case SKPathVerb.Move:
					Polygon(ops,"m",User(points[0],baseline,left,space));

					previous=points[0];
					break;
				case SKPathVerb.Line:
					Polygon(ops,"l",User(points[1],baseline,left,space));

					previous=points[1];
					break;
				case SKPathVerb.Quad:
				case SKPathVerb.Conic:
					// A quadratic is raised to a cubic by placing each control point two thirds of
					// the way from an end point toward the quadratic control point. Conics go
					// through the same conversion.
					var control=new SKPoint(previous.X+2.0f/3*(points[1].X-previous.X),previous.Y+2.0f/3*(points[1].Y-previous.Y));
					var control2=new SKPoint(points[2].X+2.0f/3*(points[1].X-points[2].X),points[2].Y+2.0f/3*(points[1].Y-points[2].Y));
					Polygon(ops,"c",User(control,baseline,left,space),User(control2,baseline,left,space),User(points[2],baseline,left,space));

					previous=points[2];
					break;
				case SKPathVerb.Cubic:
					Polygon(ops,"c",User(points[1],baseline,left,space),User(points[2],baseline,left,space),User(points[3],baseline,left,space));

					previous=points[3];
					break;
				case SKPathVerb.Close:
					ops.Append("h\n");
					break;
			}
		}

		return ops.Append("f\n").ToString();
	}

	private static (double X,double Y)User(SKPoint p,double baseline,double left,DisplaySpace space){
		// Glyph points are offset by left and the flipped baseline in display space before ToUser
		// maps them into PDF user space.
		return space.ToUser.Apply(left+p.X,baseline-p.Y);
	}

	private static void Polygon(StringBuilder ops,string final,params (double X,double Y)[] points){
		foreach((double x,double y) in points){
			ops.Append(PageOverlay.Num(x)).Append(' ').Append(PageOverlay.Num(y)).Append(' ');
		}

		ops.Append(final).Append('\n');
	}

	private static string Polygon((double X,double Y)p0,(double X,double Y)p1,(double X,double Y)p2,(double X,double Y)p3){
		StringBuilder ops=new();
		var corners=new[]{p0,p1,p2,p3};

		for(int i = 0; i < corners.Length; i++){
			// The first corner starts the subpath with m and the rest use l. The trailing h closes
			// it so that f fills a four-sided shape.
			ops.Append(PageOverlay.Num(corners[i].X)).Append(' ').Append(PageOverlay.Num(corners[i].Y)).Append(i==0 ? " m " : " l ");
		}

		return ops.Append('h').ToString();
	}

	internal static string Colour(uint rgb){
		// Unpacks 0xRRGGBB into three 0–1 components. For example, 0xFF8000 gives "1 0.502 0 rg".
		// Invariant culture keeps the decimal point a dot.
		return string.Join(' ',new[]{rgb>>16 & 0xFF,rgb>>8 & 0xFF,rgb & 0xFF}.Select(c => (c/255.0).ToString("0.###",System.Globalization.CultureInfo.InvariantCulture)))+" rg";
	}

	/// <summary>
	/// The smallest fitted point size, below which a label is skipped.
	/// </summary>
	public const double MinLabelSize=3;

	/// <summary>The label typeface, read from the embedded Open Sans resource.</summary>
	private static SKTypeface OpenSans(){
		// The class's static initialiser calls this, so a missing or unreadable resource surfaces
		// as a TypeInitializationException the first time the class is used.
		using var stream=typeof(RedactionBoxes).Assembly.GetManifestResourceStream("Lornetec.Bind.Pdf.Assemble.OpenSans-Regular.ttf") ?? throw new InvalidOperationException("Open Sans resource missing from Lornetec.Bind.Pdf");
		return SKTypeface.FromStream(stream!) ?? throw new InvalidOperationException("Open Sans resource unreadable");
	}
}
