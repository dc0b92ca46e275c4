using System;
using Lornetec.Dms;

namespace Lornetec.CompareTool.Exporters.Configuration;

/// <summary>
/// The fixed order in which exporters' target actions are offered: local saves first, then the
/// document management systems, then clipboard, email and print, following the order
/// <see cref="ExporterId"/> declares them in.
/// </summary>
public static class OutputExporterTargetActionOrder
{
    private static readonly ExporterId[] Order = Enum.GetValues<ExporterId>();

    /// <summary>
    /// The exporter's position in the order; an id outside the declared ones comes last.
    /// </summary>
    public static int GetOrder(ExporterId id)
    {
        int index = Array.IndexOf(Order, id);
        return index < 0 ? Order.Length : index;
    }
}
