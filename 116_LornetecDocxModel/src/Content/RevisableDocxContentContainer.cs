/*
 * Adds a revision tag to content containers and can push a non-null tag down into their children.
 */
using Lornetec.Docx.Model.Packaging;


namespace Lornetec.Docx.Model.Content;

public abstract class RevisableDocxContentContainer<T> : DocxContentContainer, IRevisable, IRevisionPropagator
    where T : DocxContent, IRevisable
{
    private Revision? revision;
   
    protected RevisableDocxContentContainer() { }
    protected RevisableDocxContentContainer(RevisableDocxContentContainer<T> other)
    {
        // Adds the other container's children before copying its revision.
        Add(other.Elements());
        Revision = other.Revision;
    }

    public Revision? Revision
    {
        get => revision;
        set => revision = value;
    }
    
    DocxContent IRevisionPropagator.SetRevision(Revision? tag) => SetRevision(tag);
    
    
    /// <summary>
    /// A non-null tag is set on each direct child that implements IRevisionPropagator, and child
    /// containers repeat this for their own children. A null tag clears only this container and
    /// leaves the children's revisions as they were.
    /// </summary>
    public virtual T SetRevision(Revision? tag)
    {
        Revision = tag;
        if (tag == null)
        {
            return (T)(object)this;
        }
        foreach (var revisionPropagator in Elements<IRevisionPropagator>())
        {
            revisionPropagator.SetRevision(tag);
        }
        return (T)(object)this;
    }
}
