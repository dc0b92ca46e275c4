// Stand-in for the VSTO runtime for Outlook (Microsoft.Office.Tools.Outlook, not served): the add-in base,
// factory and form region collection types the generated add-in code uses. Form regions are created and
// tracked by the VSTO runtime inside Outlook.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Office.Tools.Outlook
{
    public interface Factory : Microsoft.Office.Tools.Factory
    {
    }

    public interface IFormRegion
    {
    }

    public class FormRegionCollectionBase : ReadOnlyCollection<IFormRegion>
    {
        public FormRegionCollectionBase(IList<IFormRegion> list) : base(list)
        {
        }
    }

    public class OutlookAddInBase : AddInBase
    {
        public OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
            : base(factory, serviceProvider, primaryCookie, identifier)
        {
        }

        public IList<IFormRegion> GetFormRegions() =>
            throw new NotSupportedException("Form regions are tracked by the VSTO runtime inside Outlook.");

        public FormRegionCollectionBase GetFormRegions(Microsoft.Office.Interop.Outlook.Explorer explorer, Type formRegionCollectionType) =>
            throw new NotSupportedException("Form regions are tracked by the VSTO runtime inside Outlook.");

        public FormRegionCollectionBase GetFormRegions(Microsoft.Office.Interop.Outlook.Inspector inspector, Type formRegionCollectionType) =>
            throw new NotSupportedException("Form regions are tracked by the VSTO runtime inside Outlook.");
    }
}
