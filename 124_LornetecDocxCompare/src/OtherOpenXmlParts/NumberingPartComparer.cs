/*
 * Merges the WordprocessingML numbering part of the left document with the right one's and stores
 * the result in the revision document. When only the left side has a part, it is copied over with
 * its relationships. When both do, picture bullets, abstract numbering definitions and numbering
 * instances are merged in that order. Each pass keeps the right items, appends left items that
 * have no equal right counterpart under fresh ids, and returns a map of changed left ids. That map
 * is written back into the left document before the next pass reads it, so the left document is
 * modified, not only read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Collections;
using Lornetec.Docx.Common.Utilities;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Elements;
using Lornetec.Docx.Format.Numbering;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.OtherOpenXmlParts;
using Lornetec.Docx.Schema.XNames;

internal static class NumberingPartComparer
{
    /// <summary>
    /// Picks one of three cases. With no left part, nothing happens. With both parts, a full merge
    /// runs. With only a left part, the left root is cloned into a newly created revision part.
    /// </summary>
    public static void MergeNumberingParts(
        DocxDocument leftDocument,
        IReadOnlyDocxDocument rightDocument,
        DocxDocument revisionDocument)
    {
        var leftPart = leftDocument.MainDocxPart.NumberingDefinitionsPart;
        var rightPart = rightDocument.MainDocxPart.NumberingDefinitionsPart;
        var revisionPart = revisionDocument.MainDocxPart.NumberingDefinitionsPart;

        // Without a left numbering part there is nothing to bring into the revision document, so
        // it stays as it is.
        if (leftPart is null)
        {
            return;
        }

        if (rightPart is not null)
        {
            MergeExistingNumberingParts(leftDocument, rightDocument, revisionDocument);
        }
        else
        {
            // The right document has no numbering part here, and the revision document is expected
            // to have none either.
            Assert.That(revisionPart is null, "revisionPart is null");
            // A default part is created first so that a DocxPart exists as the target for the
            // relationships copied with the clone. Its content is then replaced by the cloned left
            // root.
            var numberingPartId = revisionDocument.MainDocxPart.AddDefaultNumberingDefinitionsPart();
            revisionPart = revisionDocument.MainDocxPart.GetPartById(numberingPartId);

            var newRoot = DocxUtils.CloneElementAndUpdateRelationships(
                leftPart.XRoot.AssertNotNull(),
                leftPart,
                (DocxPart)revisionPart!,
                true);
            revisionDocument.MainDocxPart.AddOrReplaceNumberingDefinitionsPart(newRoot);
        }
    }

    /// <summary>
    /// The order of the steps matters. Each merge pass reads leftDocument after the preceding
    /// Update call has replaced its numbering part with renumbered ids. The abstract-number and
    /// numbering-instance passes compare left items against right ones by these ids.
    /// </summary>
    private static void MergeExistingNumberingParts(
        DocxDocument leftDocument,
        IReadOnlyDocxDocument rightDocument,
        DocxDocument revisionDocument)
    {
        var newNumPicBullets = MergeNumPicBullets(leftDocument, rightDocument, revisionDocument);

        var numPicBullets = newNumPicBullets.numPicBullets;
        var numPicBulletsIdMap = newNumPicBullets.numPicBulletsIdMap;

        // Renumbers the left numPicBullet elements and their lvlPicBulletId references, so left
        // abstract definitions that use a moved bullet now name the bullet's merged id.
        UpdateNumPicIds(leftDocument, numPicBulletsIdMap);

        var newAbstractNumberingDefinitionsResult =
            MargeAbstractNumberings(leftDocument, rightDocument);

        var abstractNumberingDefinitions = newAbstractNumberingDefinitionsResult.abstractNumberingDefinitions;
        var abstractNumberingIdMap = newAbstractNumberingDefinitionsResult.oldAbstractNumIdMapNewIdAndNSID;

        // Rewrites left abstractNumId and nsid values, including the abstractNumId references
        // inside w:num. MergeNumberingDefinitions groups candidates by AbstractNumId, so left
        // instances must already carry the merged abstract ids.
        UpdateAbstractNumIds(leftDocument, abstractNumberingIdMap);

        var newNumberingDefinitionsResult =
            MergeNumberingDefinitions(leftDocument, rightDocument);

        var numberingDefinitions = newNumberingDefinitionsResult.numberingDefinitions;
        var numberingDefinitionsIdMap = newNumberingDefinitionsResult.mapLeftNumberingDefIdToNewId;

        // Besides the numbering part, this also rewrites numId references in the left styles part
        // and content parts.
        UpdateNumIds(leftDocument, numberingDefinitionsIdMap);

        // The new root is a childless copy of the right root. It then receives the namespace
        // declarations of both roots before the merged children are added.
        var newRightRootNumbering =
            rightDocument.MainDocxPart.NumberingDefinitionsPart.XRoot.CloneWithoutChildren();

        var leftRootNumbering = leftDocument.MainDocxPart.NumberingDefinitionsPart.XRoot;
        var rightRootNumbering = rightDocument.MainDocxPart.NumberingDefinitionsPart.XRoot;
        DocxUtils.MergeNamespaceDeclarations(
            leftElement: leftRootNumbering,
            rightElement: rightRootNumbering,
            revisedElement: newRightRootNumbering);

        // Children are appended in the WordprocessingML schema sequence: numPicBullet,
        // abstractNum, num, then numIdMacAtCleanup. The numIdMacAtCleanup elements come only from
        // the right root.
        newRightRootNumbering.Add(numPicBullets);
        newRightRootNumbering.Add(
            abstractNumberingDefinitions
                .Select(num => num.ToXElement())
                .ToArray<object>()
        );
        newRightRootNumbering.Add(
            numberingDefinitions
                .Select(num => num.ToXElement())
                .ToArray<object>()
        );
        newRightRootNumbering.Add(
            rightRootNumbering
                .Elements(XNames.W.numIdMacAtCleanup)
                .ToArray<object>()
        );

        revisionDocument.MainDocxPart.AddOrReplaceNumberingDefinitionsPart(newRightRootNumbering);
    }

    /// <summary>
    /// Starts from a copy of the right abstract definitions. rightNumIds is seeded with their
    /// abstractNumIds in standard format. newIdRightNumas is seeded with their distinct non-null
    /// Nsids in hexadecimal format. The loop variable rightNum walks the left definitions.
    /// </summary>
    private static (
        IEnumerable<AbstractNumberingDefinition> abstractNumberingDefinitions,
        Dictionary<string, (string newAbstractNumIdAndNSID, string newNSID)>
        oldAbstractNumIdMapNewIdAndNSID)
        MargeAbstractNumberings(
            IReadOnlyDocxDocument leftDocument,
            IReadOnlyDocxDocument rightDocument)
    {
        var leftNums = leftDocument.MainDocxPart.AbstractNumberingDefinitions.AssertNotNull().Values;

        var rightNums = rightDocument.MainDocxPart.AbstractNumberingDefinitions.AssertNotNull().Values.ToList();
        var newRightNums = rightNums.ToList();

        var rightNumIds = new StringIdManager(string.Empty, StringIdFormat.Standard);
        rightNumIds.AddRange(newRightNums.Select(num => num.AbstractNumId));

        var newIdRightNumas = new StringIdManager(string.Empty, StringIdFormat.Hexadecimal);
        newIdRightNumas.AddRange(
            newRightNums
                .Select(num => num.Nsid)
                .WhereNotNull()
                .Distinct()
        );

        // Right definitions are keyed by Nsid. A definition without one gets a freshly generated
        // key, which also reserves that value in newIdRightNumas, so later new Nsids cannot reuse
        // it.
        var rightNumsByNsid = newRightNums.ToDictionaryIgnoringDoubles(a => a.Nsid ?? newIdRightNumas.GetNextId());

        var newAbstractNumberingIdMap =
            new Dictionary<string, (string newAbstractNumIdAndNSID, string newNSID)>();

        foreach (var rightNum in leftNums)
        {
            // A left definition is reused only when it has an Nsid, a right definition has the
            // same Nsid, and both are equal apart from AbstractNumId. A left definition without an
            // Nsid is always appended as new.
            if (rightNum.Nsid is { } nsid &&
                rightNumsByNsid.TryGetValue(nsid, out var matchNumab) &&
                AbstractNumberingDefinition.EqualUpToAbstractNumId(rightNum, matchNumab))
            {
                // Equal ids need no map entry. Example: left id "3" matching right id "0" records
                // "3" mapped to ("0", right Nsid).
                if (rightNum.AbstractNumId != matchNumab.AbstractNumId)
                {
                    newAbstractNumberingIdMap[rightNum.AbstractNumId] =
                        (matchNumab.AbstractNumId, matchNumab.Nsid!);
                }

                continue;
            }

            // The appended copy takes the id returned by UpdateIdIfNeeded. It always receives a
            // newly generated Nsid, even when its own Nsid does not clash. The map entry is
            // written in every case so that UpdateAbstractNumIds also rewrites the nsid.
            var newAbstractNumIdAndNSIDForLeft = rightNumIds.UpdateIdIfNeeded(rightNum.AbstractNumId);
            var newNSID = newIdRightNumas.GetNextId();
            var num = rightNum.WithId(newAbstractNumIdAndNSIDForLeft, newNSID);

            newRightNums.Add(num!);
            newAbstractNumberingIdMap[rightNum.AbstractNumId] =
                (newAbstractNumIdAndNSIDForLeft, newNSID);
        }

        return (newRightNums, newAbstractNumberingIdMap);
    }

    /// <summary>
    /// Starts from all right bullets, keyed by numPicBulletId. ToDictionary throws if either part
    /// repeats an id. The id manager is seeded with the right ids.
    /// </summary>
    private static (
        IEnumerable<IReadOnlyXElement> numPicBullets,
        Dictionary<string, string> numPicBulletsIdMap)
        MergeNumPicBullets(
            IReadOnlyDocxDocument leftDocument,
            IReadOnlyDocxDocument rightDocument,
            IReadOnlyDocxDocument revisionDocument)
    {
        var leftNumberingDefinitionsPart = leftDocument.MainDocxPart.NumberingDefinitionsPart;

        var leftNumPicBullets =
            leftNumberingDefinitionsPart.XRoot
                .Elements(XNames.W.numPicBullet)
                .ToDictionary(
                    x => x.Attribute(XNames.W.numPicBulletId).AssertNotNull().Value
                );

        var rightNumberingDefinitionsPart = rightDocument.MainDocxPart.NumberingDefinitionsPart;

        var rightNumPicBullets =
            rightNumberingDefinitionsPart.XRoot
                .Elements(XNames.W.numPicBullet)
                .ToDictionary(
                    x => x.Attribute(XNames.W.numPicBulletId).AssertNotNull().Value
                );

        var commonNumPicBullets = rightNumPicBullets.Values.ToList();

        var numPicBulletsIdManager = new StringIdManager(string.Empty, StringIdFormat.Standard);
        numPicBulletsIdManager.AddRange(rightNumPicBullets.Keys);

        var numPicBulletsIdMap = new Dictionary<string, string>();
        foreach (var (leftPictId, leftNumPicBullet) in leftNumPicBullets)
        {
            var leftHash = GetNumPicBulletHash(leftNumPicBullet, leftNumberingDefinitionsPart);
            // A left bullet counts as already present only when the right part has the same id and
            // both hashes agree, comparing both the bullet type and the content key. A matching
            // bullet under a different id is not detected.
            if (rightNumPicBullets.TryGetValue(leftPictId, out var rightNumPicBullet))
            {
                var rightHash = GetNumPicBulletHash(rightNumPicBullet, rightNumberingDefinitionsPart);
                if (leftHash == rightHash)
                {
                    // same numpic bullet
                    continue;
                }
            }

            // Every left bullet that is kept gets the next free id, even if its own id is unused
            // on the right. Example: with right ids "0" and "1", a differing left "0" is mapped to
            // whatever GetNextId returns.
            var newPictId = numPicBulletsIdManager.GetNextId();
            numPicBulletsIdMap[leftPictId] = newPictId;

            // The clone's relationships are re-created against the revision numbering part, so
            // image references resolve in the revision package.
            var newNumPicBullet = DocxUtils.CloneElementAndUpdateRelationships(
                leftNumPicBullet,
                leftNumberingDefinitionsPart,
                (DocxPart)revisionDocument.MainDocxPart.NumberingDefinitionsPart,
                true);

            newNumPicBullet.Attribute(XNames.W.numPicBulletId).SetValue(newPictId);

            var (leftContentType, _) = GetNumPicBulletContent(leftNumPicBullet);

            // For VML bullets, the cloned shapetype is dropped when any bullet already collected
            // has a shapetype with the same id. This leaves one shapetype per id across the merged
            // bullets.
            if (leftContentType == NumPicBulletType.Pict)
            {
                var found = new
                {
                    Old = newNumPicBullet.Descendants(XNames.VML.shapetype).FirstOrDefault(),
                    Id = null as string
                };

                found = found with
                {
                    Id = found.Old?.Attribute(XNames.VMLUnprefixed.id).Value
                };

                if (found.Old is not null &&
                    commonNumPicBullets.Descendants(XNames.VML.shapetype).Any(t =>
                        t.Attribute(XNames.VMLUnprefixed.id).Value == found.Id))
                {
                    found.Old.Remove();
                }
            }

            commonNumPicBullets.Add(newNumPicBullet);
        }

        return (commonNumPicBullets, numPicBulletsIdMap);
    }

    /// <summary>
    /// Only the first child element is inspected. An mc:AlternateContent child is resolved through
    /// its first mc:Choice, which is why the assert also accepts Choice. Any other child, or none,
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    private static (NumPicBulletType numPicBulletType, IReadOnlyXElement bulletContent) GetNumPicBulletContent(
        IReadOnlyXElement numPicBullet)
    {
        Assert.That(numPicBullet.Name.IsAnyOf(XNames.W.numPicBullet, XNames.MC.Choice));

        var bulletContent = numPicBullet.Elements().FirstOrDefault();

        return bulletContent?.Name == XNames.W.pict
            ? (NumPicBulletType.Pict, bulletContent.AssertNotNull())
            : bulletContent?.Name == XNames.W.drawing
                ? (NumPicBulletType.Drawing, bulletContent.AssertNotNull())
                : bulletContent?.Name == XNames.MC.AlternateContent
                    ? GetNumPicBulletContent(bulletContent!.Element(XNames.MC.Choice).AssertNotNull())
                    : throw new ArgumentOutOfRangeException(
                        nameof(numPicBullet),
                        numPicBullet,
                        $"{nameof(numPicBullet)} is not pict or drawing");
    }

    /// <summary>
    /// Produces the comparison key used by MergeNumPicBullets. For pict bullets the key is an id
    /// attribute taken from the VML content. For drawing bullets it is the image hash obtained
    /// through the part's relationship.
    /// </summary>
    private static (NumPicBulletType numPicBulletType, string bulletContentHashCode) GetNumPicBulletHash(
        IReadOnlyXElement numPicBullet,
        IReadOnlyDocxPart part)
    {
        var (numPicBulletType, bulletContent) = GetNumPicBulletContent(numPicBullet);

        switch (numPicBulletType)
        {
            case NumPicBulletType.Pict:
            {
                Assert.That(bulletContent.Name == XNames.W.pict);
                // For pict bullets the id attribute of the first child that is not a shapetype stands
                // in for the image identity (a shapetype id only when no other child has one), and
                // First throws when no child has one.
                var imageHash = bulletContent.AssertNotNull().Elements()
                    .OrderBy(x => x.Name == XNames.VML.shapetype)
                    .Select(x => x.Attribute(XNames.VMLUnprefixed.id)?.Value).WhereNotNull().First();

                return (numPicBulletType, imageHash);
            }
            case NumPicBulletType.Drawing:
            {
                Assert.That(bulletContent.Name == XNames.W.drawing);
                Assert.That(bulletContent.IsImage(), "Expected drawing image type for num pic bullet");
                var (picId, isLinkedImage) = bulletContent.GetRelationShipId();
                // An unresolved image hash becomes the empty string. Two drawing bullets whose
                // hashes both fail to resolve therefore compare equal.
                var imageHash = part.GetImageHash(picId, isLinkedImage) ?? string.Empty;

                return (numPicBulletType, imageHash);
            }
            default:
                throw new ArgumentOutOfRangeException(
                    nameof(numPicBullet),
                    numPicBullet,
                    $"cannot hash {nameof(numPicBullet)}");
        }
    }

    /// <summary>
    /// Starts from the right instances. Each left instance is compared only with right instances
    /// that share its AbstractNumId, which has already been remapped. The lookup is built from the
    /// right list before the loop, so left instances appended here are never matched by later ones.
    /// </summary>
    private static (IEnumerable<NumberingDefinition> numberingDefinitions,
        Dictionary<string, string> mapLeftNumberingDefIdToNewId)
        MergeNumberingDefinitions(
            IReadOnlyDocxDocument leftDocument,
            IReadOnlyDocxDocument rightDocument)
    {
        var leftNumberingDefinitions = leftDocument.MainDocxPart.NumberingDefinitions.Values;

        var rightNumberingDefinitions = rightDocument.MainDocxPart.NumberingDefinitions.Values.ToList();
        var commonNumberingDefinitions = rightNumberingDefinitions.ToList();

        var definitionsByAbstractNumIds = commonNumberingDefinitions.GroupBy(a => a.AbstractNumId)
            .ToDictionary(p => p.Key, p => p.ToList()
            );

        var numberingIdManager = new StringIdManager(string.Empty, StringIdFormat.Standard);
        numberingIdManager.AddRange(rightNumberingDefinitions.Select(num => num.NumId));

        var numberingIdMap = new Dictionary<string, string>();
        foreach (var leftDefinition in leftNumberingDefinitions)
        {
            NumberingDefinition? matchingLeft = null;
            var definitionWithSameId =
                definitionsByAbstractNumIds.TryGetValue(leftDefinition.AbstractNumId, out var sameAbstractNumberings) &&
                TryGetMatchingNumberingDefinition(
                    sameAbstractNumberings,
                    leftDefinition,
                    out matchingLeft);

            if (definitionWithSameId)
            {
                // A match with the same NumId needs no map entry. A match with a different NumId
                // maps the left id to the right one.
                if (leftDefinition.NumId != matchingLeft!.NumId)
                {
                    numberingIdMap[leftDefinition.NumId] = matchingLeft!.NumId;
                }
            }
            else
            {
                // An unmatched left instance is appended under the id from UpdateIdIfNeeded. Its
                // map entry is recorded even if the id stayed the same.
                var numId = numberingIdManager.UpdateIdIfNeeded(leftDefinition.NumId);
                var newDefinition = leftDefinition.WithId(numId);

                commonNumberingDefinitions.Add(newDefinition);
                numberingIdMap[leftDefinition.NumId] = numId;
            }
        }

        return (commonNumberingDefinitions, numberingIdMap);
    }

    /// <summary>
    /// Candidates are split on whether their NumId equals the left NumId and searched group by
    /// group. The first candidate equal apart from NumId wins, so when several are equal, this
    /// order decides the result.
    /// </summary>
    private static bool TryGetMatchingNumberingDefinition(
        IEnumerable<NumberingDefinition> possibleDefinitions,
        NumberingDefinition leftDefinition,
        out NumberingDefinition? match)
    {
        var (unclassifiedDefinitions, classifiedDefinitions) =
            possibleDefinitions.Partition(n => n.NumId == leftDefinition.NumId);

        foreach (var rightDefinition in
                 unclassifiedDefinitions.Concat(classifiedDefinitions))
        {
            if (NumberingDefinition.EqualUpToNumId(rightDefinition, leftDefinition))
            {
                match = rightDefinition;
                return true;
            }
        }

        match = null;
        return false;
    }

    /// <summary>
    /// Works on a clone of the left root and replaces the part afterwards. Ids missing from the map
    /// are left unchanged. Example: the map "0" to "2" turns numPicBulletId "0" into "2", and every
    /// lvlPicBulletId val "0" into "2".
    /// </summary>
    private static void UpdateNumPicIds(DocxDocument document, Dictionary<string, string> map)
    {
        var root = document.MainDocxPart.NumberingDefinitionsPart.XRoot.Clone();

        foreach (var numPicBullet in root.Elements(XNames.W.numPicBullet))
        {
            var xAttribute = numPicBullet.Attribute(XNames.W.numPicBulletId)
                .AssertNotNull();

            if (map.TryGetValue(xAttribute.Value, out var value))
            {
                xAttribute.SetValue(value);
            }
        }

        // If similar abstract numbers uses a numpic, we need to replace it.
        // Furthermore, we also replace properties referencing the numpic in the abstractnum
        foreach (var numPicBulletId in root.Descendants(XNames.W.lvlPicBulletId))
        {
            var xAttribute = numPicBulletId.Attribute(XNames.W.val)
                .AssertNotNull();

            if (map.TryGetValue(xAttribute.Value, out var value))
            {
                xAttribute.SetValue(value);
            }
        }

        document.MainDocxPart.AddOrReplaceNumberingDefinitionsPart(
            root);
    }

    /// <summary>
    /// For each mapped abstractNum, both its abstractNumId and the val of its existing nsid element
    /// are replaced. An abstractNum without an nsid element gets none. Afterwards every num's
    /// abstractNumId val is remapped with the same map.
    /// </summary>
    private static void UpdateAbstractNumIds(
        DocxDocument document,
        Dictionary<string, (string newAbstractNumIdAndNSID, string newNSID)> map)
    {
        var root = document.MainDocxPart.NumberingDefinitionsPart.XRoot.Clone();

        foreach (var abstractNumId in root.Elements(XNames.W.abstractNum))
        {
            // GetOrCreateAttribute ensures the attribute exists before its value is looked up in
            // the map.
            var xAttribute =
                abstractNumId.GetOrCreateAttribute(XNames.W.abstractNumId).attribute;

            var nsidElement =
                abstractNumId.Element(XNames.W.nsid);

            if (map.TryGetValue(xAttribute.Value, out var value))
            {
                xAttribute.SetValue(value.newAbstractNumIdAndNSID);
                if (nsidElement is not null)
                {
                    nsidElement
                        .GetOrCreateAttribute(XNames.W.val)
                        .attribute.SetValue(value.newNSID.AssertNotNull());
                }
            }
        }

        foreach (var numberingDefinition in root.Elements(XNames.W.num))
        {
            var xAttribute = numberingDefinition.Element(XNames.W.abstractNumId).AssertNotNull()
                .Attribute(XNames.W.val).AssertNotNull();

            if (map.TryGetValue(xAttribute.Value, out var value))
            {
                xAttribute.SetValue(value.newAbstractNumIdAndNSID);
            }
        }

        document.MainDocxPart.AddOrReplaceNumberingDefinitionsPart(root);
    }

    /// <summary>
    /// Rewrites numId on each w:num and replaces the numbering part. It then rewrites every w:numId
    /// val in the styles part, if present, and in each content part. An assert fails on any w:numId
    /// that lacks a val.
    /// </summary>
    private static void UpdateNumIds(DocxDocument document, Dictionary<string, string> map)
    {
        var root = document.MainDocxPart.NumberingDefinitionsPart.XRoot.Clone();

        foreach (var numberingDefinition in root.Elements(XNames.W.num))
        {
            var xAttribute = numberingDefinition.Attribute(XNames.W.numId).AssertNotNull();
            if (map.TryGetValue(xAttribute.Value, out var value))
            {
                xAttribute.SetValue(value);
            }
        }

        document.MainDocxPart.AddOrReplaceNumberingDefinitionsPart(root);


        // Styles are edited on a clone and stored back through AddOrReplaceStylePart.
        var styles = document.MainDocxPart.StylesPart?.XRoot.Clone();

        if (styles is not null)
        {
            foreach (var numId in styles.Descendants(XNames.W.numId))
            {
                var xAttribute = numId.Attribute(XNames.W.val)
                    .AssertNotNull();

                if (map.TryGetValue(xAttribute.Value, out var value))
                {
                    xAttribute.SetValue(value);
                }
            }

            document.MainDocxPart.AddOrReplaceStylePart(styles);
        }

        // Content parts are changed in place on their own XRoot, with no clone-and-replace step.
        foreach (var part in document.ContentParts)
        {
            foreach (var numId in part.XRoot.Descendants(XNames.W.numId))
            {
                var xAttribute = numId.Attribute(XNames.W.val)
                    .AssertNotNull();

                if (map.TryGetValue(xAttribute.Value, out var value))
                {
                    xAttribute.SetValue(value);
                }
            }
        }
    }
}
