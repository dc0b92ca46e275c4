using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

/// <summary>
/// VML is a very complex format and is only partly implemented in this project.
/// In order to improve display there are several preprocessing steps for VML
/// currently implemented.
/// </summary>
internal class PreprocessVml : IProcessingStep
{
    /// <summary>
    /// The order matters: shape types are renamed first so shapes and fallback copies can be
    /// pointed at the new ids, and fallback shape ids are renamed before the rest so the
    /// document-wide pass can skip them.
    /// </summary>
    public void Preprocess(DocxDocument document)
    {
        foreach (DocxPart part in document.ContentParts)
        {
            var (shapeTypeIdRemap, shapeTypesById) = GiveShapeTypesUniqueIds(part);
            UpdateShapesWithNewIds(part, shapeTypeIdRemap);
            AddShapeTypesToFallbackElements(part, shapeTypesById);
            var shapeIdMap = UpdateShapeIdsInFallback(part);
            UpdateShapeIdsInDocument(part, shapeIdMap);
        }
    }

    public void Postprocess(DocxDocument document) { }

    /// <summary>
    /// Go throug the document and give all shapetype elements a new unique name.
    /// Save shapetypes and the corresponding IDs in dictionaries, so that
    /// shape elements with a link to the shapetype can be updated later.
    /// </summary>
    /// <param name="part"></param>
    private static (
        Dictionary<string, string> shapeTypeIdRemap,
        Dictionary<string, IReadOnlyXElement> shapeTypesById
    ) GiveShapeTypesUniqueIds(DocxPart part)
    {
        var shapeTypeIdRemap = new Dictionary<string, string>();
        var shapeTypesById = new Dictionary<string, IReadOnlyXElement>();

        foreach (
            var elem in part
                .XRoot.AssertNotNull()
                .Descendants(VML.shapetype)
        )
        {
            var attribute = elem.Attribute(VMLUnprefixed.id);
            if (attribute is null)
            {
                continue;
            }

            var newId = NewId();
            // Keys carry a leading "#" because shapes refer to a shape type as "#id"; the new id
            // itself is stored without it.
            shapeTypeIdRemap[$"#{attribute.Value }"] = newId;
            attribute.SetValue(newId);
            shapeTypesById[newId] = elem;
        }

        return (shapeTypeIdRemap, shapeTypesById);
    }

    private static void UpdateShapesWithNewIds(
        DocxPart part,
        Dictionary<string, string> shapeTypeIdRemap
    )
    {
        foreach (
            var elem in part
                .XRoot.AssertNotNull()
                .Descendants(VML.shape)
        )
        {
            var typeAttribute = elem.Attribute(VMLUnprefixed.type);
            if (typeAttribute is null)
            {
                continue;
            }

            // A type written without "#" is normalised to "#id" so it matches the remap key either
            // way.
            var typeValue = typeAttribute.Value.StartsWithIgnoringCase("#")
                ? typeAttribute.Value
                : "#" + typeAttribute.Value;
            if (shapeTypeIdRemap.TryGetValue(typeValue, out var newValue))
            {
                // Types that match no renamed shape type are left as they are.
                typeAttribute.SetValue(newValue);
            }
        }
    }

    /// <summary>
    /// Go through the shapes in the fallback elements and change their IDs to new unique IDs.
    /// </summary>
    /// <param name="part"></param>
    /// <returns>
    /// Returns a dictionary to be used for updating elements that are no
    /// in the mc:Fallback element. The dictionary contains Ids that have been
    /// changed to a unique Id as key and the new Id as value.
    /// </returns>
    private static Dictionary<string, string> UpdateShapeIdsInFallback(DocxPart part)
    {
        var updateDict = new Dictionary<string, string>();
        foreach (
            var shape in part
                .XRoot.AssertNotNull()
                .Descendants(MC.Fallback)
                .SelectMany(fallback => fallback.Descendants(MarkupClass.VmlShapeIds))
        )
        {
            var shapeId = shape.Attribute(VMLUnprefixed.id)?.Value;
            if (shapeId is not null)
            {
                var newId = NewId();
                // If the same old id occurs twice in fallbacks, each gets its own new id but the
                // map keeps only the last one.
                shape.Attribute(VMLUnprefixed.id).AssertNotNull().SetValue(newId);
                updateDict[shapeId] = newId;
            }
        }

        foreach (
            var oleObject in part
                .XRoot.AssertNotNull()
                .Descendants(MC.Fallback)
                .SelectMany(fallback => fallback.Descendants(O.OLEObject))
        )
        {
            var shapeIdAttValue = oleObject.Attribute(VMLUnprefixed.ShapeID);
            // OLE objects in a fallback are repointed only to ids renamed in a fallback; other
            // references wait for the document-wide pass.
            if (shapeIdAttValue is not null && updateDict.Count != 0)
            {
                if (updateDict.ContainsKey(shapeIdAttValue.Value))
                {
                    shapeIdAttValue.SetValue(updateDict[shapeIdAttValue.Value]);
                }
            }
        }

        return updateDict;
    }

