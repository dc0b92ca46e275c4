/*
 * Holds the passwords used for resolving as camelCase JSON. The list is exposed as concrete
 * PasswordDto items for serialization and as IPasswordDto items for interface callers.
 */
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record PasswordResolverDto : IPasswordResolverDto
{
    private List<PasswordDto> passwords = [];

    /// <inheritdoc cref="IPasswordResolverDto.Passwords" />
    public List<PasswordDto> Passwords
    {
        get => passwords;
        set => passwords = value;
    }

    /// <inheritdoc cref="IPasswordResolverDto.Passwords" />
    List<IPasswordDto> IPasswordResolverDto.Passwords
    {
        // ConvertAll builds a new list on every read, so adding or removing items through the
        // interface never changes the stored passwords.
        get => Passwords.ConvertAll<IPasswordDto>(p => p);
        set => throw new NotSupportedException("Use the concrete Passwords property");
    }
}
