
/*
 * Builds the pipe name from the configured base name, an underscore and the current OS user name,
 * e.g. base "app" and user "bob" give "app_bob".
 */
namespace Lornetec.Ipc.NamedPipe;

public class EnvironmentPipeNameProvider:IPipeNameProvider
{
    private readonly INamedPipeConfig _config;

    public EnvironmentPipeNameProvider(INamedPipeConfig config)
    {
        _config = config;
    }

    public string? Username => Environment.UserName;

    public string GetPipeName()
    {
        return _config.BasePipeName + '_' + Environment.UserName;
    }
}
