using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Lornetec.Metafile.Emf;
using Lornetec.Metafile.Model;
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

/// <summary>A GDI graphics object stored in an EMF handle-table slot.</summary>
internal abstract class GdiObject { }
