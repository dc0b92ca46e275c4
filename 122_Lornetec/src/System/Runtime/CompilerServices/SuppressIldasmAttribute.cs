using System;

namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Carries no data; tools detect it by presence only, so it needs no members.
	/// </summary>
	public sealed class SuppressIldasmAttribute : Attribute
	{
		/// <summary>
		/// Initializes an instance of the <see cref="SuppressIldasmAttribute" /> class.
		/// </summary>
		public SuppressIldasmAttribute()
		{
		}
	} // class SuppressIldasmAttribute
} // namespace System.Runtime.CompilerServices
