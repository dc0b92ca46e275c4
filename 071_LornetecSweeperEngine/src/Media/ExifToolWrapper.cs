using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Lornetec.Sweeper.Engine.Media;

/// <summary>
/// Runs the ExifTool command-line program (found on the PATH) against files on disk. Tags are read
/// with their family 0, 1 and 2 groups, so a tag's groups join as, for example, "EXIF:IFD0:Image".
/// Writes go to the file itself (-overwrite_original).
/// </summary>
public sealed class ExifToolWrapper
{
    private readonly string _executable;

    public ExifToolWrapper(string executable = "exiftool")
    {
        _executable = executable;
    }

    /// <summary>
    /// Creates a wrapper and checks at once that ExifTool runs, so a missing installation shows up
    /// here rather than on the first image.
    /// </summary>
    public static ExifToolWrapper CreateStarted()
    {
        var wrapper = new ExifToolWrapper();
        var (exitCode, output, error) = wrapper.Run(["-ver"]);
        if (exitCode != 0)
        {
            throw new ExifToolException($"ExifTool could not be started: {error}{output}".Trim());
        }

        return wrapper;
    }

    /// <summary>
    /// Reads every tag of the file. A file ExifTool cannot read throws, with ExifTool's own error
    /// text (for example "Unknown file type") as the message.
    /// </summary>
    public List<MediaMetadataTag> FetchMetadata(string filePath)
    {
        var (exitCode, output, error) = Run(["-j", "-a", "-s", "-G0:1:2", filePath]);

        JArray parsed;
        try
        {
            parsed = JArray.Parse(output.Length == 0 ? "[]" : output);
        }
        catch (Exception e) when (e is Newtonsoft.Json.JsonException)
        {
            throw new ExifToolException(error.Length != 0 ? error : e.Message);
        }

        var tags = new List<MediaMetadataTag>();
        string? fileError = null;
        foreach (var item in parsed.OfType<JObject>())
        {
            foreach (var property in item.Properties())
            {
                var parts = property.Name.Split(':');
                // "SourceFile" carries no groups and is not a tag of the file.
                if (parts.Length < 4)
                {
                    continue;
                }

                var key = parts[^1];
                var value = ValueText(property.Value);
                if (parts[0] == "ExifTool" && key == "Error")
                {
                    fileError = value;
                }

                tags.Add(new MediaMetadataTag(parts[0], parts[1], parts[2], key, value));
            }
        }

        if (fileError is not null)
        {
            throw new ExifToolException(fileError);
        }

        if (exitCode != 0 && tags.Count == 0)
        {
            throw new ExifToolException(error.Length != 0 ? error : $"ExifTool exited with code {exitCode}");
        }

        return tags;
    }

    /// <summary>
    /// Removes all metadata from the file and writes back the tags to keep, together with the
    /// colour-space and orientation tags that decide how the image is displayed. When every tag in
    /// <paramref name="reportable"/> is to be kept there is nothing to clear and the file is left
    /// alone.
    /// </summary>
    public ExifToolResponse ClearExifAll(string filePath, IReadOnlyCollection<MediaMetadataTag> preserved, IReadOnlyCollection<MediaMetadataTag> reportable)
    {
        var keep = new HashSet<MediaMetadataTag>(preserved);
        if (reportable.All(keep.Contains))
        {
            return new ExifToolResponse(true, "");
        }

        var args = new List<string> { "-overwrite_original", "-all=", "-tagsFromFile", "@", "-ColorSpaceTags", "-Orientation" };
        args.AddRange(preserved.Select(t => $"-{Location(t)}:{t.Key}").Distinct());
        args.Add(filePath);
        return Write(args);
    }

    /// <summary>
    /// Deletes the given tags one by one, each at the location (family 1 group) it was read from.
    /// </summary>
    public ExifToolResponse ClearExifPerTag(string filePath, IReadOnlyCollection<MediaMetadataTag> tags)
    {
        var args = new List<string> { "-overwrite_original" };
        args.AddRange(tags.Select(t => $"-{Location(t)}:{t.Key}=").Distinct());
        args.Add(filePath);
        return Write(args);
    }

    /// <summary>
    /// Writes each tag with its new value, at the location (family 1 group) it was read from.
    /// </summary>
    public ExifToolResponse SetExifTags(string filePath, IReadOnlyCollection<(MediaMetadataTag Tag, string Value)> replacements)
    {
        var args = new List<string> { "-overwrite_original" };
        args.AddRange(replacements.Select(r => $"-{Location(r.Tag)}:{r.Tag.Key}={r.Value}"));
        args.Add(filePath);
        return Write(args);
    }

    private ExifToolResponse Write(List<string> args)
    {
        var (exitCode, output, error) = Run(args);
        // Warnings and the "files updated" summary both count as warning text; the response drops
        // the summary line.
        return new ExifToolResponse(exitCode == 0, output, (error + "\n" + output).Trim());
    }

    // Family 1 names where a tag lives (IFD0, ExifIFD, XMP-dc, PNG ...); family 0 is the fallback.
    private static string Location(MediaMetadataTag tag)
    {
        return string.IsNullOrEmpty(tag.GroupLevel2) ? tag.GroupLevel1 : tag.GroupLevel2;
    }

    private static string ValueText(JToken token)
    {
        return token switch
        {
            JArray array => string.Join(", ", array.Select(ValueText)),
            JValue { Value: null } => "",
            JValue value => Convert.ToString(value.Value, System.Globalization.CultureInfo.InvariantCulture) ?? "",
            _ => token.ToString(Newtonsoft.Json.Formatting.None),
        };
    }

    private (int ExitCode, string Output, string Error) Run(IEnumerable<string> args)
    {
        var startInfo = new ProcessStartInfo(_executable)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        foreach (var arg in args)
        {
            startInfo.ArgumentList.Add(arg);
        }

        Process process;
        try
        {
            process = Process.Start(startInfo) ?? throw new ExifToolException($"Could not start {_executable}");
        }
        catch (System.ComponentModel.Win32Exception e)
        {
            throw new ExifToolException($"Could not start {_executable}: {e.Message}");
        }

        using (process)
        {
            var errorTask = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output, errorTask.Result.Trim());
        }
    }
}
