using System;
using System.Collections.Generic;
using Lornetec.Html.Compare.Utils;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
namespace Lornetec.Html.Compare.Comparison.RunContent
{
    /// <summary>
    /// Turns a flat sequence of diff atoms into a nested result tree, merging adjacent characters
    /// of the same change type and source element into one text element.
    /// </summary>
    internal class RunContentBuilder
    {
        private readonly TextElementBuilder _builder;
        private readonly IndivisibleRunContentComparer _comparer;

        public RunContentBuilder(UniqueCharacterManager characterManager, HtmlCompareOptions options = null)
        {
            _builder = new TextElementBuilder();
            _comparer = new IndivisibleRunContentComparer(characterManager, options);
        }

        /// <summary>
        /// Precondition: root is empty and the atoms open and close containers in matching pairs,
        /// so the active container ends back at root.
        /// </summary>
        public HtmlContainer Build(List<DiffAtom> diffAtoms, HtmlContainer root)
        {
            // Indivisible run contents might be deleted and
            // divisible run contents might be
            // inserted or vice versa.
            // This prepares the diffAtoms that we can adapt the
            // diffAtoms in place and know exactly what we get back from
            // previous functions.
            DivisibleRunContentAtomCleaner.Clean(diffAtoms);

            var context = new ContainerContext(root);

            // Holds the last text atom that characters can merge with, or null when the next
            // character must start a new text element.
            DiffAtom prevChar = null;
            foreach (var dAtom in diffAtoms)
            {
                switch (dAtom.SignificantAtom)
                {
                    case TextAtom tAtom:
                        ProcessTextAtom(tAtom, dAtom, context, prevChar);
                        prevChar = dAtom;
                        break;
                    case IndivisibleAtom iAtom:
                        ProcessIndivisibleAtom(dAtom, context);
                        // Reset prevChar to prevent consecutive characters only
                        // because of divisible run contents in between.
                        prevChar = null;
                        break;
                    case DivisibleContainerStartAtom sAtom:
                        ProcessDivisibleStartAtom(sAtom, context);
                        // Reset prevChar to prevent consecutive characters only
                        // because of divisible run contents in between.
                        prevChar = null;
                        break;
                    case DivisibleContainerEndAtom eAtom:
                        ProcessDivisibleEndAtom(eAtom, context);
                        // Reset prevChar to prevent consecutive characters only
                        // because of divisible run contents in between.
                        prevChar = null;
                        break;
                    default:
                        throw new InvalidCaseException(dAtom.SignificantAtom);
                }
            }

            Assert.That(ReferenceEquals(context.ActiveContainer, root),
                        "ReferenceEquals(context.ActiveContainer, root)");


            // Characters after the last container end are still pending and would be lost without
            // this final flush.
            if (_builder.HasCharacters)
            {
               root.Add(_builder.Flush());
            }

            return root;
        }

        /// <summary>
        /// Continues the pending text element when this character matches the previous one,
        /// otherwise flushes it and starts a new one with this atom's change type and attributes.
        /// </summary>
        private void ProcessTextAtom(TextAtom atom, DiffAtom dAtom, ContainerContext context, DiffAtom prevDAtom)
        {
            // Append if same TextElement or same type (that's why we need
            // a reference to the previous DiffAtom - or null for this round)
            if (prevDAtom != null && IsSameTextAtomAndChangeType(prevDAtom, dAtom))
            {
                _builder.Add(atom.Encoding);
            }
            else
            {
                if (_builder.HasCharacters)
                {
                    // The flush must come before ChangeType and Attributes are reset, or the
                    // pending characters would take on the new character's type and attributes.
                    context.ActiveContainer.Add(_builder.Flush());
                }

                // If there are any characters pending, flush the pending text before switching the type
                _builder.ChangeType = dAtom.ChangeType;

                // Get properties from initial text container this is not foolproof
                // since the attributes might have differences but at least the
                // whitespace has a style
                _builder.Attributes = atom.TextElement.Attributes;

                // New DiffAtom --> this is very important in case there
                // was a break atom in between with the exact same change
                // type for both.
                _builder.Add(atom.Encoding);
            }
        }

