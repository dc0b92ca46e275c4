/*
 * Derives a per-user pipe name from the configured base name and the current OS user name.
 */
namespace Lornetec.CompareTool.Ipc.NamedPipe;

public class EnvironmentPipeNameProvider(INamedPipeConfig config) : IPipeNameProvider
{
	public string Username => Environment.UserName;

	public string GetPipeName() => $"{config.BasePipeName}_{Environment.UserName}";
}