    /// <summary>
    /// Update all IDs declared in w:control, w:objectEmbed, o:OLEObject and o:signatureline
    /// and that have not been updated before.
    /// </summary>
    private static void UpdateShapeIdsInDocument(
        DocxPart part,
        Dictionary<string, string> shapeIdMap
    )
    {
        // Save new IDs in a separate Dictionary to make sure that no ID in 
        // the corresponding elements gets updated twice.
        var idDict = new Dictionary<string, string>();
        foreach (var shapeIdContainer in part.XRoot.AssertNotNull().Descendants(MarkupClass.VmlShapeIds))
        {
            var idValue = shapeIdContainer.Attribute(VMLUnprefixed.id)?.Value;
            if (idValue is not null)
            {
                // Ids already renamed in a fallback are skipped so they are not renamed twice.
                if (shapeIdMap.ContainsValue(idValue))
                {
                    continue;
                }
                var newId = NewId();
                shapeIdContainer.Attribute(VMLUnprefixed.id).AssertNotNull().SetValue(newId);
                // References are rewritten from this map only, so ids changed in a fallback are
                // never looked up here.
                idDict[idValue] = newId;
            }
        }

        var updateElements = new Dictionary<XName, XName>()
        {
            { O.OLEObject, VMLUnprefixed.ShapeID },
            { W.control, W.shapeid },
            { W.Namespace + "objectEmbed", W.shapeId },
        };

        // Each element type keeps its shape id in a different attribute, looked up by element
        // name.
        foreach (
            var shapeInfo in part
            .XRoot.AssertNotNull()
            .Descendants(updateElements.Keys.ToArray())
        )
        {
            var elemAttribute = updateElements[shapeInfo.Name];
            var idAttribute = shapeInfo.Attribute(elemAttribute);
            if (idAttribute != null && idDict.ContainsKey(idAttribute.Value))
            {
                idAttribute.SetValue(idDict[idAttribute.Value]);
            }
        }

        // Since signature lines aren't in the mc:Fallback and only have one ID,
        // we can simply update them here.
        foreach (var sigLine in part.XRoot.AssertNotNull().Descendants(O.Namespace + "signatureline"))
        {
            // Signature lines get a braced upper-case GUID rather than the plain hex id used
            // elsewhere.
            sigLine.Attribute(VMLUnprefixed.id)?.SetValue(NewGuid());
        }
    }

    /// <summary>
    /// Shape type elements are sometimes missing in the mc:Fallback. If this is
    /// the case, the missing elements are added.
    /// </summary>
    private static void AddShapeTypesToFallbackElements(
        DocxPart part,
        Dictionary<string, IReadOnlyXElement> shapeTypeDict
    )
    {
        // With no renamed shape types nothing in a fallback could be matched, so the pass is
        // skipped.
        if(!shapeTypeDict.Any())
        {
            return;
        }

        foreach (
            var shape in part
                .XRoot.AssertNotNull()
                .Descendants(MC.Fallback)
                .SelectMany(fallback => fallback.Descendants(MarkupClass.VmlShapeIds))
            )
        {
            var shapeType = shape.Attribute(VMLUnprefixed.type);
            if (shapeType is null)
            {
                continue;
            }

            // The type value is compared as it stands, so only a value equal to a renamed id
            // without "#" finds a shape type here.
            var targetId = shapeType.Value;
            if (!shape
                .ElementsBeforeSelf(VML.shapetype)
                .Any(e => e.Attribute(VMLUnprefixed.id)?.Value == targetId)
                && shapeTypeDict.TryGetValue(targetId, out var shapeTypeElem))
            {
                // A clone is inserted so the shape type elsewhere stays in place; the copy gets
                // its own id and the shape is pointed at it.
                var newShapeTypeElem = shapeTypeElem.Clone();
                var newId = NewId();
                newShapeTypeElem
                    .Attribute(VMLUnprefixed.id)
                    .AssertNotNull()
                    .SetValue(newId);
                shapeType.SetValue(newId);
                shape.AddBeforeSelf(newShapeTypeElem);
            }
        }
    }

    /// <summary>
    /// Returns "a new ID"
    /// </summary>
    private static string NewId() => Guid.NewGuid().ToString().Replace("-", "");

    /// <summary>
    /// Returns "{A new Guid}"
    /// </summary>
    private static string NewGuid()
    {
        var guid = Guid.NewGuid().ToString("N").ToUpper(System.Globalization.CultureInfo.InvariantCulture);
        // Example: 32 hex characters regrouped as 8-4-4-4-12 and wrapped in braces.
        var formattedGuid = $"{guid.Substring(0, 8)}-{guid.Substring(8, 4)}-{guid.Substring(12, 4)}-{guid.Substring(16, 4)}-{guid.Substring(20)}";
        return "{" + formattedGuid + "}";
    }
}
