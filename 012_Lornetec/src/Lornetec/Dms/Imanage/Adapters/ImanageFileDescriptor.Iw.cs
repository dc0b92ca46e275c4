using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using iManage.IWInterfaces;
using Lornetec.Dms.Imanage.Endpoints;

namespace Lornetec.Dms.Imanage.Adapters;

public partial record ImanageFileDescriptor
{
    /// <summary>
    /// A descriptor for a document the iManage picker returned: its library, number and version
    /// (see <see cref="Extensions.GetVersionNo"/>), named by its document id.
    /// </summary>
    internal static ImanageFileDescriptor FromIwDocumentProfile(IWDocumentProfile profile)
    {
        var documentNumber = long.Parse(
            ((object)profile.GetAttributeValueByID(WSProfileAttributeID.wSDocNum)).ToString(),
            CultureInfo.InvariantCulture);

        return FromRestDocument(profile.DocumentID, profile.DocumentLibrary, documentNumber, Extensions.GetVersionNo(profile));
    }

    internal static IReadOnlyList<ImanageFileDescriptor> FromIwDocumentProfiles(IEnumerable<IWDocumentProfile> profiles) =>
        profiles.Select(FromIwDocumentProfile).ToList();
}
