using Lornetec.BipartiteMatching;
using Lornetec.Html.Compare.Common;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Containment;
using Lornetec.Html.Model.Elements;
using Lornetec.Html.Model.Nodes;
using Lornetec.Utilities.NetStandard.Extensions;
using EnumsNET;
using static Lornetec.Html.Model.OneOf;

namespace Lornetec.Html.Compare;
