/*
 * Stores the custom status tags as one JSON string in the frontend settings provider and edits
 * them through add, update and remove commands. Each command validates its payload, loads the
 * whole list, changes it in memory and writes the whole list back. It then asks the binder to push
 * tags.statusTags to the frontend. When nothing is stored yet, three built-in tags stand in for
 * the list, so the first edit saves them along with the change.
 */
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.SettingsUi.WebSettings;
using Lornetec.WebFrame.Abstractions.Settings;
using Lornetec.WebFrame.Abstractions.Transport;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.CompareTool.SettingsUi.Settings.CommandHandlers;

/// <summary>
/// Handles status-tag add/update/remove commands from the frontend.
/// Mutates the custom tag collection and persists via the <see cref="IFrontendSettingsProvider"/>.
/// </summary>
public class StatusTagsCommandHandler(
    TransportHost transport,
    SettingsBinder binder,
    ILog log,
    IFrontendSettingsProvider frontendSettingsProvider)
    : CommandHandlerBase(transport, binder, log)
{
    private readonly IFrontendSettingsProvider _frontendSettingsProvider = frontendSettingsProvider;

    public override void Register()
    {
        OnSafeCommand("tags.add", HandleAdd);
        OnSafeCommand("tags.update", HandleUpdate);
        OnSafeCommand("tags.remove", HandleRemove);
    }

    private List<StatusTagDto> LoadCurrentTags()
    {
        string statusTagsJson = _frontendSettingsProvider.CustomStatusTags;
        // Null or empty storage yields the three defaults. For example, adding one tag to an empty
        // store saves four tags.
        if (string.IsNullOrEmpty(statusTagsJson))
        {
            return new List<StatusTagDto>
            {
                new() { Id = "reviewed", Label = "Reviewed", Color = "#4CAF50", Shortcut = "R" },
                new() { Id = "pending", Label = "Pending", Color = "#FF9800", Shortcut = "P" },
                new() { Id = "rejected", Label = "Rejected", Color = "#F44336", Shortcut = "X" }
            };
        }

        // A stored JSON null deserializes to null and becomes an empty list, not the defaults.
        try
        {
            // Unparseable JSON fails the command, so the stored value is never overwritten.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<StatusTagDto>>(statusTagsJson) ?? new List<StatusTagDto>();
        }
        catch (Exception ex)
        {
            Log.Error("Stored status tags could not be parsed; leaving them unchanged", ex);
            throw;
        }
    }

    private void PersistAndBroadcast(List<StatusTagDto> tags)
    {
        // This check covers all three commands: when the setting is not editable, nothing is
        // written or pushed.
        if (!_frontendSettingsProvider.CustomStatusTagsEditable)
        {
            Log.Warn("Status tags are managed by policy; ignoring write command");
            return;
        }
        _frontendSettingsProvider.CustomStatusTags = Newtonsoft.Json.JsonConvert.SerializeObject(tags);
        // The push comes after the write, so the frontend receives the list as it was saved.
        Binder.PushSetting("tags.statusTags");
    }

    private void HandleAdd(JToken? payload)
    {
        if (payload is null) return;

        string? label = payload["label"]?.ToString();
        string? color = payload["color"]?.ToString();
        // Shortcut is optional and is stored as null when absent; label and color must be
        // non-empty.
        string? shortcut = payload["shortcut"]?.ToString();

        if (string.IsNullOrEmpty(label) || string.IsNullOrEmpty(color))
        {
            Log.Warn("tags.add: missing label or color");
            return;
        }

        List<StatusTagDto> tags = LoadCurrentTags();
        tags.Add(new StatusTagDto
        {
            Id = $"tag_{DateTime.UtcNow.Ticks}",
            Label = label,
            Color = color,
            Shortcut = shortcut
        });
        PersistAndBroadcast(tags);
        Log.Info($"Added status tag '{label}'");
    }

    private void HandleUpdate(JToken? payload)
    {
        if (payload is null) return;

        string? id = payload["id"]?.ToString();
        string? label = payload["label"]?.ToString();
        string? color = payload["color"]?.ToString();
        string? shortcut = payload["shortcut"]?.ToString();

        if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(label) || string.IsNullOrEmpty(color))
        {
            Log.Warn("tags.update: missing required fields");
            return;
        }

        List<StatusTagDto> tags = LoadCurrentTags();
        // Only the first tag with a matching id is changed.
        StatusTagDto? tag = tags.FirstOrDefault(t => t.Id == id);
        if (tag is null)
        {
            Log.Warn($"tags.update: no tag with id {id}");
            return;
        }

        tag.Label = label;
        tag.Color = color;
        // Fields are overwritten as sent, so an update without a shortcut clears the existing one.
        tag.Shortcut = shortcut;
        PersistAndBroadcast(tags);
        Log.Info($"Updated status tag '{id}' → '{label}'");
    }

    private void HandleRemove(JToken? payload)
    {
        if (payload is null) return;

        // Here the payload itself is the id, not an object with an id field; for a JSON string
        // token, ToString returns its raw text.
        string id = payload.ToString();
        if (string.IsNullOrEmpty(id))
        {
            Log.Warn("tags.remove: missing id");
            return;
        }

        List<StatusTagDto> tags = LoadCurrentTags();
        // Every tag with this id is removed; if none match, the command ends without writing.
        int removed = tags.RemoveAll(t => t.Id == id);
        if (removed == 0)
        {
            Log.Warn($"tags.remove: no tag with id {id}");
            return;
        }

        PersistAndBroadcast(tags);
        Log.Info($"Removed status tag '{id}'");
    }
}
