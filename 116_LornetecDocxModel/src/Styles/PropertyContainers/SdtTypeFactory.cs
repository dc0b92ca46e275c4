/*
 * Turns a structured-document-tag type element into an ISdtType by looking up its XML name in a
 * fixed table of factory methods. The lookup matches the element name exactly. An element whose
 * name is not among the table's thirteen keys yields false and a null result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.PropertyContainers;

internal static class SdtTypeFactory
{
    /// <summary>
    /// Keyed by element name; each value builds its ISdtType from the element it is handed.
    /// </summary>
    private static readonly Dictionary<XName, Func<IReadOnlyXElement, ISdtType>> sCreators = new()
    {
        { XNames.W.equation, SdtEquation.From },
        { XNames.W.picture, SdtPicture.From },
        { XNames.W.richText, SdtRichText.From },
        { XNames.W.text, SdtText.From },
        { XNames.W.citation, SdtCitation.From },
        { XNames.W.group, SdtGroup.From },
        { XNames.W.bibliography, SdtBibliography.From },
        { XNames.W.listItem, SdtListItem.From },
        { XNames.W.comboBox, SdtComboBox.From },
        { XNames.W.date, SdtDate.From },
        { XNames.W.docPartObj, SdtDocPartObj.From },
        { XNames.W.docPartList, SdtDocPartList.From },
        { XNames.W.dropDownList, SdtDropDownList.From }
    };

    public static bool TryCreate(IReadOnlyXElement element, [NotNullWhen(true)] out ISdtType? sdtType)
    {
        if (sCreators.TryGetValue(element.Name, out var create))
        {
            sdtType = create(element);
            return true;
        }

        sdtType = null;
        return false;
    }
}
