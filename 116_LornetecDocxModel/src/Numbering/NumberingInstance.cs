/*
 * Pairs a paragraph's numbering text with its level's run properties.
 */
using Lornetec.Docx.Model.Styles.PropertyContainers;

namespace Lornetec.Docx.Model.Numbering;

public sealed record NumberingInstance(string Value, RunProperties RunProperties);
