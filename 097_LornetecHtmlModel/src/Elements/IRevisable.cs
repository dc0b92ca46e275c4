/*
 * Exposes ChangeType plus setters for matched, deleted and inserted, optionally cascading.
 */
namespace Lornetec.Html.Model.Elements;

public interface IRevisable : IHtmlElement
{
  ChangeType ChangeType { get; }

  void SetMatched();

  void SetDeleted();
  void SetDeletedCascading();

  void SetInserted();
  void SetInsertedCascading();
}
