namespace Lornetec.ExceptionHandling;
/// <summary>
/// This interface is implemented by classes from which we must take data into a crash report, but which potentially include
/// confidential user data such as full path names or content of documents or files.
/// Therefore, this interface must be implemented by each such class to obfuscate potential confidential data out of any
/// string containing them (such as path names are usually part of exception messages).
/// </summary>
public interface INeedObfuscation
{
    /// <summary>
    /// The returned text goes into a crash report, so it must hold no confidential data such as
    /// full paths or document content.
    /// </summary>
    string ToObfuscatedString();
}
