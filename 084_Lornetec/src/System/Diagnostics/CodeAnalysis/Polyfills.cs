// ReSharper disable once CheckNamespace
using System.ComponentModel;

namespace System.Diagnostics.CodeAnalysis;

/// <summary>
/// The compiler reads this on a constructor as a promise that it sets every required member, so
/// callers using that constructor need no object initializer for those members.
/// </summary>
[AttributeUsage(AttributeTargets.Constructor)]
[EditorBrowsable(EditorBrowsableState.Never)]
public sealed class SetsRequiredMembersAttribute : Attribute;

/// <summary>
/// Nullable flow analysis lets a field, parameter or property marked with this accept null even
/// when its declared type is non-nullable.
/// </summary>
[DebuggerNonUserCodeAttribute]
[ExcludeFromCodeCoverage]
[AttributeUsageAttribute(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property, Inherited=false)]
internal sealed class AllowNullAttribute : Attribute;

[DebuggerNonUserCodeAttribute]
[ExcludeFromCodeCoverage]
[AttributeUsageAttribute(AttributeTargets.Method, Inherited=false)]
internal sealed class DoesNotReturnAttribute : Attribute;

/// <summary>
/// Flow analysis treats code after the call as unreachable when the marked bool argument equals
/// ParameterValue; with true, passing true ends that path.
/// </summary>
[DebuggerNonUserCodeAttribute]
[ExcludeFromCodeCoverage]
[AttributeUsageAttribute(AttributeTargets.Parameter, Inherited=false)]
internal sealed class DoesNotReturnIfAttribute : Attribute
{
	public bool ParameterValue => _condition;

	public DoesNotReturnIfAttribute(bool parameterValue)
	{
		_condition = parameterValue;
	}

	private readonly bool _condition;
}

[DebuggerNonUserCodeAttribute]
[ExcludeFromCodeCoverage]
[AttributeUsageAttribute(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, Inherited=false)]
internal sealed class MaybeNullAttribute : Attribute;

/// <summary>
/// After a call whose result equals ReturnValue, the marked argument may be null; with false, a
/// false result leaves it maybe-null.
/// </summary>
[DebuggerNonUserCodeAttribute]
[ExcludeFromCodeCoverage]
[AttributeUsageAttribute(AttributeTargets.Parameter, Inherited=false)]
internal sealed class MaybeNullWhenAttribute : Attribute
{
	public bool ReturnValue => _returnValue;

	public MaybeNullWhenAttribute(bool returnValue)
	{
		_returnValue = returnValue;
	}

	private readonly bool _returnValue;
}

/// <summary>
/// Both constructors fill the same array, the single-name one wrapping its argument, so Members
/// lists the names the compiler treats as non-null once the member returns.
/// </summary>
[DebuggerNonUserCodeAttribute]
[ExcludeFromCodeCoverage]
[AttributeUsageAttribute(AttributeTargets.Method | AttributeTargets.Property, Inherited=false, AllowMultiple=true)]
internal sealed class MemberNotNullAttribute : Attribute
{
	public string[] Members => _members;

	public MemberNotNullAttribute(string member)
	{
		_members = [member];
	}

	public MemberNotNullAttribute(params string[] members)
	{
		_members = members;
	}

	private readonly string[] _members;
}

[DebuggerNonUserCodeAttribute]
[ExcludeFromCodeCoverage]
[AttributeUsageAttribute(AttributeTargets.Method | AttributeTargets.Property, Inherited=false, AllowMultiple=true)]
internal sealed class MemberNotNullWhenAttribute : Attribute
{
	public bool ReturnValue => _returnValue;

	public string[] Members => _members;

	public MemberNotNullWhenAttribute(bool returnValue, string member)
	{
		_returnValue = returnValue;
		_members = [member];
	}

	public MemberNotNullWhenAttribute(bool returnValue, params string[] members)
	{
		_returnValue = returnValue;
		_members = members;
	}

	private readonly bool _returnValue;

	private readonly string[] _members;
}

/// <summary>
/// When the call returns ReturnValue, the compiler treats the marked argument as not null.
/// </summary>
[DebuggerNonUserCodeAttribute]
[ExcludeFromCodeCoverage]
[AttributeUsageAttribute(AttributeTargets.Parameter, Inherited=false)]
internal sealed class NotNullWhenAttribute : Attribute
{
	public bool ReturnValue => _returnValue;

	public NotNullWhenAttribute(bool returnValue) => _returnValue = returnValue;

	private readonly bool _returnValue;
}
