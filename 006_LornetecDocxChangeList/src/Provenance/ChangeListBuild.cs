/*
 * Groups change-list data, clause data and a string-keyed map of token source lists into one
 * immutable record.
 */
using Lornetec.Docx.ChangeList.Models;
using Lornetec.Docx.ChangeList.Json.DTO;

namespace Lornetec.Docx.ChangeList.Provenance;

public sealed record ChangeListBuild(
    ChangeListData ChangeListData,
    ClausesData ClausesData,
    IReadOnlyDictionary<string, IReadOnlyList<TokenSource>> Provenance);
