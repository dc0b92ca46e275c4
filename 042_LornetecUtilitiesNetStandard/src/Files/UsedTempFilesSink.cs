using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lornetec.Utilities.NetStandard;

/// <summary>
/// Records temporary files and directories handed out during requests so they are reliably deleted: every
/// marked path is appended to a record file at once, and the record is worked through when the sink is
/// disposed and again when a sink is next created, so paths left behind by an interrupted process (one that
/// was stopped part-way through a request) are reclaimed after a restart.
/// </summary>
public sealed class UsedTempFilesSink : IDisposable
{
    private const string RecordFileName = "lornetec-used-temp-files.txt";

    private readonly object _lock = new object();
    private readonly string _recordPath;

    public UsedTempFilesSink()
        : this(Path.Combine(Path.GetTempPath(), RecordFileName))
    {
    }

    /// <param name="recordPath">The file the marked paths are recorded in.</param>
    public UsedTempFilesSink(string recordPath)
    {
        _recordPath = recordPath;
        // Reclaim whatever a previous (possibly interrupted) process recorded but never deleted.
        DeleteRecorded();
    }

    /// <summary>Records <paramref name="filePath"/> (a file) for deletion.</summary>
    public void MarkForDeletion(string filePath) => Record("F", filePath);

    /// <summary>Records <paramref name="directoryPath"/> (a directory and its content) for deletion.</summary>
    public void MarkDirectoryForDeletion(string directoryPath) => Record("D", directoryPath);

    /// <summary>Deletes everything recorded so far; entries that cannot be deleted yet stay recorded.</summary>
    public void Dispose() => DeleteRecorded();

    private void Record(string kind, string path)
    {
        lock (_lock)
        {
            File.AppendAllLines(_recordPath, new[] { kind + "|" + Path.GetFullPath(path) });
        }
    }

    private void DeleteRecorded()
    {
        lock (_lock)
        {
            if (!File.Exists(_recordPath))
            {
                return;
            }

            var remaining = new List<string>();
            foreach (var line in File.ReadAllLines(_recordPath).Where(l => l.Length > 2).Distinct())
            {
                var path = line.Substring(2);
                try
                {
                    if (line[0] == 'D')
                    {
                        if (System.IO.Directory.Exists(path))
                        {
                            System.IO.Directory.Delete(path, recursive: true);
                        }
                    }
                    else if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    // Still in use: kept for the next pass.
                    remaining.Add(line);
                }
            }

            if (remaining.Count == 0)
            {
                File.Delete(_recordPath);
            }
            else
            {
                File.WriteAllLines(_recordPath, remaining);
            }
        }
    }
}
