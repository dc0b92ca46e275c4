/*
 * Converts the revised-line mark setting to and from its stored V1 form, and fills a missing mark
 * from defaults supplied by the caller.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Common.Settings;

namespace Lornetec.CompareTool.Profiles.Serialization.V1
{
    [Serializable]
    [SuppressMessage("ReSharper", "MemberCanBeInternal")]
    public class RedlineRevisedLineStyleDto
    {
        public WordMarkupRevisedLineMarkDto? Mark { get; init; }

        /// <summary>
        /// Both enum casts carry the member across by its numeric value, so a mark keeps its
        /// meaning only while the two enums' values line up.
        /// </summary>
        public static RedlineRevisedLineStyleDto From(RedlineRevisedLineStyle redlineRevisedLineStyle)
        {
            return new RedlineRevisedLineStyleDto
            {
                Mark = (WordMarkupRevisedLineMarkDto)redlineRevisedLineStyle.Mark,
            };
        }

        public RedlineRevisedLineStyle ToRedlineRevisedLineStyle(RedlineRevisedLineStyle defaults)
        {
            return new RedlineRevisedLineStyle
            {
                Mark = (WordMarkupRevisedLineMark?)Mark ?? defaults.Mark,
            };
        }
    }
}
