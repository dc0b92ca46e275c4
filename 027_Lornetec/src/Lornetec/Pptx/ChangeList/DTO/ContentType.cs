/*
 * Lists the kinds of presentation content a change can concern; values are serialized to JSON
 * through LispCaseStringEnumConverter rather than as numbers.
 */
using System;
using Aspose.Slides;
using Lornetec.Json;
using Newtonsoft.Json;

namespace Lornetec.Pptx.ChangeList.DTO
{
    [Serializable, JsonConverter(typeof(LispCaseStringEnumConverter))]
    enum ContentType
    {
        Slide,
        Note,
        Text,
        Symbol,
        Numbering,
        Table,
        TableCell,
        TableRow,
        TableColumn,
        Chart,
        Shape,
        Break,
    }
}
