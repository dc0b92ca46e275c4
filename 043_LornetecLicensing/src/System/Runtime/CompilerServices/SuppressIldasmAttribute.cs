#region

using System;

#endregion

namespace System.Runtime.CompilerServices;

/// <summary>
/// Marks the assembly so that disassembly tools decline to disassemble it.
/// </summary>
public sealed class SuppressIldasmAttribute : Attribute;
