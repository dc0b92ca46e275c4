/*
 * Holds one shared registry of schema files keyed by target namespace and answers two lookups over
 * it. The private constructor builds a ComplexTypes object for each schema file, passing each a
 * reference to the registry, then indexes them by their Namespace. GetOrderedChildren resolves a
 * complex type reference to its positioned child elements, and TryGetComplexTypeFromXName infers
 * the single complex type an element name is declared with. Both public lookups raise
 * DocxSchemaException when the namespace or name is not registered.
 */
using System.Collections.Generic;
using Lornetec.Docx.Schema.Helper;
using Lornetec.Xml;

namespace Lornetec.Docx.Schema
{
	public class DocxSchemaSet
	{
		/// <summary>
		/// Keyed by each schema's Namespace; only the namespaces added in the constructor can be
		/// looked up.
		/// </summary>
		private readonly Dictionary<XNamespace, ComplexTypes> _fileSchemas;

		private static DocxSchemaSet _instance;

		/// <summary>
		/// Created on the first read of this property and returned again on later reads.
		/// </summary>
		public static DocxSchemaSet Instance
		{
			get
			{
				if(_instance is null)
				{
					_instance = new DocxSchemaSet();
				}

				return _instance;
			}
		}

		private DocxSchemaSet()
		{
			// Each ComplexTypes receives this instance before _fileSchemas is assigned, so the
			// registry's lookups cannot be used from inside these constructor calls.
			var wordExtended = new ComplexTypes("wml-extended.xsd", this);
			var transitionalDrawingMain = new ComplexTypes("Transitional.dml-main.xsd", this);
			var transitionalDrawingPicture = new ComplexTypes("Transitional.dml-picture.xsd", this);
			var transitionalCommonSimpleTypes = new ComplexTypes("Transitional.shared-commonSimpleTypes.xsd", this);
			var transitionalCustomXmlSchemaProperties = new ComplexTypes("Transitional.shared-customXmlSchemaProperties.xsd", this);
			var transitionalDrawingWordprocessingDrawing = new ComplexTypes("Transitional.dml-wordprocessingDrawing.xsd", this);
			var transitionalShared = new ComplexTypes("Transitional.shared-math.xsd", this);
			var opcRelationships = new ComplexTypes("Opc_xsd.opc-relationships.xsd", this);
			var microsoftWord10 = new ComplexTypes("MicrosoftExt.word10.xsd", this);
			var microsoftWord12 = new ComplexTypes("MicrosoftExt.word12.xsd", this);
			var microsoftWord15 = new ComplexTypes("MicrosoftExt.word15.xsd", this);
			var microsoftWord16 = new ComplexTypes("MicrosoftExt.word16.xsd", this);
			var microsoftWord18 = new ComplexTypes("MicrosoftExt.word18.xsd", this);
			var microsoftWord18CommentsExtensible = new ComplexTypes("MicrosoftExt.word18-cex.xsd", this);
			var microsoftWord20 = new ComplexTypes("MicrosoftExt.word20.xsd", this);
			var microsoftWordP = new ComplexTypes("MicrosoftExt.wpShape2010.xsd", this);

			// The collection initializer calls Add, so two schema files reporting the same
			// Namespace would throw ArgumentException here and the registry would never be
			// created.
			this._fileSchemas = new Dictionary<XNamespace, ComplexTypes>
			{
				{ wordExtended.Namespace, wordExtended },
				{ transitionalDrawingMain.Namespace, transitionalDrawingMain },
				{ transitionalDrawingPicture.Namespace, transitionalDrawingPicture },
				{ transitionalCommonSimpleTypes.Namespace, transitionalCommonSimpleTypes },
				{ transitionalCustomXmlSchemaProperties.Namespace, transitionalCustomXmlSchemaProperties },
				{ transitionalDrawingWordprocessingDrawing.Namespace, transitionalDrawingWordprocessingDrawing },
				{ transitionalShared.Namespace, transitionalShared },
				{ microsoftWordP.Namespace, microsoftWordP },
				{ opcRelationships.Namespace, opcRelationships },
				{ microsoftWord10.Namespace, microsoftWord10 },
				{ microsoftWord12.Namespace, microsoftWord12 },
				{ microsoftWord15.Namespace, microsoftWord15 },
				{ microsoftWord16.Namespace, microsoftWord16 },
				{ microsoftWord18.Namespace, microsoftWord18 },
				{ microsoftWord18CommentsExtensible.Namespace, microsoftWord18CommentsExtensible },
				{ microsoftWord20.Namespace, microsoftWord20 },
			};
		}

		/// <summary>
		/// Plain dictionary indexing: an unregistered namespace throws KeyNotFoundException rather
		/// than DocxSchemaException.
		/// </summary>
		internal ComplexTypes this[XNamespace xNamespace] => this._fileSchemas[xNamespace];		

		internal DocxSchemaDefinition GetSchemaDefinition(XNamespace xNamespace) => this[xNamespace].Definition;

		public Dictionary<XName, OrderedXsdElement> GetOrderedChildren(ComplexTypeReference complexTypeRef)
		{
			if(!this._fileSchemas.TryGetValue(complexTypeRef.Namespace, out ComplexTypes schema))
			{
				throw new DocxSchemaException($"unknown namespace {complexTypeRef.Namespace}");
			}

			if(!schema.OrderedChildren.TryGetValue(complexTypeRef, out Dictionary<XName, OrderedXsdElement> orderedElements))
			{
				throw new DocxSchemaException($"{complexTypeRef.LocalName} does not exist in {complexTypeRef.Namespace}");
			}

			// A type registered with a null entry yields a new empty dictionary, so callers never
			// get null; adding to that returned dictionary leaves the schema unchanged.
			return orderedElements ?? new Dictionary<XName, OrderedXsdElement>();
		}

		public bool TryGetComplexTypeFromXName(XName name, out ComplexTypeReference complexType)
		{
			var xNamespace = name.Namespace;

			if(!this._fileSchemas.TryGetValue(xNamespace, out ComplexTypes schema))
			{
				throw new DocxSchemaException($"unknown namespace {xNamespace}");				
			}			

			if(!schema.ElementDefinitions.TryGetValue(name, out List<ComplexTypeReference> result))
			{
				throw new DocxSchemaException($"{name} does not exist in {xNamespace}");
			}

			// Zero or several complex types for one element name make the inference ambiguous; for
			// example, a name mapped to two types returns false with complexType null, whereas an
			// unknown name throws above.
			if(result.Count != 1)
			{
				complexType = null;
				return false;
			}

			complexType = result[0];

			// A colon marks a prefixed reference into another namespace, which this method rejects
			// instead of resolving.
			if(complexType.LocalName.Contains(':'))
			{
				throw new DocxSchemaException($"The complex type {complexType.LocalName} cannot be inferred because it belongs to a different namespace than {xNamespace}. Please specifying complex type explicitly");
			}

			return true;
		}
	}
}
