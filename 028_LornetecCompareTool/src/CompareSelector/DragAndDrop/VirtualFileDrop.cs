using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.Local;
using Lornetec.Utilities.NetStandard.Files;
using IDataObject = System.Windows.IDataObject;

namespace Lornetec.CompareTool.CompareSelector.DragAndDrop;

/// <summary>
/// Reads "virtual" files from a drop: files that exist only inside the source application (mail
/// messages and attachments), described by FileGroupDescriptorW and delivered one by one through
/// FileContents. Each file is written to a temporary file and becomes a local input file.
/// </summary>
internal static class VirtualFileDrop
{
	private const string FileGroupDescriptorW = "FileGroupDescriptorW";
	private const string FileContents = "FileContents";

	// FILEDESCRIPTORW: dwFlags, clsid, sizel, pointl, dwFileAttributes, 3 FILETIMEs, nFileSizeHigh/Low
	// (76 bytes), then cFileName[260] as UTF-16.
	private const int DescriptorSize = 592;
	private const int FileNameOffset = 76;
	private const int FileNameChars = 260;

	public static bool HasVirtualFiles(IDataObject dataObject) =>
		dataObject.GetDataPresent(FileGroupDescriptorW) && dataObject.GetDataPresent(FileContents);

	/// <summary>
	/// False when the drop carries no virtual files or none of them could be read.
	/// </summary>
	public static bool TryRead(IDataObject dataObject, out IList<IInputFile>? inputFiles)
	{
		inputFiles = null;

		if (!HasVirtualFiles(dataObject))
			return false;

		if (dataObject.GetData(FileGroupDescriptorW) is not MemoryStream descriptorStream)
			return false;

		var names = ReadFileNames(descriptorStream.ToArray());
		if (names.Count == 0 || dataObject is not System.Runtime.InteropServices.ComTypes.IDataObject comData)
			return false;

		var files = new List<IInputFile>();
		for (int index = 0; index < names.Count; index++)
		{
			byte[]? content = ReadContents(comData, index);
			if (content == null)
				continue;

			var tempFile = TempFileFactory.FromBytes(names[index], content);
			files.Add(new LocalInputFile(tempFile.FilePath));
		}

		if (files.Count == 0)
			return false;

		inputFiles = files;
		return true;
	}

	private static List<string> ReadFileNames(byte[] descriptor)
	{
		var names = new List<string>();
		if (descriptor.Length < 4)
			return names;

		int count = BitConverter.ToInt32(descriptor, 0);
		for (int i = 0; i < count; i++)
		{
			int offset = 4 + i * DescriptorSize + FileNameOffset;
			if (offset + FileNameChars * 2 > descriptor.Length)
				break;

			string name = Encoding.Unicode.GetString(descriptor, offset, FileNameChars * 2);
			int end = name.IndexOf('\0');
			names.Add(Path.GetFileName(end >= 0 ? name.Substring(0, end) : name));
		}

		return names;
	}

	/// <summary>
	/// The content of the file at <paramref name="index"/>, asked for by its index (lindex), which
	/// the managed data object cannot do; null when the source does not deliver it.
	/// </summary>
	private static byte[]? ReadContents(System.Runtime.InteropServices.ComTypes.IDataObject comData, int index)
	{
		var format = new FORMATETC
		{
			cfFormat = (short)System.Windows.DataFormats.GetDataFormat(FileContents).Id,
			dwAspect = DVASPECT.DVASPECT_CONTENT,
			lindex = index,
			ptd = IntPtr.Zero,
			tymed = TYMED.TYMED_ISTREAM | TYMED.TYMED_HGLOBAL,
		};

		STGMEDIUM medium;
		try
		{
			comData.GetData(ref format, out medium);
		}
		catch (COMException)
		{
			return null;
		}

		try
		{
			switch (medium.tymed)
			{
				case TYMED.TYMED_ISTREAM:
					var stream = (IStream)Marshal.GetObjectForIUnknown(medium.unionmember);
					try
					{
						return ReadStream(stream);
					}
					finally
					{
						Marshal.ReleaseComObject(stream);
					}

				case TYMED.TYMED_HGLOBAL:
					return ReadHGlobal(medium.unionmember);

				default:
					return null;
			}
		}
		finally
		{
			ReleaseStgMedium(ref medium);
		}
	}

	private static byte[] ReadStream(IStream stream)
	{
		stream.Stat(out STATSTG stat, 1 /* STATFLAG_NONAME */);
		var buffer = new byte[stat.cbSize];
		if (buffer.Length > 0)
		{
			stream.Read(buffer, buffer.Length, IntPtr.Zero);
		}

		return buffer;
	}

	private static byte[] ReadHGlobal(IntPtr handle)
	{
		IntPtr pointer = GlobalLock(handle);
		try
		{
			var buffer = new byte[(int)GlobalSize(handle)];
			Marshal.Copy(pointer, buffer, 0, buffer.Length);
			return buffer;
		}
		finally
		{
			GlobalUnlock(handle);
		}
	}

	[DllImport("ole32.dll")]
	private static extern void ReleaseStgMedium(ref STGMEDIUM medium);

	[DllImport("kernel32.dll")]
	private static extern IntPtr GlobalLock(IntPtr handle);

	[DllImport("kernel32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	private static extern bool GlobalUnlock(IntPtr handle);

	[DllImport("kernel32.dll")]
	private static extern UIntPtr GlobalSize(IntPtr handle);
}
