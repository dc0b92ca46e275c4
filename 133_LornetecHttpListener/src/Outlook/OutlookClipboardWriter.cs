using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Windows;

namespace Lornetec.HttpListener.Outlook
{
	/// <summary>
	/// Builds the CF_HTML clipboard payload: an embedded header template followed by the caller's
	/// head and body, with the header's offset placeholders filled in afterwards.
	/// </summary>
	public class OutlookClipboardWriter
	{
		/// <summary>
		/// Combines the HTML string with an embedded template and writes it to the clipboard.
		/// </summary>
		/// <param name="headContent">HTML string containing the style tags</param>
		/// <param name="bodyContent">HTML string containing the removed text content</param>
		[STAThread]
		public static void WriteToClipBoard(string headContent, string bodyContent)
		{
			var assembly = typeof(OutlookClipboardWriter).Assembly;

			const string templateFile = "Lornetec.HttpListener.Outlook.ClipboardTemplate.tmpl";

			// Throws if the template resource name does not match the embedded resource, because
			// GetManifestResourceStream then returns null.
			var template = new StreamReader(assembly.GetManifestResourceStream(templateFile)).ReadToEnd();

			// Perform some string manipulation beforehand to minimize reading the bodyContent param.
			var finalBuffer = new System.Text.StringBuilder(template.Length + headContent.Length + bodyContent.Length + 200);

			finalBuffer.Append(template);

			finalBuffer.Append(headContent);

			// The body is wrapped in fragment markers so that paste targets take only the text
			// between them.
			finalBuffer.Append("\n" + "</head><body>\n<!--StartFragment-->\n");

			// Offsets are counted in the UTF-8 bytes written to the clipboard, not in UTF-16 chars
			// of the builder, so non-ASCII text before a marker is counted by its encoded length.
			int startFragIdx = System.Text.Encoding.UTF8.GetByteCount(finalBuffer.ToString());

			finalBuffer.Append(bodyContent);

			int endFragIdx = startFragIdx + System.Text.Encoding.UTF8.GetByteCount(bodyContent);

			const string htmlEnd = "\n<!--EndFragment-->\n</body>\n</html>";
			finalBuffer.Append(htmlEnd);

			int endHtmlIdx = endFragIdx + System.Text.Encoding.UTF8.GetByteCount(htmlEnd);

			// The issue is the calculation to and from UTF-8 and UTF-16. 
			// UTF-8 to UTF-16 will occur during StringBuilder::ToString() and then UTF-16 to UTF-8 in DataObject.SetData
			// But we cannot avoid this because SetData takes in a string.
			// But StringBuilder only works with the Length property which has the calculations of https://en.wikipedia.org/wiki/UTF-16#U+10000_to_U+10FFFF where the character is 4 bytes in UTF-8.
			// While SetData uses the string which is a different calculation which doesn't take in account the conversion to another encoding 
			// i.e. https://en.wikipedia.org/wiki/UTF-16#U+0800_to_U+FFFF where the character is 3 bytes in UTF-8.

			// So we must perform post-processing after setting the inner text and replace the placeholders.
			finalBuffer = new System.Text.StringBuilder(finalBuffer
				.ToString()
				.Replace("{staFrag0}", GetPaddedPosition(startFragIdx))
				.Replace("{endFrag0}", GetPaddedPosition(endFragIdx))
				.Replace("{endHtml0}", GetPaddedPosition(endHtmlIdx))
			);

			// Each placeholder is replaced by exactly ten digits, so if a placeholder is also ten
			// chars long, replacing it leaves the offsets already computed unchanged.
			var html = finalBuffer.ToString();
			// The clipboard needs an STA thread, so a dedicated one is started and joined,
			// whatever the caller's apartment is.
			Exception error = null;
			var thread = new Thread(() =>
			{
				try
				{
					var result = new DataObject();
					result.SetData(DataFormats.Html, html, false);
					// Passing true keeps the data on the clipboard after this thread exits.
					Clipboard.SetDataObject(result, true);
				}
				catch (Exception ex)
				{
					error = ex;
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (error != null)
			{
				ExceptionDispatchInfo.Capture(error).Throw();
			}
		}

		/// <summary>
		/// Pads the number to have a length of 10 with leading zeroes.
		/// </summary>
		/// <param name="position">number to convert</param>
		/// <returns></returns>
		static string GetPaddedPosition(int position)
		{
			// The fixed width keeps the header length stable whatever the value, e.g. 512 becomes
			// "0000000512".
			return position.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(10, '0');
		}
	}
}