        /// <summary>
        /// Prevents character merging for elements such as INS, DEL, etc.
        ///
        /// With this merging could create a sole character inside of such element.
        /// After cleanup it could just be empty.
        /// </summary>
        private static bool IsSameTextAtomAndChangeType(DiffAtom a, DiffAtom c)
        {
            // Both sides must match, so a character with a left atom never merges with one that
            // has no left atom, even if the change types are equal.
            return a.ChangeType == c.ChangeType
                   && IsSameElementAtom(a.Left, c.Left)
                   && IsSameElementAtom(a.Right, c.Right);
        }

        /// <summary>
        /// Since <see cref="TextElement"/>s can be split up into multiple
        /// <see cref="TextElement"/>s we check if they are the same instance or
        /// check characteristics of the <see cref="TextElement"/>s style and class.
        /// </summary>
        private static bool IsSameElementAtom(IAtom a, IAtom c)
        {
            // A side that is missing for both characters counts as equal, for example two inserted
            // characters that have no left atom.
            if (a == null && c == null)
            {
                return true;
            }

            if (a is TextAtom aTxt && c is TextAtom cTxt)
            {
                if (aTxt.TextElement == cTxt.TextElement)
                {
                    return true;
                }

                // Pieces of different text elements still merge when style and class are equal, so
                // text split across several elements comes out as one run.
                return Equals(aTxt.TextElement.Style, cTxt.TextElement.Style)
                       && Equals(aTxt.TextElement.Attributes["class"], cTxt.TextElement.Attributes["class"]);
            }

            return false;
        }

        /// <summary>
        /// Inline objects are never merged. A left-only atom gives a deleted element, a right-only
        /// atom an inserted one, and a pair is compared element by element.
        /// </summary>
        private void ProcessIndivisibleAtom(DiffAtom dAtom, ContainerContext context)
        {
            // Flush any characters that are currently pending before pushing other elements to the backlog
            if (_builder.HasCharacters)
            {
               context.ActiveContainer.Add(_builder.Flush());
            }

            HtmlElement reviewable;
            switch (dAtom.Left, dAtom.Right)
            {
                case (IndivisibleAtom leftAtom, null):
                    reviewable = (HtmlElement)leftAtom.Element.AsDeleted();
                    break;
                case (IndivisibleAtom leftAtom, IndivisibleAtom rightAtom):
                    var cloneLeftElement = leftAtom;
                    reviewable = _comparer.Compare(cloneLeftElement.Element, rightAtom.Element);
                    break;
                case (null, IndivisibleAtom rightAtom):
                    reviewable = (HtmlElement)rightAtom.Element.AsInserted();
                    break;
                default:
                    // A diff atom with neither side set, or with a side that is not an indivisible
                    // atom, is not a valid input.
                    throw new InvalidCaseException(dAtom);
            }

            var e = reviewable;
            context.ActiveContainer.Add(e);
        }

        private void ProcessDivisibleStartAtom(DivisibleContainerStartAtom dAtom, ContainerContext context)
        {
            // Push the pending characters before putting a new level.
            if (_builder.HasCharacters)
            {
               context.ActiveContainer.Add(_builder.Flush());
            }

            // Create an empty clone, no children should be used at this step.
            var cloneContainer = dAtom.Container.CloneWithoutChildren();
            // Later atoms are added to this clone until the matching end atom closes it again.
            context.OpenContainer(cloneContainer);
        }

        private void ProcessDivisibleEndAtom(DivisibleContainerEndAtom dAtom, ContainerContext context)
        {
            // Push the last remaining characters before closing the container
            // so it stays within the hierarchie and wont pushed to higher levels.
            if (_builder.HasCharacters)
            {
               context.ActiveContainer.Add(_builder.Flush());
            }

            // Completes the container.
            context.CloseContainer(dAtom.Container.GetType());
        }
    }
}
