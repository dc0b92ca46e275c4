namespace Lornetec.Bind.Engine.Redaction;

using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

/// <summary>Targets a mark member by hash against one version's inventory — the order path.</summary>
internal sealed class InventoryMarkTargets(MarkInventory inventory) : IMarkTargets
{
    /// <summary>
    /// Finds a bundle image on the mark's page by its object hash. <paramref name="why"/> is null when it was found,
    /// otherwise it says why not.
    /// </summary>
    public IReadOnlyList<ImageRef> Image(Mark mark, string imageRef, out string? why)
    {
        if (mark.Page is not { } page)
        {
            why = "no page";
            return [];
        }

        // A page whose images weren't all listed is refused outright, so a missing hit there is
        // never reported as the image being absent.
        if (inventory.ImagesUnread.Contains(page))
        {
            why = "the page's images couldn't all be listed";
            return [];
        }

        // Every placement of the hash on the page is returned, so an image drawn twice on the page
        // yields two refs.
        var hits = inventory.Images.Where(i => i.Page == page && i.ObjectHash == imageRef)
            .Select(i => new ImageRef(i.ObjectHash, i.Placement)).ToList();
        if (hits.Count == 0)
        {
            why = "image not on the page";
            return [];
        }

        why = null;
        return hits;
    }

    /// <summary>
    /// Must be unambiguous within the version: when several objects match, none is taken rather than redacting more
    /// than was asked for.
    /// </summary>
    public ObjectRedaction? Object(Mark mark, MarkObject target, out string? why)
    {
        // The kind is compared in its wire form, which is how the inventory's objects carry it.
        var kind = MatterJson.Wire(target.Kind);
        var hits = inventory.Objects.Where(o => o.Kind == kind && o.Ref == target.Ref).ToList();
        (why, var found) = hits switch
        {
            [] => ("object not in this version", (ObjectRedaction?)null),
            [var single] => (null, single.Redaction),
            _ => ("object not unique", null),
        };
        return found;
    }
}
