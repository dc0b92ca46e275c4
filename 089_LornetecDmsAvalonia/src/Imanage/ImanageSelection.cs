using System.Collections.Generic;
using Lornetec.Dms.Imanage.Adapters;

namespace Lornetec.Dms.Avalonia.Imanage;

/// <summary>
/// Selection of iManage documents and workspace folders.
/// </summary>
/// <param name="Documents">Selected documents.</param>
/// <param name="Folders">Selected workspace folders.</param>
public sealed record ImanageSelection(
    IReadOnlyList<ImanageFileDescriptor> Documents,
    IReadOnlyList<ImanageFolderSelection> Folders);
