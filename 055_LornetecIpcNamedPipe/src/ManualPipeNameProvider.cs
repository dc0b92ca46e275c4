
namespace Lornetec.Ipc.NamedPipe;

/// <summary>
/// This pipe name provider can be manually configured at runtime via setting the username with SetCurrentUser()
/// </summary>
public class ManualPipeNameProvider : IPipeNameProvider
{
    private readonly INamedPipeConfig _config;

    private string? _username;

    public ManualPipeNameProvider(INamedPipeConfig config)
    {
        _config = config;
    }

    /// <summary>
    /// Throws until SetCurrentUser has been called, so GetPipeName and the client's mutex name fail
    /// before then.
    /// </summary>
    public string Username => _username ?? throw new InvalidOperationException("Current user not set");
    /// <summary>
    /// No check on the value; a later call replaces the user.
    /// </summary>
    public void SetCurrentUser(string username)
    {
        _username = username;
    }

    public string GetPipeName()
    {
        return _config.BasePipeName + '_' + Username;
    }
}
