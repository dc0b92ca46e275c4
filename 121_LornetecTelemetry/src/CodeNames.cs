using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using JetBrains.Annotations;


namespace Lornetec.Telemetry;

/// <summary>
/// A .NET type, member or source context's full name, cleaned of the names .NET gives to each of its own generic instantiations - everything between two square brackets - because
/// otherwise a generic would appear as one distinct value per type it's used with.
/// <para />
/// Built only here, from a name the code already holds - deliberately not from an arbitrary string.
/// </summary>
[PublicAPI]
public sealed partial class CodeNames
{
    /// <summary>
    /// Only the factories below set this, and each one first strips generic arguments or checks its
    /// input against a pattern. A value that fails the check yields null, not an instance.
    /// </summary>
    private readonly string Value;

    private CodeNames(string value) =>
        Value = value;

    internal string GetText() => Value;

    /// <inheritdoc cref="object.ToString"/>
    public override string ToString() =>
        this.GetText();

    /// <param name="type">A type - the .NET type name.</param>
    public static CodeNames Of(Type type) =>
        new(With(type.FullName ?? type.Name));

    /// <param name="method">A method - the .NET type containing it, then the method within that.</param>
    public static CodeNames Of(MethodBase method) =>
        new($"{With(method.DeclaringType?.FullName ?? "?")}.{With(method.Name)}");

    /// <param name="names">Several already built by this - concatenated with a `|`, to give one context that covers more than one.</param>
    public static CodeNames Of(IEnumerable<CodeNames> names) =>
        new(string.Join('|', names.Select(static name => name.GetText())));

    /// <param name="code">A name given to an error or to a step the process passes through, rather than one implied by a type or method.</param>
    [CanBeNull]
    public static CodeNames Identifier(string code) =>
        code is not null && Identifiers().IsMatch(code) ? new CodeNames(code) : null;

    /// <param name="hresult">The error code itself, written in the form it usually appears in - eight hexadecimal figures.</param>
    public static CodeNames HResult(int hresult) =>
        new($"0x{hresult:X8}");

    /// <param name="name">A script's name - letters, digits, `_` and `$`, up to 64 of them, not starting with a digit.</param>
    [CanBeNull]
    public static CodeNames Script(string name) =>
        name is not null && Scripts().IsMatch(name) ? new CodeNames(name) : null;

    /// <summary>
    /// Names without "[[" come through unchanged, including array types such as "System.Int32[]".
    /// </summary>
    private static string
        With(string name) =>
            GenericParameters().Replace(name, string.Empty);

    /// <summary>
    /// Allows one to three parts joined by dots. Each part starts with a letter, is letters and
    /// digits only, and is at most 48 long. "Sync.Upload.Retry" matches; "Sync_Upload" doesn't.
    /// </summary>
    [GeneratedRegex(@"^[A-Za-z][A-Za-z0-9]{0,47}(\.[A-Za-z][A-Za-z0-9]{0,47}){0,2}$")]
    private static partial Regex Identifiers();

    [GeneratedRegex(@"^[A-Za-z_$][A-Za-z0-9_$]{0,63}$")]
    private static partial Regex Scripts();

    /// <summary>
    /// Greedy, so it removes everything from the first "[[" to the last "]]".
    /// "List`1[[System.Int32, …]]" becomes "List`1", keeping the arity.
    /// </summary>
    [GeneratedRegex(@"\[\[.*\]\]")]
    private static partial Regex GenericParameters();
}
