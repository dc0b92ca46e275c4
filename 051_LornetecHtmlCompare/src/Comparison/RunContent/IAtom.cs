/*
 * Pairs an HTML element with a single character code; divisible atoms also expose their containing
 * run content.
 */
using System;

namespace Lornetec.Html.Compare.Comparison.RunContent;

internal interface IAtom
{
    char Encoding { get; }

    Model.Elements.IHtmlElement Element { get; }
}

internal interface IDivisibleContainerAtom : IAtom
{
    Model.Elements.IDivisibleRunContent Container { get; }
}
