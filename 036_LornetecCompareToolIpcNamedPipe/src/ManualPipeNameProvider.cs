/*
 * Pipe name provider whose user is set explicitly by the caller; the pipe name is the base name,
 * an underscore, then that user.
 */
namespace Lornetec.CompareTool.Ipc.NamedPipe;

public class ManualPipeNameProvider(INamedPipeConfig config) : IPipeNameProvider
{
    private string? currentUser;

    public string Username => this.currentUser ?? throw new InvalidOperationException("Current user not set");

    public void SetCurrentUser(string username)
    {
        this.currentUser = username;
    }

    /// <summary>
    /// Throws InvalidOperationException until SetCurrentUser has been called.
    /// </summary>
    public string GetPipeName() => $"{config.BasePipeName}_{this.Username}";
}
