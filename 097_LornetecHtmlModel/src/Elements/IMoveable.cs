/*
 * Adds SetCut and SetPaste to an IRevisable element's revision setters.
 */
namespace Lornetec.Html.Model.Elements;

public interface IMoveable : IRevisable
{
  void SetCut();
  void SetPaste();
}
