using System.Numerics;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Model;
