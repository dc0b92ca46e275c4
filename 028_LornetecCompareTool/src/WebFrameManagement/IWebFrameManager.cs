/*
 * Opens a web-frame tab by frame type, returning its tab model, and closes tabs asynchronously.
 */
using Lornetec.WebFrame;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonDisplay;

namespace Lornetec.CompareTool.WebFrameManagement
{
	public interface IWebFrameManager
	{
		TabItemModel Open<TWebFrame>() where TWebFrame : class, IWebFrame;
		Task CloseTabAsync( TabItemModel tab );
	}
}
