/*
 * Five API region codes; unassigned members take values 0 to 4 in declaration order.
 */
namespace Lornetec.Dms.NetDocuments.Models;

public enum NetDocumentApiRegionCode
{
    Us,
    Eu,
    Au,
    De,
    Can
}
