using System;
using System.Collections.Generic;

namespace Lornetec.Identity;

internal static class AccountSelection
{
	public static int? IndexOfPreferred(
		IReadOnlyList<string> homeAccountIds,
		string? preferredHomeId
	)
	{
		if (homeAccountIds == null || homeAccountIds.Count == 0)
		{
			return null;
		}

		if (!string.IsNullOrEmpty(preferredHomeId))
		{
			for (int i = 0; i < homeAccountIds.Count; i++)
			{
				if (string.Equals(homeAccountIds[i], preferredHomeId, StringComparison.Ordinal))
				{
					return i;
				}
			}

			return null;
		}

		return 0;
	}
}
