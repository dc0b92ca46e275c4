/*
 * Declares a data-free marker attribute that can be applied only to classes.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
namespace System.Runtime.CompilerServices
{
	[Obfuscation]
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class SuppressIldasmAttribute : Attribute
	{
		/// <summary>
		/// DebuggerNonUserCode lets the debugger step over this empty constructor.
		/// </summary>
		[DebuggerNonUserCode]
		public SuppressIldasmAttribute()
		{
		}
	}
}
