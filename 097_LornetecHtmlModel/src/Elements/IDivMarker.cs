/*
 * Shared Id that pairs a div start marker with its end.
 */
using System;

namespace Lornetec.Html.Model.Elements
{
    public interface IDivMarker
    {
        Guid Id { get; }
    }
}
