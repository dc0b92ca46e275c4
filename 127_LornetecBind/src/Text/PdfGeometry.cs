namespace Lornetec.Bind.Text;

/// <summary>A point in unrotated PDF user space (origin at the page's lower-left corner).</summary>
public readonly record struct PdfPoint(float X,float Y);

/// <summary>The unrotated size of a page in points.</summary>
public readonly record struct PageSize(float Width,float Height);

/// <summary>A quadrilateral in unrotated PDF user space, named in reading order.</summary>
public readonly record struct Quad(PdfPoint P0,PdfPoint P1,PdfPoint P2,PdfPoint P3)
{
	/// <summary>An axis-aligned rectangle.</summary>
	public static Quad FromRect(float x,float y,float width,float height) => new(
		new(x,y),new(x + width,y),new(x + width,y + height),new(x,y + height));

	/// <summary>True when the two quads overlap (convex separating-axis test).</summary>
	public bool Overlaps(Quad other) =>
		!HasSeparatingAxis(this,other) && !HasSeparatingAxis(other,this);

	/// <summary>True when every corner of <c>inner</c> lies within this quad, within a
	/// small tolerance for floating-point error.</summary>
	public bool Encloses(Quad inner)
	{
		// Corners are measured along P0→P1 and P0→P3, so the test is exact only when those edges
		// are perpendicular, as in FromRect.
		var ux = P1.X - P0.X;
		var uy = P1.Y - P0.Y;
		var uLen = MathF.Sqrt(ux * ux + uy * uy);
		var vx = P3.X - P0.X;
		var vy = P3.Y - P0.Y;
		var vLen = MathF.Sqrt(vx * vx + vy * vy);
		// A quad with a zero-length edge encloses nothing.
		if(uLen <= 0 || vLen <= 0)
		{
			return false;
		}
		foreach(var corner in new[] { inner.P0,inner.P1,inner.P2,inner.P3 })
		{
			var dx = corner.X - P0.X;
			var dy = corner.Y - P0.Y;
			var along = (dx * ux + dy * uy) / uLen;
			var across = (dx * vx + dy * vy) / vLen;
			// Tolerance is 0.01 points: FromRect(0,0,10,5) encloses a corner at (10.005,5) but not
			// (10.02,5).
			if(along < -0.01f || along > uLen + 0.01f || across < -0.01f || across > vLen + 0.01f)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>A copy of this quad expanded outward by <c>by</c> PDF points on every
	/// side.</summary>
	public Quad Grow(float by)
	{
		// Each corner moves by the amount in x and in y, away from the corner centroid;
		// FromRect(0,0,10,4).Grow(1) spans (-1,-1) to (11,5).
		var cx = (P0.X + P1.X + P2.X + P3.X) / 4f;
		var cy = (P0.Y + P1.Y + P2.Y + P3.Y) / 4f;
		PdfPoint Expand(PdfPoint p) => new(
			p.X + Math.Sign(p.X - cx) * by,
			p.Y + Math.Sign(p.Y - cy) * by);
		return new Quad(Expand(P0),Expand(P1),Expand(P2),Expand(P3));
	}

	static bool HasSeparatingAxis(Quad a,Quad b)
	{
		for(var i = 0;i < 4;i++)
		{
			var p0 = a[i];
			var p1 = a[(i + 1) % 4];
			// The edge normal need not be unit length, since both quads project onto the same
			// axis.
			var nx = p1.Y - p0.Y;
			var ny = p0.X - p1.X;
			if(nx == 0 && ny == 0)
			{
				continue;
			}
			Project(a,nx,ny,out var aMin,out var aMax);
			Project(b,nx,ny,out var bMin,out var bMax);
			// Touching counts as separated, so FromRect(0,0,1,1) and FromRect(1,0,1,1) do not
			// overlap.
			if(aMax <= bMin || bMax <= aMin)
			{
				return true;
			}
		}
		return false;
	}

	static void Project(Quad quad,float nx,float ny,out float min,out float max)
	{
		min = float.MaxValue;
		max = float.MinValue;
		for(var i = 0;i < 4;i++)
		{
			var v = quad[i].X * nx + quad[i].Y * ny;
			min = Math.Min(min,v);
			max = Math.Max(max,v);
		}
	}

	PdfPoint this[int i] => i switch { 0 => P0,1 => P1,2 => P2,_ => P3 };
}
