/*
 * Data holder for one search hit: its kind, locator, timestamps, author names, the Parent locator
 * and the Query text. Children are kept as locators. It has no logic, so each property stays null
 * or default until set.
 */
using System.Collections.Generic;

namespace Lornetec.FrontendBundle.FileManager
{
    public class SearchResultDetails : ISearchResultDetails
    {
        public ESearchResultDetailsKind Kind { get; set; }
        public string Created { get; set; }
        public IItemLocator Locator { get; set; }
        public string Modified { get; set; }
        public string DisplayName { get; set; }
        public string Id { get; set; }
        public string CreatedByName { get; set; }
        public string ModifiedByName { get; set; }
        public bool? ModificationRestricted { get; set; }
        public IItemLocator Parent { get; set; }
        public string Query { get; set; }
        public List<IItemLocator> Children { get; set; }
    }
}
