using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Model.Processing.Steps;

/// <summary>
///     HTML is a really fast and loose language with undefined behavior in many spots.
///     Because of this, you can have <table>'s without a <tbody>. Since we classify those as their own component,
///     we add a TBody inside it during the processing phase so its behavior is consistent.
/// </summary>
internal class TBodyProcessor : IProcessingStep
{
    public void Preprocess(HtmlDocument document)
    {
    }

    public void Postprocess(HtmlDocument document)
    {
        // Convert all tables into ones that only contain TBodies
        // If the tables already have a tbody, this doens't change anything
        // If they don't have a tbody, this converts it into one so our processing logic is easier.
        foreach (HtmlTable table in document.Body.Descendants<HtmlTable>().ToList())
        {
            // A table that already has a tbody is left as it is; otherwise every child is moved
            // into a new tbody.
            if (table.Elements().OfType<TBody>().Any())
            {
                continue;
            }

            List<HtmlElement> children = [.. table.Elements()];
            children.Remove();
            var body = new TBody();
            body.Add(children);
            // The new body is added after the children are removed, so it becomes the table's only
            // child.
            table.Add(body);
        }
    }
}
