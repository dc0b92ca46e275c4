using System;
using System.IO;
using System.Threading;

namespace Lornetec.Utilities.NetCore
{
	/// <summary>
	/// File publication that survives a concurrent reader and a crash mid-write.
	/// 
	/// - A crash or a full disk between creating the file and finishing the write would leave an
	///   empty or partial file. Writing to a staged file and moving it over the destination prevents that.
	/// - The destination is replaced rather than rewritten in place, so a reader never sees a file
	///   that has been truncated but not yet written.
	/// </summary>
	public static class AtomicFile
	{
		private static readonly TimeSpan s_moveBudget = TimeSpan.FromSeconds(10);
		private static readonly TimeSpan s_stagedMaxAge = TimeSpan.FromMinutes(5);

		public static string ReadAllText(string path)
		{
			// Sharing delete as well lets MoveOver replace the file while it is open here, rather
			// than failing until this read ends.
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
			using (StreamReader reader = new StreamReader(stream))
				return reader.ReadToEnd();
		}

		public static void WriteAllBytes(string path, byte[] bytes) =>
			Write(path,
				stream => stream.Write(bytes));

		public static void WriteAllText(string path, string text) =>
			Write(path,
				stream =>
				{
					// leaveOpen lets the writer's dispose push its buffer into the stream without
					// closing it, so Write can still flush it to disk.
					using (StreamWriter writer = new StreamWriter(stream, null!, -1, leaveOpen: true))
						writer.Write(text);
				});

		/// <summary>
		/// Moves <paramref name="staged"/> over <paramref name="path"/>, retrying for a while where
		/// the destination is held by another process or the move is refused for a reason that may pass.
		/// </summary>
		public static void MoveOver(string staged, string path)
		{
			DateTime deadline = DateTime.UtcNow + s_moveBudget;
			for (int attempt = 1; ; attempt++)
				try
				{
					File.Move(staged, path, overwrite: true);
					return;
				}
				catch (Exception exception) when (IsHeldOrRefused(exception, path) && DateTime.UtcNow < deadline)
				{
					// Sleeps 10, 20, 30, 40, then 50 ms. The deadline is checked only after a
					// failure, so one last move may begin just before it.
					Thread.Sleep(Math.Min(10 * attempt, 50));
				}
		}

		/// <summary>
		/// Runs <paramref name="move"/>, retrying where it is refused with
		/// <see cref="IOException"/> or <see cref="UnauthorizedAccessException"/> until
		/// <paramref name="budget"/> has passed.
		/// </summary>
		public static void Move(Action move, TimeSpan budget)
		{
			DateTime deadline = DateTime.UtcNow + budget;
			for (int attempt = 1; ; attempt++)
				try
				{
					move();
					return;
				}
				catch (Exception exception) when ((exception is IOException or UnauthorizedAccessException) && DateTime.UtcNow < deadline)
				{
					// Every IOException is retried here, so one that never passes still takes the
					// whole budget to escape.
					Thread.Sleep(Math.Min(10 * attempt, 50));
				}
		}

		private static bool IsHeldOrRefused(Exception exception, string path)
		{
			if (exception is UnauthorizedAccessException)
				// A read-only destination refuses every time; any other refusal may pass.
				return !File.Exists(path) || !File.GetAttributes(path).HasFlag(FileAttributes.ReadOnly);
			if (exception is IOException io)
				switch (io.HResult & 0xFFFF)
				{
					case 32: // ERROR_SHARING_VIOLATION
					case 33: // ERROR_LOCK_VIOLATION
						return true;
				}
			return false;
		}

		private static void ClearOldStaged(string directory, string fileName)
		{
			// Only leftovers older than s_stagedMaxAge are removed, so a staged file another copy
			// is still filling survives. One that cannot be read or deleted is skipped.
			foreach (string leftover in Directory.EnumerateFiles(directory, "." + fileName + ".*.saving"))
				try
				{
					if (File.GetLastWriteTimeUtc(leftover) < DateTime.UtcNow - s_stagedMaxAge)
						File.Delete(leftover);
				}
				catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
				{
				}
		}

		// The file is complete through Flush(true) before anything points at it, and only the move
		// over the destination remains -- which is all a crash can fall between.
		private static void Write(string path, Action<Stream> fill)
		{
			string directory = Path.GetDirectoryName(Path.GetFullPath(path))!;
			Directory.CreateDirectory(directory);
			ClearOldStaged(directory, Path.GetFileName(path));
			// A fresh name per write, in the destination's directory, so concurrent writers never
			// share a staged file and the move stays on one volume.
			string staged = Path.Combine(directory, "." + Path.GetFileName(path) + "." + Guid.NewGuid().ToString("N") + ".saving");
			try
			{
				using (FileStream stream = new FileStream(staged, FileMode.CreateNew, FileAccess.Write, FileShare.None))
				{
					fill(stream);
					stream.Flush(flushToDisk: true);
				}
				MoveOver(staged, path);
			}
			finally
			{
				// The staged file is left only where writing or the move failed; after a
				// successful move its name is gone and this does nothing.
				if (File.Exists(staged))
					File.Delete(staged);
			}
		}
	}
}
