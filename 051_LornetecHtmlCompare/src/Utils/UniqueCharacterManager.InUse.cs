namespace Lornetec.Html.Compare.Utils
{
    using System.Collections.Generic;

    internal sealed partial class UniqueCharacterManager
    {
        /// <summary>
        /// Marks every character of the given texts as in use, so none of them is handed out later
        /// as a special character.
        /// </summary>
        public void AddInUseCharacters(IEnumerable<string> texts)
        {
            foreach (var text in texts)
            {
                CharactersInUse.UnionWith(text);
            }
        }
    }
}
