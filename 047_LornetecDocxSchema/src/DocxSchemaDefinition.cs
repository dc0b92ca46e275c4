/*
 * Loads one embedded XSD resource twice, once as an XDocument and once as an XmlSchema, and builds
 * lookups from it on first use, caching each one. The lookups are: element names mapped to their
 * declared complex types, named groups, complex types, and, for each complex type, its child
 * element names mapped to ordered entries. That last map comes from a recursive walk of the
 * content model. An extension's base elements come first, then sequences, choices, alls and group
 * references. Group references are resolved through the shared schema set, so they can reach
 * another namespace's definition.
 */
#pragma warning disable CS0108 // hides inherited member
#pragma warning disable CS1591 // don't require XML comments to compile

using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Schema
{
    internal sealed class DocxSchemaDefinition
    {
        /// <summary>
        /// Assembly whose manifest resources hold the XSD files that the constructor reads.
        /// </summary>
        private static readonly global::System.Reflection.Assembly assembly = typeof(DocxSchemaDefinition).Assembly;

        /// <summary>
        /// Kept for BuildElementMap, which passes it into the recursive walk so group references
        /// can be looked up by namespace.
        /// </summary>
        private readonly global::Lornetec.Docx.Schema.DocxSchemaSet schemaSet;

        private readonly global::System.Xml.Schema.XmlSchema schema;

        private readonly global::Lornetec.Xml.XDocument document;

        /// <summary>
        /// The four cache fields below stay null until their matching property is first read; after
        /// that the same dictionary is returned each time.
        /// </summary>
        private global::System.Collections.Generic.Dictionary<global::Lornetec.Xml.XName, global::System.Collections.Generic.List<global::Lornetec.Docx.Schema.ComplexTypeReference>>? elementTypes;

        private global::System.Collections.Generic.IDictionary<string, global::System.Xml.Schema.XmlSchemaGroup>? groups;

        private global::System.Collections.Generic.IDictionary<global::Lornetec.Docx.Schema.ComplexTypeReference, global::System.Xml.Schema.XmlSchemaComplexType>? complexTypes;

        private global::System.Collections.Generic.IDictionary<global::Lornetec.Docx.Schema.ComplexTypeReference, global::System.Collections.Generic.Dictionary<global::Lornetec.Xml.XName, global::Lornetec.Docx.Schema.OrderedXsdElement>>? complexTypeElements;

        public global::Lornetec.Xml.XNamespace TargetNamespace
        {
            get
            {
                return this.schema.TargetNamespace;
            }
        }

        public DocxSchemaDefinition(string? schemaFileName, global::Lornetec.Docx.Schema.DocxSchemaSet? schemaSet)
        {
            this.schemaSet = schemaSet;
            // The file name is appended to the resource folder prefix, so it must match an
            // embedded resource name exactly.
            var resourceName = "Lornetec.Docx.Schema.Schemas." + schemaFileName;
            var stream = assembly.GetManifestResourceStream(resourceName).AssertNotNull();
            using var documentReader = global::System.Xml.XmlReader.Create(stream);
            this.document = global::Lornetec.Xml.XDocument.Load(documentReader);
            // Loading the XDocument leaves the stream at its end. Rewinding lets the same bytes be
            // parsed a second time as an XmlSchema; without it the schema reader would find no
            // input.
            stream.Seek(0, global::System.IO.SeekOrigin.Begin);
            using var schemaReader = global::System.Xml.XmlReader.Create(stream);
            this.schema = global::System.Xml.Schema.XmlSchema.Read(schemaReader, null);
        }

        public global::System.Collections.Generic.Dictionary<global::Lornetec.Xml.XName, global::System.Collections.Generic.List<global::Lornetec.Docx.Schema.ComplexTypeReference>> ElementTypes
        {
            get
            {
                // Every xsd:element at any depth with both a name and a type attribute is used,
                // including local declarations. Entries are grouped by name, so declarations with
                // name="p" as type="CT_P", type="CT_P" and type="CT_Q" give one key, p in the
                // target namespace, with two type references.
                return this.elementTypes ?? (this.elementTypes = this.document.Root!.Descendants(global::Lornetec.Docx.Schema.XNames.XSD.element).Select(e => (name: e.Attribute(global::Lornetec.Docx.Schema.XNames.XSD.name)?.Value, type: e.Attribute(global::Lornetec.Docx.Schema.XNames.XSD.type)?.Value)).Where(e => e.name is not null && e.type is not null).GroupBy(e => e.name!).ToDictionary(ToElementName, ToTypeReferences));
            }
        }

        private global::System.Collections.Generic.IDictionary<string, global::System.Xml.Schema.XmlSchemaGroup> Groups
        {
            get
            {
                // Only top-level group definitions are included. They are keyed by local name, so
                // two groups sharing a name make ToDictionary throw.
                return this.groups ?? (groups = this.schema.Items.Cast<global::System.Xml.Schema.XmlSchemaObject>().OfType<global::System.Xml.Schema.XmlSchemaGroup>().ToDictionary(g => g.Name!));
            }
        }

        private global::System.Collections.Generic.IDictionary<global::Lornetec.Docx.Schema.ComplexTypeReference, global::System.Xml.Schema.XmlSchemaComplexType> ComplexTypes
        {
            get
            {
                // Only top-level named complex types are included, each keyed by its name in this
                // schema's target namespace.
                return this.complexTypes ?? (complexTypes = this.schema.Items.Cast<global::System.Xml.Schema.XmlSchemaObject>().OfType<global::System.Xml.Schema.XmlSchemaComplexType>().ToDictionary(ToComplexTypeReference));
            }
        }

        public global::System.Collections.Generic.IDictionary<global::Lornetec.Docx.Schema.ComplexTypeReference, global::System.Collections.Generic.Dictionary<global::Lornetec.Xml.XName, OrderedXsdElement>> ComplexTypeElements
        {
            get
            {
                // The first read walks the content model of every complex type in the schema, not
                // just the one the caller asks about.
                return this.complexTypeElements ?? (complexTypeElements = this.ComplexTypes.Keys.ToDictionary(ct => ct, BuildElementMap));
            }
        }

        private global::System.Collections.Generic.IEnumerable<OrderedXsdElement> GetElements(global::Lornetec.Docx.Schema.ComplexTypeReference complexTypeName, global::Lornetec.Docx.Schema.DocxSchemaSet schemaSet, int startIndex = 0)
        {
            var complexType = this.ComplexTypes[complexTypeName];
            var particle = complexType.Particle;
            var content = complexType.ContentModel?.Content;
            // For an extension, the base type's elements are yielded first and startIndex is
            // advanced once per yielded item. If the base yields three elements at 0, 1 and 2, the
            // derived particle starts numbering at 3.
            if (content is global::System.Xml.Schema.XmlSchemaComplexContentExtension extension)
            {
                // The base type must be declared in this same schema, because it is looked up in
                // this definition's ComplexTypes.
                global::Lornetec.Utilities.NetStandard.Diagnostics.Assert.That((global::Lornetec.Xml.XNamespace)extension.BaseTypeName.Namespace == this.TargetNamespace, "cxType.BaseTypeName.Namespace == TargetNamespace");
                var baseType = (global::Lornetec.Docx.Schema.ComplexTypeReference)(this.TargetNamespace + extension.BaseTypeName.Name);
                foreach (var it in this.GetElements(baseType, schemaSet, startIndex))
                {
                    yield return it;
                    startIndex++;
                }
                // The extension's own particle replaces the type's direct particle, which is then
                // walked below.
                particle = extension.Particle;
            }
            // Types with no particle, such as empty or attribute-only types, contribute nothing
            // beyond any base elements.
            if (particle == null)
            {
                yield break;
            }
            var elements = particle switch
            {
                global::System.Xml.Schema.XmlSchemaAll all => this.HandleAll(all, schemaSet, startIndex),
                global::System.Xml.Schema.XmlSchemaChoice choice => this.HandleChoice(choice, schemaSet, startIndex),
                global::System.Xml.Schema.XmlSchemaSequence sequence => this.HandleSequence(sequence, schemaSet, startIndex),
                global::System.Xml.Schema.XmlSchemaGroupRef groupRef => HandleGroupRef(groupRef, schemaSet, startIndex),
                _ => throw new global::Lornetec.Docx.Schema.DocxSchemaException($"unhandled particle type: {complexType.Particle}"), 
            };
            foreach (var it in elements)
            {
                yield return it;
            }
        }

        private OrderedXsdElement HandleElement(global::System.Xml.Schema.XmlSchemaElement element, int index)
        {
            global::Lornetec.Xml.XName elementName;
            if (element.Name is not null)
            {
                // The schema is read but never compiled, so QualifiedName can be empty; in that
                // case the name falls back to this schema's target namespace.
                var namespaceUri = (element.QualifiedName.IsEmpty ? this.TargetNamespace : element.QualifiedName.Namespace)!;
                elementName = namespaceUri.GetName(element.Name);
            }
            else if (element.RefName is not null)
            {
                // Element references keep the namespace written in the ref, which may belong to
                // another schema.
                elementName = ((global::Lornetec.Xml.XNamespace)element.RefName.Namespace!.AssertNotNull()).GetName(element.RefName.Name);
            }
            else
            {
                throw new global::Lornetec.Docx.Schema.DocxSchemaException("element must define name or ref!");
            }

            // Only an exact maxOccurs of 1 sets the flag. For example, maxOccurs="unbounded" or
            // "2" clears it, and minOccurs plays no part.
            var isReal = element.MaxOccurs == decimal.One;
            return OrderedXsdElement.From(elementName, index, isReal);
        }

        /// <summary>
        /// Each yielded item moves index on by one, including items that come from nested group
        /// references and group bases. For items a, choice(b, c), d this gives a at 0, b and c both
        /// at 1, and d at 3.
        /// </summary>
        private global::System.Collections.Generic.IEnumerable<OrderedXsdElement> HandleSequence(global::System.Xml.Schema.XmlSchemaSequence sequence, global::Lornetec.Docx.Schema.DocxSchemaSet schemaSet, int startIndex)
        {
            var index = startIndex;
            foreach (var item in sequence.Items.Cast<global::System.Xml.Schema.XmlSchemaObject>())
            {
                switch (item)
                {
                    case global::System.Xml.Schema.XmlSchemaElement elem:
                        yield return this.HandleElement(elem, index++);
                        break;
                    case global::System.Xml.Schema.XmlSchemaGroupRef groupRef:
                        foreach (var it in HandleGroupRef(groupRef, schemaSet, index))
                        {
                            yield return it;
                            index++;
                        }
                        break;
                    // This case has to come before the XmlSchemaGroupBase case because
                    // XmlSchemaSequence derives from it. A nested sequence may hold only
                    // wildcards, so it yields nothing and does not move the index.
                    case global::System.Xml.Schema.XmlSchemaSequence seq:
                        global::Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(seq.Items.Cast<global::System.Xml.Schema.XmlSchemaObject>().All(it => it is global::System.Xml.Schema.XmlSchemaAny), "seq.Items.Cast<XmlSchemaObject>().All(it => it is XmlSchemaAny)");
                        break;
                    case global::System.Xml.Schema.XmlSchemaGroupBase grpBase:
                        foreach (var it in this.HandleGroupBase(grpBase, schemaSet, index))
                        {
                            yield return it;
                            index++;
                        }
                        break;
                    // Wildcards carry no element name, so they are skipped without using an index.
                    case global::System.Xml.Schema.XmlSchemaAny:
                        break;
                    default:
                        throw new global::Lornetec.Docx.Schema.DocxSchemaException($"unhandled schema object: {item}");
                }
            }
        }

        private static global::System.Collections.Generic.IEnumerable<OrderedXsdElement> HandleGroupRef(global::System.Xml.Schema.XmlSchemaGroupRef groupRef, global::Lornetec.Docx.Schema.DocxSchemaSet schemaSet, int startIndex)
        {
            // The group is looked up in the definition registered for the reference's namespace,
            // and its particle is walked by that definition. Element names therefore resolve
            // against the group's own target namespace.
            var definition = schemaSet.GetSchemaDefinition(groupRef.RefName.Namespace!);
            var localRefname = definition.Groups[groupRef.RefName.Name];
            var particle = localRefname.Particle.AssertNotNull();
            // The flag holds only when both the reference and the group's particle occur exactly
            // once. A maxOccurs="1" reference to a group whose choice is unbounded gives false,
            // and each child is combined with false.
            var isReal = groupRef.MaxOccurs == decimal.One && particle.MaxOccurs == decimal.One;
            var children = particle switch
            {
                global::System.Xml.Schema.XmlSchemaAll all => definition.HandleAll(all, schemaSet, startIndex),
                global::System.Xml.Schema.XmlSchemaChoice choice => definition.HandleChoice(choice, schemaSet, startIndex),
                global::System.Xml.Schema.XmlSchemaSequence sequence => definition.HandleSequence(sequence, schemaSet, startIndex),
                _ => throw new global::Lornetec.Docx.Schema.DocxSchemaException($"unhandled particle type: {particle}")
            };
            return children.Select(child => child & isReal);
        }

        private global::System.Collections.Generic.IEnumerable<OrderedXsdElement> HandleGroupBase(global::System.Xml.Schema.XmlSchemaGroupBase particle, global::Lornetec.Docx.Schema.DocxSchemaSet schemaSet, int startIndex)
        {
            // The flag comes from this particle's own maxOccurs and is combined with & into every
            // child, so a repeating ancestor affects every nested child.
            var isReal = particle.MaxOccurs == decimal.One;
            // The index is never advanced in this loop. Every member of a choice or all, including
            // members of nested group bases, gets the same startIndex.
            var index = startIndex;
            foreach (var it in particle.Items.Cast<global::System.Xml.Schema.XmlSchemaObject>())
            {
                switch (it)
                {
                case global::System.Xml.Schema.XmlSchemaElement el:
                    yield return this.HandleElement(el, index) & isReal;
                    break;
                case global::System.Xml.Schema.XmlSchemaGroupRef gr:
                    foreach (var child in HandleGroupRef(gr, schemaSet, index))
                    {
                        yield return child & isReal;
                    }
                    break;
                // Nested sequences also land here, not in HandleSequence, so their elements share
                // the enclosing index.
                case global::System.Xml.Schema.XmlSchemaGroupBase gb:
                    foreach (var child in this.HandleGroupBase(gb, schemaSet, index))
                    {
                        yield return child & isReal;
                    }
                    break;
                case global::System.Xml.Schema.XmlSchemaAny:
                    break;
                default:
                    throw new global::Lornetec.Docx.Schema.DocxSchemaException($"unhandled schema object: {it}");
                }
            }
        }

        private global::System.Collections.Generic.IEnumerable<OrderedXsdElement> HandleAll(global::System.Xml.Schema.XmlSchemaAll all, global::Lornetec.Docx.Schema.DocxSchemaSet schemaSet, int startIndex)
        {
            // An all group is walked the same way as a choice: every member shares one index.
            return this.HandleGroupBase(all, schemaSet, startIndex);
        }

        private global::System.Collections.Generic.IEnumerable<OrderedXsdElement> HandleChoice(global::System.Xml.Schema.XmlSchemaChoice choice, global::Lornetec.Docx.Schema.DocxSchemaSet schemaSet, int startIndex)
        {
            return this.HandleGroupBase(choice, schemaSet, startIndex);
        }

        private global::Lornetec.Xml.XName ToElementName(global::System.Linq.IGrouping<string, (string? name, string? type)> group)
        {
            // Element names always take this schema's target namespace, whatever namespace the
            // declaration sits in.
            return global::Lornetec.Xml.XName.Get(group.Key, this.TargetNamespace.ToString());
        }

        private global::System.Collections.Generic.List<global::Lornetec.Docx.Schema.ComplexTypeReference> ToTypeReferences(global::System.Linq.IGrouping<string, (string? name, string? type)> group)
        {
            // The HashSet removes repeated type strings before they are turned into references, so
            // each distinct type appears once per element name.
            return group.Select(e => e.type!).ToHashSet().Select(ToTypeReference).ToList();
        }

        private global::Lornetec.Docx.Schema.ComplexTypeReference ToTypeReference(string typeName)
        {
            // The type string is passed on exactly as written in the attribute, together with this
            // schema's target namespace.
            return global::Lornetec.Docx.Schema.ComplexTypeReference.Get(this.TargetNamespace, typeName);
        }

        private global::Lornetec.Docx.Schema.ComplexTypeReference ToComplexTypeReference(global::System.Xml.Schema.XmlSchemaComplexType complexType)
        {
            return global::Lornetec.Docx.Schema.ComplexTypeReference.Get(this.TargetNamespace, complexType.Name);
        }

        private global::System.Collections.Generic.Dictionary<global::Lornetec.Xml.XName, OrderedXsdElement> BuildElementMap(global::Lornetec.Docx.Schema.ComplexTypeReference complexTypeName)
        {
            // When one name is produced more than once, for example by both a base type and an
            // extension, GroupBy keeps the order of first appearance and First() keeps the
            // earliest entry, which has the lower index.
            return this.GetElements(complexTypeName, this.schemaSet).GroupBy(c => c.Name).ToDictionary(g => g.Key, g => g.First());
        }
    }
}
