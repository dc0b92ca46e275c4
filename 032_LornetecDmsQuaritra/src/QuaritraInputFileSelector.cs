using System;
using System.Collections.Generic;
using System.Linq;

using Lornetec.Dms.Quaritra.Rest;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Quaritra
{
	/// <summary>
	/// Renvobex 365 implementation of <see cref="IInputFileSelector{TInputFileDescriptor}"/>.
	/// </summary>
	public sealed class QuaritraInputFileSelector : IInputFileSelector<QuaritraFileDescriptor>
	{
		private readonly IQuaritraDialogClient m_dialogClient;
		private readonly IQuaritraTokenCache m_tokens;
		private readonly IQuaritraRestClient m_restClient;

		public QuaritraInputFileSelector(
			IQuaritraDialogClient dialogClient, IQuaritraTokenCache tokens,
			IQuaritraRestClient restClient)
		{
			m_dialogClient = dialogClient;
			m_tokens = tokens;
			m_restClient = restClient;
		}

		public IEnumerable<QuaritraFileDescriptor> SelectFiles()
		{
			var dialogResult = m_dialogClient.Open();

			// A token sent back by the dialog is remembered whatever the outcome of the selection.
			if (dialogResult.AccessToken != null)
				m_tokens.Remember( dialogResult.AccessToken );

			switch (dialogResult.Status)
			{
				case QuaritraDialogStatus.Succeeded:
					// Each selected file is stamped with its current version.
					return dialogResult.Files
						.Select( file => QuaritraCurrentVersion.Stamp(
							file, m_tokens, m_restClient ) )
						.ToArray();
				case QuaritraDialogStatus.Cancelled:
					// Cancellation yields an empty selection rather than an exception.
					return Array.Empty<QuaritraFileDescriptor>();
				default:
					throw new InputFileException(
						dialogResult.ErrorMessage ?? "Renvobex 365 file selection failed." );
			}
		}
	}
}
