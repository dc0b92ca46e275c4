using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Schema
{
    /// <summary>
    /// Wraps one XSD embedded as an assembly resource and, from it, lazily builds lookup tables:
    /// element names to their complex types, and complex types to the child elements they allow,
    /// each child with an order index. Group references are resolved through the shared
    /// DocxSchemaSet, so they may point into another namespace's definition.
    /// </summary>
    internal sealed class DocxSchemaDefinition
    {
        /// <summary>
        /// Prefix of the manifest resource name; the file name passed to the constructor is
        /// appended after a dot.
        /// </summary>
        private const string ResourceNamespace = "Lornetec.Docx.Schema.Schemas";

        private static readonly Assembly Assembly = typeof(DocxSchemaDefinition).Assembly;
        
        /// <summary>
        /// Used to find the definition that owns a referenced group's namespace.
        /// </summary>
        private readonly DocxSchemaSet _docxSchemaSet;
        private readonly XmlSchema _schema;
        /// <summary>
        /// A LINQ to XML view of the same resource as _schema, used for raw attribute scans that
        /// the schema object model does not give directly.
        /// </summary>
        private readonly XDocument _xSchema;
        /// <summary>
        /// The fields below stay null until their property is first read; after that, each property
        /// returns the cached value.
        /// </summary>
        private Dictionary<XName, List<ComplexTypeReference>>? _xNameToComplexTypeMap;
        private IDictionary<string, XmlSchemaGroup>? _groups;
        private IDictionary<ComplexTypeReference, XmlSchemaComplexType>? _complexTypes;

        private IDictionary<ComplexTypeReference, Dictionary<XName, OrderedXsdElement>>? _childrenByComplexType;

        public XNamespace TargetNamespace => (XNamespace)_schema.TargetNamespace;

        /// <exception cref="XmlSchemaException">An error occurred while reading the schema resource.</exception>
        public DocxSchemaDefinition(string fileName, DocxSchemaSet docxSchemaSet)
        {
            _docxSchemaSet = docxSchemaSet;
            
            var resourceName = $"{ResourceNamespace}.{fileName}";
            // A missing resource fails the assertion here, before any parsing.
            var resource = Assembly.GetManifestResourceStream(resourceName).AssertNotNull();
            using (var schemaReader = XmlReader.Create(resource))
            {
                _xSchema = XDocument.Load(schemaReader);
                // The XDocument load has consumed the stream, so it is rewound to let
                // XmlSchema.Read parse the same bytes again; the resource stream must support
                // seeking.
                resource.Seek(0, SeekOrigin.Begin);
                using (var xsdReader = XmlReader.Create(resource))
                {
                    // With no validation handler, schema errors are raised as XmlSchemaException,
                    // as the constructor documents.
                    _schema = XmlSchema.Read(xsdReader, validationEventHandler: null);
                }
            }
        }
        
        public Dictionary<XName, List<ComplexTypeReference>> XNameToComplexTypeMap
        {
            get
            {
                // Scans every xsd:element in the tree, global or local, that has both name and
                // type, groups them by name, and drops repeated type strings. Example: two local
                // elements named p with type CT_P and one with CT_P2 give a key p in the target
                // namespace mapping to two references, CT_P and CT_P2.
                return _xNameToComplexTypeMap ??= _xSchema.Root.Descendants(XNames.XSD.element)
                    .Select(e => (name: e.Attribute(XNames.XSD.name)?.Value, type: e.Attribute(XNames.XSD.type)?.Value))
                    .Where(e => e.name is not null && e.type is not null)
                    .GroupBy(e => e.name!)
                    .ToDictionary(g => XName.Get(g.Key, TargetNamespace.ToString()),
                        g => g.Select(e => e.type!).ToHashSet().Select(ct => ComplexTypeReference.Get(TargetNamespace, ct))
                            .ToList());
            }
        }

        /// <summary>
        /// Only named global groups are keyed here; two groups with the same name would make
        /// ToDictionary throw.
        /// </summary>
        private IDictionary<string, XmlSchemaGroup> Groups =>
            _groups ??= _schema.Items.Cast<XmlSchemaObject>().OfType<XmlSchemaGroup>()
                .ToDictionary(g => g.Name);

        /// <summary>
        /// Keys are built in this schema's target namespace, so only complex types declared in this
        /// file can be looked up.
        /// </summary>
        private IDictionary<ComplexTypeReference, XmlSchemaComplexType> ComplexTypes =>
            _complexTypes ??=
                _schema.Items.Cast<XmlSchemaObject>().OfType<XmlSchemaComplexType>()
                    .ToDictionary(c => ComplexTypeReference.Get(TargetNamespace, c.Name));

        /// <summary>
        /// Flattens each complex type's allowed children. When a name appears more than once, only
        /// its first occurrence is kept, so base type elements win over the extension's.
        /// </summary>
        public IDictionary<ComplexTypeReference, Dictionary<XName, OrderedXsdElement>> ChildrenByComplexType =>
            _childrenByComplexType ??= ComplexTypes.Keys.ToDictionary(ct => ct,
                ct => GetComplexTypeElements(ct, _docxSchemaSet)
                    .GroupBy(c => c.Name)
                    .ToDictionary(g => g.Key, g => g.First())
            );

        private IEnumerable<OrderedXsdElement> GetComplexTypeElements(ComplexTypeReference complexTypeName,
            DocxSchemaSet schemaSet, int startIndex = 0)
        {
            var complexType = ComplexTypes[complexTypeName];
            var particle = complexType.Particle;
            // For a complexContent extension, the base type's children come first. startIndex is
            // advanced once per yielded base child, so the extension's own particle goes on
            // numbering after them.
            if (complexType.ContentModel?.Content is XmlSchemaComplexContentExtension cxType)
            {
                // The base type is looked up in this definition's ComplexTypes, so it must share
                // the target namespace.
                Assert.That((XNamespace)cxType.BaseTypeName.Namespace == TargetNamespace, "cxType.BaseTypeName.Namespace == TargetNamespace");
                var baseTypeName = (ComplexTypeReference)(TargetNamespace + cxType.BaseTypeName.Name);
                foreach (var child in GetComplexTypeElements(baseTypeName, schemaSet, startIndex))
                {
                    yield return child;
                    startIndex++;
                }

                particle = cxType.Particle;
            }

            // A type with no content particle, for example a type with only attributes, yields no
            // children.
            if (particle is null) yield break;
            
            IEnumerable<OrderedXsdElement> children;
            switch (particle)
            {
                case XmlSchemaAll all:
                {
                    children = HandleAll(all, schemaSet, startIndex);
                    break;
                }
                case XmlSchemaChoice choice:
                {
                    children = HandleChoice(choice, schemaSet, startIndex);
                    break;
                }
                case XmlSchemaSequence sequence:
                {
                    children = HandleSequence(sequence, schemaSet, startIndex);
                    break;
                }
                case XmlSchemaGroupRef groupRef:
                {
                    children = HandleGroupRef(groupRef, schemaSet, startIndex);
                    break;
                }
                default: throw new DocxSchemaException($"unhandled particle type: {complexType.Particle}");
            }

            foreach (var child in children)
            {
                yield return child;
            }
        }

        private OrderedXsdElement HandleElement(XmlSchemaElement element, int index)
        {
            XName name;
            // A named local element whose QualifiedName is empty falls back to the target
            // namespace; a ref takes the namespace of the referenced element.
            if (element.Name is not null)
                name = (element.QualifiedName.IsEmpty ? this.TargetNamespace : (XNamespace)element.QualifiedName.Namespace)
                    .GetName(element.Name);
            else if (element.RefName is not null)
            {
                name = ((XNamespace)element.RefName.Namespace.AssertNotNull()).GetName(element.RefName.Name);
            }
            else
            {
                throw new DocxSchemaException("element must define name or ref!");
            }

            // The flag is true only when the element may occur at most once.
            var repeating = element.MaxOccurs == 1;
            return OrderedXsdElement.From(name, index, hasUniqueOrder: repeating);
        }

        private IEnumerable<OrderedXsdElement> HandleSequence(XmlSchemaSequence sequence, DocxSchemaSet schemaSet,
            int startIndex)
        {
            // In a sequence, each produced child takes the next index, so positions reflect
            // document order.
            var index = startIndex;
            foreach (var item in sequence.Items.Cast<XmlSchemaObject>())
            {
                switch (item)
                {
                    case XmlSchemaElement element:
                    {
                        yield return HandleElement(element, index++);
                        break;
                    }
                    case XmlSchemaGroupRef groupRef:
                    {
                        // Every child a group yields moves the index on. Example: for sequence(a,
                        // choice(b, c), d) starting at 0, a gets 0, b and c both get 1, the index
                        // then stands at 3, and d gets 3.
                        foreach (var child in HandleGroupRef(groupRef, schemaSet, index))
                        {
                            yield return child;
                            index++;
                        }

                        break;
                    }
                    // This case must stay ahead of the XmlSchemaGroupBase case, because a sequence
                    // is also a group base. A nested sequence is asserted to hold only wildcards
                    // and adds no children.
                    case XmlSchemaSequence seq:
                    {
                        Assert.That(seq.Items.Cast<XmlSchemaObject>().All(it => it is XmlSchemaAny),
                            "seq.Items.Cast<XmlSchemaObject>().All(it => it is XmlSchemaAny)");
                        break;
                    }
                    case XmlSchemaGroupBase particle:
                    {
                        foreach (var child in HandleGroupBase(particle, schemaSet, index))
                        {
                            yield return child;
                            index++;
                        }

                        break;
                    }
                    // Wildcards name no element, so they add nothing.
                    case XmlSchemaAny _:
                        break;
                    default:
                        throw new DocxSchemaException($"unhandled schema object: {item}");
                }
            }
        }

        private static IEnumerable<OrderedXsdElement> HandleGroupRef(XmlSchemaGroupRef groupRef,
            DocxSchemaSet schemaSet, int startIndex)
        {
            // The group may live in another schema of the set; it is found by the namespace of the
            // reference, and its particle is handled by that schema's definition.
            var schemaDefinition = schemaSet[(XNamespace)groupRef.RefName!.Namespace!];
            var refdGroup = schemaDefinition.Groups[groupRef.RefName.Name];
            // Each child is combined, through OrderedXsdElement's & operator, with whether the
            // group reference may occur at most once.
            var hasUniqueOrder = groupRef.MaxOccurs == 1;
            IEnumerable<OrderedXsdElement> children;
            switch (refdGroup.Particle)
            {
                case XmlSchemaAll all:
                {
                    children = schemaDefinition.HandleAll(all, schemaSet, startIndex);
                    break;
                }
                case XmlSchemaChoice choice:
                {
                    children = schemaDefinition.HandleChoice(choice, schemaSet, startIndex);
                    break;
                }
                case XmlSchemaSequence seq:
                {
                    children = schemaDefinition.HandleSequence(seq, schemaSet, startIndex);
                    break;
                }
                default:
                    throw new DocxSchemaException($"unhandled particle type: {refdGroup.Particle}");
            }

            return children.Select(child => child & hasUniqueOrder);
        }

        private IEnumerable<OrderedXsdElement> HandleGroupBase(XmlSchemaGroupBase particle, DocxSchemaSet schemaSet,
            int startIndex)
        {
            // In a choice or all, each item gets the same startIndex, since items are alternatives
            // or unordered. Each child is combined with whether this particle may occur at most
            // once.
            var hasUniqueOrder = particle.MaxOccurs == 1;
            foreach (var item in particle.Items.Cast<XmlSchemaObject>())
            {
                switch (item)
                {
                    case XmlSchemaElement element:
                    {
                        yield return HandleElement(element, startIndex) & hasUniqueOrder;
                        break;
                    }
                    case XmlSchemaGroupRef groupRef:
                    {
                        foreach (var child in HandleGroupRef(groupRef, schemaSet, startIndex))
                        {
                            yield return child & hasUniqueOrder;
                        }

                        break;
                    }
                    case XmlSchemaGroupBase group:
                    {
                        // Nested choices and alls are handled the same way at the same index, and
                        // the outer particle's flag is combined into each child.
                        foreach (var child in HandleGroupBase(group, schemaSet, startIndex))
                        {
                            yield return child & hasUniqueOrder;
                        }

                        break;
                    }
                    case XmlSchemaAny _:
                        break;
                    default:
                        throw new DocxSchemaException($"unhandled schema object: {item}");
                }
            }
        }

        /// <summary>
        /// An all group gets the same treatment as a choice: every member shares one index.
        /// </summary>
        private IEnumerable<OrderedXsdElement> HandleAll(XmlSchemaAll all, DocxSchemaSet schemaSet, int startIndex)
        {
            return HandleGroupBase(all, schemaSet, startIndex);
        }

        private IEnumerable<OrderedXsdElement> HandleChoice(XmlSchemaChoice choice, DocxSchemaSet schemaSet,
            int startIndex)
        {
            return HandleGroupBase(choice, schemaSet, startIndex);
        }
    }
}
