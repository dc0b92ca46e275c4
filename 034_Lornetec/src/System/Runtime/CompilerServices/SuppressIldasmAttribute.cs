namespace System.Runtime.CompilerServices
{
	/// <summary>
	///  Attribute to signal ildasm not to decompile this assembly
	/// </summary>
	public sealed class SuppressIldasmAttribute : Attribute
	{
		/// <summary>
		/// Takes no arguments; the attribute's presence alone carries the signal.
		/// </summary>
		public SuppressIldasmAttribute() { }
	}
}
