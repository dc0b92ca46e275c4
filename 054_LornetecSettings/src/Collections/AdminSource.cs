using System;
using System.Collections.Generic;

namespace Lornetec.Settings.Collections
{

	/// <summary>
	/// A named source of settings the admin manages. <see cref="Read" /> returns its content,
	/// and <see cref="Lists" />, if given, names the lists it holds.
	/// </summary>
	public sealed record AdminSource (string Name, Func<string> Read, IReadOnlyList<string>? Lists = null);

}
