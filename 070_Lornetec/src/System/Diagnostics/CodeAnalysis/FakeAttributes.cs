namespace System.Diagnostics.CodeAnalysis {
  /// <summary>
  /// Indicates that the specified constructor sets all required members for the current type, and callers
  /// do not need to set any required members themselves.
  /// </summary>
  [AttributeUsage(AttributeTargets.Constructor)]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public sealed class SetsRequiredMembersAttribute : Attribute {
    /// <summary>
    /// Carries no state; its presence on a constructor is the whole signal.
    /// </summary>
    public SetsRequiredMembersAttribute() { }
  }
}

namespace System.Runtime.CompilerServices {
  /// <summary>
  /// The compiler finds this type by its full name, so the namespace and name must stay as they
  /// are; Inherited is false, so derived types do not inherit the mark.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct |
      AttributeTargets.Property | AttributeTargets.Field,
    Inherited = false)]
  [System.ComponentModel.EditorBrowsable(
    System.ComponentModel.EditorBrowsableState.Never)]
  internal sealed class RequiredMemberAttribute : Attribute { public RequiredMemberAttribute() { } }
  /// <summary>
  /// The compiler reads the constructor argument as the name of another parameter of the same
  /// method, so that name must match exactly.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  internal
  sealed class CallerArgumentExpressionAttribute : Attribute {
    private readonly string _parameterName;
    // This is a positional argument
    public CallerArgumentExpressionAttribute(string parameterName) {
      _parameterName = parameterName;
    }

    public string ArgumentExpression => _parameterName;
  }
}
