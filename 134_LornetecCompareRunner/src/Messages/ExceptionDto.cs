/*
 * Turns an exception chain into a serializable record of type name, message, stack trace and
 * nested inner record, which can be rendered back as text or wrapped in a RemoteException.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Lornetec.CompareRunner.Messages;

[Serializable]
[DataContract]
public sealed record ExceptionDto
{
    public ExceptionDto(string TypeName, string Message, string StackTrace, ExceptionDto Inner)
    {
        this.TypeName = TypeName;
        this.Message = Message;
        this.StackTrace = StackTrace;
        this.Inner = Inner;
    }

    [DataMember]
    public string TypeName { get; init; }

    [DataMember]
    public string Message { get; init; }
    
    [DataMember]
    public string? StackTrace { get; init; }
    
    [DataMember]
    public ExceptionDto? Inner { get; init; }

    /// <summary>
    /// Recurses down InnerException, so a chain of three exceptions becomes three nested records;
    /// the short type name is used when FullName is null.
    /// </summary>
    public static ExceptionDto FromException(Exception ex) => new (
        ex.GetType().FullName ?? ex.GetType().Name,
        ex.Message,
        ex.StackTrace,
        ex.InnerException != null ? FromException(ex.InnerException) : null);

    public RemoteException ToException()
    { 
        return new RemoteException(this);
    }

    /// <summary>
    /// Builds text shaped like Exception.ToString: the inner record's text follows " ---&gt; " and
    /// an end marker line, then this record's stack trace follows on a new line when present.
    /// </summary>
    public override string ToString()
    {
        string text = TypeName + ": " + Message;
        if (Inner != null)
        {
            text = text + " ---> " + Inner?.ToString() + Environment.NewLine + "   --- End of inner exception stack trace ---";
        }

        if (StackTrace != null)
        {
            text = text + Environment.NewLine + StackTrace;
        }
        return text;
    }

    public void Deconstruct(out string TypeName, out string Message, out string? StackTrace, out ExceptionDto? Inner)
    {
        TypeName = this.TypeName;
        Message = this.Message;
        StackTrace = this.StackTrace;
        Inner = this.Inner;
    }
}
