/*
 * Wraps a PDF form-field dictionary in one of three typed views: a terminal field, a non-terminal
 * parent field whose kids can be walked, and a terminal field whose dictionary also serves as its
 * widget annotation. Each view holds the raw QPdfDict and reads keys on demand. The inheritable
 * /FT, /V and /DA go through GetInheritedOrDefault, while /T and /Kids are read from the dict
 * itself. Parent wraps /Parent as a non-terminal view, and EnumerateKids hands each dictionary kid
 * to QPdfFieldDictFactory, which picks its view.
 */
using System.Collections.Generic;
using log4net;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Qpdf.Models 
{
    public sealed class QPdfTerminalFieldDict : IQPdfTerminalFieldDict 
    {
        /// <summary>
        /// The wrapped dictionary is kept by reference, and GetHandle returns this same object.
        /// </summary>
        private readonly QPdfDict _dict;

        public QPdfTerminalFieldDict(QPdfDict dict) 
        {
            _dict = dict;
        }

        public QPdfDict GetHandle() 
        {
            return _dict;
        }

        public QPdfFieldType? FieldType
        {
            get
            {
                // Gives null when no /FT name is found, and the nullable result passes that on.
                QPdfName name = _dict.GetInheritedOrDefault<QPdfName>("/FT");
                return name?.AsFieldType();
            }
        }

        public QPdfArray Kids => _dict.GetValueOrDefault<QPdfArray>("/Kids");

        public QPdfNonTerminalFieldDict Parent
        {
            get
            {
                // A new wrapper is built on each read, and the result is null when TryGetValue
                // finds no /Parent dictionary.
                return _dict.TryGetValue(
                    "/Parent", 
                    out QPdfDict parentDict) ? new QPdfNonTerminalFieldDict(parentDict) : null;
            }
        }

        public QPdfObject Value => _dict.GetInheritedOrDefault("/V");

        public QPdfString DefaultAppearance => _dict.GetInheritedOrDefault<QPdfString>("/DA");

        public QPdfString PartialName => _dict.GetValueOrDefault<QPdfString>("/T");

        /// <summary>
        /// Explicit interface member that forwards to the public FieldType.
        /// </summary>
        QPdfFieldType? IQPdfFieldDict.FieldType => FieldType;
    }

    public sealed class QPdfNonTerminalFieldDict : IQPdfFieldDict 
    {
        /// <summary>
        /// Used only by EnumerateKids to report skipped kids.
        /// </summary>
        private static readonly ILog Log = 
            LogManager.GetLogger(typeof(QPdfNonTerminalFieldDict));

        private readonly QPdfDict _dict;

        public QPdfNonTerminalFieldDict(QPdfDict dict) 
        {
            _dict = dict;
        }

        public QPdfDict GetHandle() 
        {
            return _dict;
        }

        public QPdfFieldType? FieldType
        {
            get
            {
                QPdfName name = _dict.GetInheritedOrDefault<QPdfName>("/FT");
                return name?.AsFieldType();
            }
        }

        public QPdfString PartialName => _dict.GetValueOrDefault<QPdfString>("/T");

        public QPdfArray Kids => _dict.GetValueOrDefault<QPdfArray>("/Kids");
        
        public QPdfNonTerminalFieldDict Parent
        {
            get
            {
                return _dict.TryGetValue(
                    "/Parent", 
                    out QPdfDict parentDict) ? new QPdfNonTerminalFieldDict(parentDict) : null;
            }
        }

        public IEnumerable<IQPdfFieldDict> EnumerateKids() 
        {
            // A field with no /Kids yields nothing.
            QPdfArray kids = Kids;
            if (kids == null) 
            {
                yield break;
            }

            foreach (QPdfObject kidObj in kids.Items) 
            {
                // Non-dictionary kids are logged with their object id and generation and then
                // skipped, so the sequence can be shorter than /Kids.
                if (kidObj is not QPdfDict kidDict) 
                {
                    QPdfObjectId objectId = kidObj.GetId();
                    Log.Warn($"Field / Kids contains non-dictionary object: R {objectId.Id} {objectId.Generation}");
                    continue;
                }

                // The factory decides which of the views each kid dictionary gets.
                yield return QPdfFieldDictFactory.FromHandle(kidDict);
            }
        }
    }

    public sealed class QPdfMergedFieldAndAnnotDict : IQPdfTerminalFieldDict, IQPdfAnnotationDict 
    {
        private readonly QPdfDict _dict;

        public QPdfMergedFieldAndAnnotDict(QPdfDict dict) 
        {
            _dict = dict;
        }

        public QPdfDict GetHandle() 
        {
            return _dict;
        }

        // shared (annotation Subtype and field Ft both stored against the same dict)
        public QPdfName Subtype => _dict.GetKey<QPdfName>("/Subtype");

        /// <summary>
        /// /Rect is read with GetKey rather than an OrDefault reader and converted through
        /// QPdfRect.FromArray.
        /// </summary>
        public QPdfRect Rect => QPdfRect.FromArray(_dict.GetKey<QPdfArray>("/Rect"));

        public QPdfAppearanceDict AppearanceDictionary
        {
            get
            {
                return _dict.TryGetValue(
                    "/AP", 
                    out QPdfDict appearanceDict) ? new QPdfAppearanceDict(appearanceDict) : null;
            }
        }

        public QPdfString Name => _dict.GetValueOrDefault<QPdfString>("/NM");

        public QPdfPage Page
        {
            get
            {
                // Wraps /P in a new QPdfPage on every read, or gives null when no /P dictionary is
                // found.
                return _dict.TryGetValue(
                    "/P", 
                    out QPdfDict pageDict) ? new QPdfPage(pageDict) : null;
            }
        }

        /// <summary>
        /// Non-nullable here: AssertNotNull is applied to the inherited /FT before conversion, so
        /// this view expects every field it wraps to have a type.
        /// </summary>
        public QPdfFieldType FieldType =>
            _dict.GetInheritedOrDefault<QPdfName>("/FT")
                .AssertNotNull()
                .AsFieldType();

        public QPdfArray Kids => _dict.GetValueOrDefault<QPdfArray>("/Kids");

        public QPdfNonTerminalFieldDict Parent
        {
            get
            {
                return _dict.TryGetValue(
                    "/Parent", 
                    out QPdfDict parentDict) ? new QPdfNonTerminalFieldDict(parentDict) : null;
            }
        }

        public QPdfString DefaultAppearance => _dict.GetInheritedOrDefault<QPdfString>("/DA");

        public QPdfObject Value => _dict.GetInheritedOrDefault("/V");

        /// <summary>
        /// Like the other two wrappers, this one reads /T from this dict only, because a partial
        /// name is never inherited.
        /// </summary>
        public QPdfString PartialName => _dict.GetValueOrDefault<QPdfString>("/T");

        /// <summary>
        /// Bridges the non-nullable FieldType to the nullable interface member, so callers using
        /// IQPdfFieldDict see the same value.
        /// </summary>
        QPdfFieldType? IQPdfFieldDict.FieldType => FieldType;
    }
}
