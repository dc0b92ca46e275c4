/*
 * Describes one package part as the model sees it: its address, content type, readable stream and
 * relationships, plus lookup by id, a same-part check and relationship copying.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Lornetec.Docx.Model.Packaging
{
    public interface IModelPartContext
    {
        Uri Uri { get; }
        string ContentType { get; }
        Stream OpenRead();
        IReadOnlyList<ModelRelationship> Relationships { get; }
        bool TryGetRelationship(string id, out ModelRelationship relationship);
        bool IsSamePart(IModelPartContext other);
        string CopyRelationshipAndTarget(ModelRelationship relationship);
    }

    public enum ModelRelationshipTargetMode
    {
        Internal,
        External
    }
}
