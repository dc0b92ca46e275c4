namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// One member of a keep-together group: a content block plus the facts the fit check retreats on. Weightless members are
/// not measured and place nothing of their own.
/// </summary>
internal readonly record struct KeepGroupMember(double FullHeight, double MustFitHeight, bool Breakable, int TailMinLines = 0)
{
	/// <summary>A member that measures nothing - page-bound content that takes no body flow.</summary>
	internal static readonly KeepGroupMember Weightless = new(0d, 0d, false, 0);
}

/// <summary>
/// A measured keep-together group: one member per block, in order, taken from the group laid out as one run in an
/// unbounded column.
/// </summary>
internal readonly record struct KeepGroupFit(IReadOnlyList<KeepGroupMember> Members)
{
	/// <summary>Whether the placement fits - whether every member fits where it lands.</summary>
	internal bool Fits(double available)
	{
		return Position(available) == null;
	}

	/// <summary>The nearest breakable member before the first member that does not fit, with its tail minimum;
	/// null when the group fits or no earlier member can break.</summary>
	internal (int End, int TailMinLines)? RetreatTarget(double available)
	{
		if (Position(available) is not { } miss)
		{
			return null;
		}

		// Search starts before the miss, so the missed member is never its own retreat target even
		// when breakable.
		for (int i = miss - 1; i >= 0; i--)
		{
			if (Members[i].Breakable)
			{
				return (i, Members[i].TailMinLines);
			}
		}

		return null;
	}

	/// <summary>The first position whose member does not fit where it lands: each member but the last takes its
	/// full height from the room left when that fits, else it must be breakable with its must-fit height in the
	/// room left; the last member only needs its must-fit height. Null when the group fits.</summary>
	private int? Position(double available)
	{
		double remaining = available;
		for (int i = 0; i < Members.Count; i++)
		{
			KeepGroupMember member = Members[i];
			if (i == Members.Count - 1)
			{
				// A NaN must-fit height fails this test and counts as a miss, since any comparison
				// with NaN is false.
				if (!(member.MustFitHeight <= remaining))
				{
					return i;
				}

				return null;
			}

			// Equality fits: a member of 100 in 100 of room leaves 0, and the next member then
			// needs a height of 0.
			if (member.FullHeight <= remaining)
			{
				remaining -= member.FullHeight;
				continue;
			}

			// A breakable member that overflows ends the walk here: whatever follows goes to the
			// next page, so later members are not checked.
			if (!member.Breakable || !(member.MustFitHeight <= remaining))
			{
				return i;
			}

			return null;
		}

		return null;
	}
}
