using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Polymorphic base for <see cref="RevisionStateDto.Transitions"/>. Each member of the closed set of derived kinds is wire-tagged by its lower-case action name in a "kind" discriminator.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(TransitionAmendDto), "amend")]
[JsonDerivedType(typeof(TransitionApplyDto), "apply")]
[JsonDerivedType(typeof(TransitionDiscardDto), "discard")]
[JsonDerivedType(typeof(TransitionReconsiderDto), "reconsider")]
[JsonDerivedType(typeof(TransitionRepeatDto), "repeat")]
[JsonDerivedType(typeof(TransitionUndoDto), "undo")]
[JsonDerivedType(typeof(TransitionWithdrawDto), "withdraw")]
[JsonDerivedType(typeof(TransitionRedoDto), "redo")]
public abstract record TransitionDto;
