/*
 * Exposes GET and POST on /v2/preferences/office-addin, keeping add-in preferences as one desktop
 * setting reached over a named pipe. Each round trip sends "QUERY:" plus a JSON command naming
 * GetSettingQuery or SetSettingQuery with key OfficeAddinPreferences. A reply is an error when
 * prefixed "ERR:", may carry a "CONTENT:" prefix, and otherwise holds a JSON object whose "value"
 * string is itself the preferences JSON. GET returns that document or built-in defaults. POST
 * reads the current document, deep-merges the body into it, stamps it and writes it back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Web.Http;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.Models;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.HttpListener.HttpListener.V2
{
    /// <summary>
    /// V2 Preferences controller for managing Office Add-in preferences via IPC
    /// </summary>
    [RoutePrefix("v2/preferences")]
    public class PreferencesController : ApiController
    {
        /// <summary>
        /// One logger shared by all instances, named after the declaring type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Only the pipe name source is held. Each request builds its own NamedPipeClient from it
        /// rather than sharing one client across requests.
        /// </summary>
        private readonly IPipeNameProvider _pipeNameProvider;

        public PreferencesController(IPipeNameProvider pipeNameProvider)
        {
            _pipeNameProvider = pipeNameProvider;
        }

        /// <summary>
        /// Get Office Add-in preferences via IPC query
        /// GET /v2/preferences/office-addin
        /// </summary>
        [HttpGet]
        [Route("office-addin")]
        public IHttpActionResult GetOfficeAddinPreferences()
        {
            try
            {
                Log.Debug("GET request received for office-addin preferences");

                // Request preferences from desktop app via IPC
                var queryData = new { name = "GetSettingQuery", key = "OfficeAddinPreferences" };
                // Produces {"name":"GetSettingQuery","key":"OfficeAddinPreferences"}. The POST
                // handler sends the same text to read the current value before merging.
                var queryMessage = JsonSerializer.Serialize(queryData);
                Log.Debug($"Sending IPC query: QUERY:{queryMessage}");

                var client = new NamedPipeClient(_pipeNameProvider);

                string response;
                try
                {
                    // A transport failure is caught here and reported as CONNECTION /
                    // IPC_COMMUNICATION_FAILED instead of falling to the generic handler. A null
                    // reply also lands here, because the log line reads its Length.
                    response = client.PushMessage("QUERY:" + queryMessage);
                    Log.Debug($"IPC response received: {(response.Length > 200 ? response.Substring(0, 200) + "..." : response)}");
                }
                catch (Exception ipcEx)
                {
                    Log.Error("IPC communication failed during GET preferences", ipcEx);
                    var ipcErrorResponse = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new StandardError
                            {
                                Category = "CONNECTION",
                                Message = "Failed to communicate with desktop application. Ensure Lornetec Desktop is running.",
                                Details = new Dictionary<string, object>
                                {
                                    ["error"] = ipcEx.Message,
                                    ["errorType"] = "IPC_COMMUNICATION_FAILED"
                                }
                            }
                        }
                    };
                    return Content(HttpStatusCode.InternalServerError, ipcErrorResponse);
                }

                // Empty replies, ERR: replies and replies without content are all thrown as
                // InvalidOperationException, so the outer catch reports them as UNKNOWN with the
                // message in Details.
                if (string.IsNullOrEmpty(response))
                {
                    Log.Error("IPC returned empty response");
                    throw new InvalidOperationException("IPC returned empty response");
                }

                if (response.StartsWith("ERR:", StringComparison.Ordinal))
                {
                    // Strips the four-character "ERR:" prefix, so "ERR:not found" gives "not
                    // found".
                    var error = response.Substring(4);
                    Log.Error($"IPC query failed: {error}");
                    throw new InvalidOperationException($"Setting query failed: {error}");
                }

                // Handle CONTENT: prefix if present
                var content = response.StartsWith("CONTENT:", StringComparison.Ordinal)
                    ? response.Substring("CONTENT:".Length)
                    : response;

                // The CONTENT: prefix is optional, so a bare JSON reply is used as it is. A reply
                // of only "CONTENT:" or whitespace is rejected here.
                if (string.IsNullOrWhiteSpace(content))
                {
                    Log.Error("IPC response has no content after prefix");
                    throw new InvalidOperationException("IPC response has no content");
                }

                // Extract the JSON value field from the response
                Dictionary<string, JsonElement> responseDict;
                try
                {
                    // System.Text.Json parse errors are rewrapped as InvalidOperationException and
                    // so surface as UNKNOWN. The VALIDATION branch is reached only through
                    // Newtonsoft errors on the stored preferences.
                    responseDict = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(content);
                }
                catch (JsonException parseEx)
                {
                    Log.Error($"Failed to parse IPC response JSON. Content: {content}", parseEx);
                    throw new InvalidOperationException($"Failed to parse IPC response: {parseEx.Message}");
                }

                // A reply of literal JSON null deserializes to a null dictionary and is treated
                // like a missing key.
                if (responseDict == null || !responseDict.TryGetValue("value", out var valueElement))
                {
                    Log.Error("IPC response missing 'value' field");
                    throw new InvalidOperationException("IPC response missing 'value' field");
                }

                // The setting is double-encoded. A reply such as
                // {"value":"{\"version\":\"1.0.0\"}"} yields the inner text from GetString. A JSON
                // null value becomes "". A number or object value makes GetString throw
                // InvalidOperationException, which is reported as UNKNOWN.
                var preferencesJson = valueElement.GetString() ?? "";
                Log.Debug($"Retrieved preference value: {(preferencesJson.Length > 100 ? preferencesJson.Substring(0, 100) + "..." : preferencesJson)}");

                // Parse and return preferences, or return defaults if empty
                if (string.IsNullOrEmpty(preferencesJson))
                {
                    Log.Debug("No stored preferences found, returning defaults");
                    // Defaults are returned without being written back to the desktop.
                    // lastModified is the current UTC time in round-trip "o" format, with
                    // fractional seconds and a trailing Z.
                    var defaultPreferences = new
                    {
                        version = "1.0.0",
                        lastModified = DateTime.UtcNow.ToString("o"),
                        preferences = new
                        {
                            rectangleUniqueId = (string)null,
                            ignoredRectangles = new { }
                        }
                    };

                    return Ok(defaultPreferences);
                }

                JObject preferencesObj;
                try
                {
                    // Stored text that is not a JSON object, including a bare array, fails here.
                    // Rethrowing keeps the Newtonsoft exception type, so the outer handler answers
                    // with VALIDATION / INVALID_JSON.
                    preferencesObj = JObject.Parse(preferencesJson);
                    Log.Debug("Successfully parsed stored preferences");
                }
                catch (Newtonsoft.Json.JsonException parseEx)
                {
                    Log.Error($"Stored preferences contain invalid JSON. Content: {preferencesJson}", parseEx);
                    throw;
                }

                return Ok(preferencesObj);
            }
            catch (Newtonsoft.Json.JsonException jsonEx)
            {
                // Catches Newtonsoft errors only. System.Text.Json errors never arrive here
                // because they were rewrapped above.
                Log.Error("JSON parsing error in GET preferences", jsonEx);
                var jsonErrorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "VALIDATION",
                            Message = "Failed to parse stored preferences. The stored data may be corrupted.",
                            Details = new Dictionary<string, object>
                            {
                                ["error"] = jsonEx.Message,
                                ["errorType"] = "INVALID_JSON"
                            }
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, jsonErrorResponse);
            }
            catch (Exception ex)
            {
                // Covers every other failure. It puts the exception's type name in Details, so
                // protocol errors show as InvalidOperationException.
                Log.Error("Unexpected error in GET preferences", ex);
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "Failed to load preferences",
                            Details = new Dictionary<string, object>
                            {
                                ["error"] = ex.Message,
                                ["errorType"] = ex.GetType().Name
                            }
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, errorResponse);
            }
        }

        /// <summary>
        /// Save Office Add-in preferences via IPC (merges with existing preferences)
        /// POST /v2/preferences/office-addin
        /// </summary>
        [HttpPost]
        [Route("office-addin")]
        public IHttpActionResult SaveOfficeAddinPreferences([FromBody] JObject newPreferences)
        {
            try
            {
                Log.Debug("POST request received for office-addin preferences");

                // A missing body binds as null. This is the only path in the controller that
                // returns 400.
                if (newPreferences == null)
                {
                    Log.Error("Request body is null");
                    var nullErrorResponse = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new StandardError
                            {
                                Category = "VALIDATION",
                                Message = "Request body cannot be null"
                            }
                        }
                    };
                    return Content(HttpStatusCode.BadRequest, nullErrorResponse);
                }

                // Logs at most the first 200 characters of the compact body, always followed by
                // "...".
                Log.Debug($"Received preferences to save: {newPreferences.ToString(Newtonsoft.Json.Formatting.None).Substring(0, Math.Min(200, newPreferences.ToString(Newtonsoft.Json.Formatting.None).Length))}...");

                // One client instance serves both the read and the write below.
                var client = new NamedPipeClient(_pipeNameProvider);

                // First, get existing preferences to merge with
                Log.Debug("Fetching existing preferences for merge...");
                var existingQueryData = new { name = "GetSettingQuery", key = "OfficeAddinPreferences" };
                var existingQueryMessage = JsonSerializer.Serialize(existingQueryData);

                string existingResponse;
                try
                {
                    // Uses the same CONNECTION mapping as GET, with operation GET_EXISTING to show
                    // which round trip failed.
                    existingResponse = client.PushMessage("QUERY:" + existingQueryMessage);
                }
                catch (Exception ipcEx)
                {
                    Log.Error("IPC communication failed during GET in POST operation", ipcEx);
                    var ipcErrorResponse = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new StandardError
                            {
                                Category = "CONNECTION",
                                Message = "Failed to communicate with desktop application. Ensure Lornetec Desktop is running.",
                                Details = new Dictionary<string, object>
                                {
                                    ["error"] = ipcEx.Message,
                                    ["errorType"] = "IPC_COMMUNICATION_FAILED",
                                    ["operation"] = "GET_EXISTING"
                                }
                            }
                        }
                    };
                    return Content(HttpStatusCode.InternalServerError, ipcErrorResponse);
                }

                // The read reply is checked exactly as in GET, and any problem aborts before
                // anything is written.
                if (string.IsNullOrEmpty(existingResponse))
                {
                    Log.Error("IPC returned empty response during GET in POST operation");
                    throw new InvalidOperationException("IPC returned empty response during GET");
                }

                if (existingResponse.StartsWith("ERR:", StringComparison.Ordinal))
                {
                    var error = existingResponse.Substring(4);
                    Log.Error($"Get setting query failed: {error}");
                    throw new InvalidOperationException($"Get setting query failed: {error}");
                }

                var existingContent = existingResponse.StartsWith("CONTENT:", StringComparison.Ordinal)
                    ? existingResponse.Substring("CONTENT:".Length)
                    : existingResponse;

                if (string.IsNullOrWhiteSpace(existingContent))
                {
                    Log.Error("IPC GET response has no content after prefix");
                    throw new InvalidOperationException("IPC GET response has no content");
                }

                Dictionary<string, JsonElement> existingDict;
                try
                {
                    existingDict = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(existingContent);
                }
                catch (JsonException parseEx)
                {
                    Log.Error("Failed to parse IPC GET response JSON in POST operation", parseEx);
                    throw new InvalidOperationException($"Failed to parse IPC GET response: {parseEx.Message}");
                }

                if (existingDict == null || !existingDict.TryGetValue("value", out var valueElement))
                {
                    Log.Error("IPC GET response missing 'value' field");
                    throw new InvalidOperationException("IPC GET response missing 'value' field");
                }

                var existingJson = valueElement.GetString() ?? "";
                Log.Debug($"Retrieved existing preferences: {(existingJson.Length > 100 ? existingJson.Substring(0, 100) + "..." : existingJson)}");

                JObject existingPreferences;
                // An empty or null stored value starts from an empty object. Unlike GET,
                // unreadable stored JSON is only warned about and discarded, so this save replaces
                // it.
                if (string.IsNullOrEmpty(existingJson))
                {
                    Log.Debug("No existing preferences, starting fresh");
                    existingPreferences = new JObject();
                }
                else
                {
                    try
                    {
                        existingPreferences = JObject.Parse(existingJson);
                        Log.Debug("Successfully parsed existing preferences");
                    }
                    catch (Newtonsoft.Json.JsonException parseEx)
                    {
                        Log.Warn($"Existing preferences corrupted, starting fresh: {parseEx.Message}");
                        existingPreferences = new JObject();
                    }
                }

                // Merge new preferences with existing ones
                Log.Debug("Merging new preferences with existing...");
                try
                {
                    // Deep-merges into the stored object: nested objects combine key by key,
                    // arrays from the body replace stored arrays whole, and explicit nulls are
                    // written. For example, stored {"preferences":{"a":1,"b":[1,2]}} merged with
                    // {"preferences":{"b":[3],"c":null}} gives
                    // {"preferences":{"a":1,"b":[3],"c":null}}.
                    existingPreferences.Merge(newPreferences, new Newtonsoft.Json.Linq.JsonMergeSettings
                    {
                        MergeArrayHandling = Newtonsoft.Json.Linq.MergeArrayHandling.Replace,
                        MergeNullValueHandling = Newtonsoft.Json.Linq.MergeNullValueHandling.Merge
                    });
                    Log.Debug("Merge completed successfully");
                }
                catch (Exception mergeEx)
                {
                    // Any merge exception is rewrapped and ends in the generic UNKNOWN response,
                    // so nothing is saved.
                    Log.Error("Failed to merge preferences", mergeEx);
                    throw new InvalidOperationException($"Failed to merge preferences: {mergeEx.Message}");
                }

                // Update timestamp and ensure version is present
                existingPreferences["lastModified"] = DateTime.UtcNow.ToString("o");
                // lastModified always overwrites any client value. version is added only when the
                // key is absent, so a version sent in the body or already stored is kept.
                if (existingPreferences["version"] == null)
                {
                    existingPreferences["version"] = "1.0.0";
                }

                // The compact text becomes the string value of SetSettingQuery. JsonSerializer
                // then escapes it, giving the same double encoding that GET unwraps.
                var mergedJson = existingPreferences.ToString(Newtonsoft.Json.Formatting.None);
                Log.Debug($"Saving merged preferences: {(mergedJson.Length > 100 ? mergedJson.Substring(0, 100) + "..." : mergedJson)}");

                // Now save the merged preferences
                var saveQueryData = new
                {
                    name = "SetSettingQuery",
                    key = "OfficeAddinPreferences",
                    value = mergedJson
                };
                var saveQueryMessage = JsonSerializer.Serialize(saveQueryData);

                string saveResponse;
                try
                {
                    // A transport failure on the write is reported with operation SET_VALUE and a
                    // save-specific message.
                    saveResponse = client.PushMessage("QUERY:" + saveQueryMessage);
                }
                catch (Exception ipcEx)
                {
                    Log.Error("IPC communication failed during SET", ipcEx);
                    var ipcErrorResponse = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new StandardError
                            {
                                Category = "CONNECTION",
                                Message = "Failed to save preferences to desktop application. Ensure Lornetec Desktop is running.",
                                Details = new Dictionary<string, object>
                                {
                                    ["error"] = ipcEx.Message,
                                    ["errorType"] = "IPC_COMMUNICATION_FAILED",
                                    ["operation"] = "SET_VALUE"
                                }
                            }
                        }
                    };
                    return Content(HttpStatusCode.InternalServerError, ipcErrorResponse);
                }

                if (string.IsNullOrEmpty(saveResponse))
                {
                    Log.Error("IPC returned empty response during SET");
                    throw new InvalidOperationException("IPC returned empty response during SET");
                }

                // Any non-empty reply that does not start with ERR: counts as success, and its
                // content is not inspected.
                if (saveResponse.StartsWith("ERR:", StringComparison.Ordinal))
                {
                    var error = saveResponse.Substring(4);
                    Log.Error($"Set setting query failed: {error}");
                    throw new InvalidOperationException($"Set setting query failed: {error}");
                }

                Log.Debug("Preferences saved successfully");
                // The merged document is not echoed back; a client must call GET to see it.
                return Ok(new
                {
                    success = true,
                    message = "Preferences saved successfully"
                });
            }
            catch (Exception ex)
            {
                // Wrapped protocol, parse and merge errors all end here as UNKNOWN, with the
                // exception type in Details. Unlike GET, there is no separate VALIDATION branch.
                Log.Error("Unexpected error in POST preferences", ex);
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "Failed to save preferences",
                            Details = new Dictionary<string, object>
                            {
                                ["error"] = ex.Message,
                                ["errorType"] = ex.GetType().Name
                            }
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, errorResponse);
            }
        }
    }
}
