namespace Lornetec.Opc;

// Immutable handle to one part of an OpcPackage. OpenRead gives
// read-only access to the part's content.
public sealed class OpcPart
{
    private readonly OpcPackage owner;
    private readonly OpcPartName name;

    /// <summary>
    /// The handle stores only the owner and name; content and content type are looked up from the
    /// owner each time.
    /// </summary>
    internal OpcPart(OpcPackage owner, OpcPartName name)
    {
        this.owner = owner;
        this.name = name;
    }

    public OpcPartName Name
    {
        get => this.name;
    }

    public Uri Uri
    {
        get => this.Name.Uri;
    }

    public string ContentType
    {
        get => this.Owner.GetContentType(this.Name);
    }

    /// <summary>
    /// Each call opens a new stream from the owner; disposing it is the caller's job.
    /// </summary>
    public Stream OpenRead()
    {
        return this.Owner.OpenPart(this.Name);
    }

    internal OpcPackage Owner
    {
        get => this.owner;
    }
}
