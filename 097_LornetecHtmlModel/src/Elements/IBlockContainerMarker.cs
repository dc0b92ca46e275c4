/*
 * Requires implementers to expose a read-only Guid Id.
 */
namespace Lornetec.Html.Model.Elements;

public interface IBlockContainerMarker
{
  Guid Id { get; }
}
