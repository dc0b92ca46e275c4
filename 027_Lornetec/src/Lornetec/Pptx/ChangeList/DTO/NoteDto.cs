/*
 * Serialized with camel-case names, it holds one slide's speaker-note operations with the slide id
 * as PageIndex.
 */
using Lornetec.Docx.ChangeList.Json.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Runtime;
using System;

namespace Lornetec.Pptx.ChangeList.DTO;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
internal sealed record NoteDto(int PageIndex, OperationDto[] Operations);
