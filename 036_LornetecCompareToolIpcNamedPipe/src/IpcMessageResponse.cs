namespace Lornetec.CompareTool.Ipc.NamedPipe;

using Lornetec.Utilities.NetStandard.Files;

public abstract partial record IpcMessageResponse(string Result)
{
    /// <summary>
    /// The text the pipe server writes back: clients read "ERR:" plus the message for a failure and
    /// "CONTENT:" plus the payload for content, and the compare-email caller reads the result file
    /// the reply names; other responses answer with their result word.
    /// </summary>
    public string Reply => this switch
    {
        Failed failed => "ERR:" + failed.Message,
        ContentResponse content => "CONTENT:" + content.Content,
        CompareEmail email => email.ResultPath,
        _ => this.Result,
    };

    public sealed partial record Empty() : IpcMessageResponse("ok");

    public sealed partial record ContentResponse(string Content) : IpcMessageResponse("ok");

    public sealed partial record CompareEmail(FilePath ResultPath) : IpcMessageResponse("CompareEmailUI");
}
