using System;
using Lornetec.CDiff;
using Lornetec.CDiff.Implementation;
using Lornetec.Html.Compare.Common;
using Lornetec.Html.Compare.Utility;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Extensions;
using LogarithmicDiff.Implementation;

namespace Lornetec.Html.Compare.Comparison.RunContent;
