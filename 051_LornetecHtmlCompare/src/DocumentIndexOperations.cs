using Lornetec.BipartiteMatching;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Extensions;
using EnumsNET;

namespace Lornetec.Html.Compare;
