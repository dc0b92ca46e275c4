/*
 * Gives a single content item a settable revision tag. SetRevision stores the tag and returns the
 * item typed as T for chaining, and the explicit interface method routes non-generic callers to
 * it.
 */
using Lornetec.Docx.Model.Packaging;

namespace Lornetec.Docx.Model.Content;

public abstract class RevisableDocxContent<T> : DocxContent, IRevisable, IRevisionPropagator
    where T : DocxContent, IRevisable
{
    private Revision? revision;

    protected RevisableDocxContent() { }

    protected RevisableDocxContent(RevisableDocxContent<T> other)
    {
        Revision = other.Revision;
    }

    public Revision? Revision
    {
        get => revision;
        set => revision = value;
    }

    DocxContent IRevisionPropagator.SetRevision(Revision? tag) => SetRevision(tag);

    public T SetRevision(Revision? tag)
    {
        Revision = tag;
        // The cast through object succeeds only when this instance really is a T, so subclasses
        // must name themselves as T.
        return (T)(object)this;
    }
}
