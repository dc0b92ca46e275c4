using System.Runtime.CompilerServices;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Concurrency;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;
using ResourceManager = Lornetec.Utilities.NetStandard.Concurrency.ResourceManager;

namespace Lornetec.PDF.PDFium
{
	public partial class PDFiumDocument : LockableDisposableBase
	{
	}
}
