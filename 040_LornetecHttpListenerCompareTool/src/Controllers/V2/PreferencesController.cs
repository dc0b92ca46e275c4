/*
 * Stores and serves the Office add-in preferences document as one JSON string held by the desktop
 * application, reached through named-pipe messages prefixed with QUERY:. The GET route fetches the
 * stored string, unwraps the reply and hands it to OfficeAddinPreferencesContent, which returns it
 * or a default document when nothing is stored. The POST route validates the body, reads the
 * stored document, deep-merges the body into it, stamps lastModified and writes the result back
 * with a SetSettingCommand. Both routes parse with the strict helper so date-like strings survive
 * unchanged, and every failure ends as a StandardErrorResponse with status 400 or 500.
 */
using System;

using System.Collections.Generic;

using System.IO;

using System.Net;

using System.Text.Json;

using Microsoft.AspNetCore.Mvc;

using Newtonsoft.Json;

using Newtonsoft.Json.Linq;

using Lornetec.CompareTool.Ipc.NamedPipe;

using Lornetec.HttpListener.CompareTool.Models;

using log4net;

namespace Lornetec.HttpListener.CompareTool.Controllers.V2
{
    [Route("v2/preferences")]
    [ApiController]
    public class PreferencesController : ControllerBase
    {
        /// <summary>
        /// Shared by all instances; every step of both routes logs here, including truncated
        /// payloads at debug level.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(PreferencesController));
        /// <summary>
        /// Each request builds its own NamedPipeClient from this provider; the POST route reuses
        /// one client for both its read and its write.
        /// </summary>
        private readonly IPipeNameProvider _pipeNameProvider;

        public PreferencesController(IPipeNameProvider pipeNameProvider)
        {
            _pipeNameProvider = pipeNameProvider;
        }

        /// <summary>
        /// Strict JSON parse without date conversion; rejects any content after the object.
        /// </summary>
        private static JObject ParseWithoutDateTimeConversion(string json)
        {
            // With DateParseHandling.None, ISO-looking strings such as lastModified stay plain
            // strings; otherwise they would become DateTime values and could be re-serialized in
            // another format after a round trip.
            using var reader = new JsonTextReader(new StringReader(json))
            {
                DateParseHandling = DateParseHandling.None
            };
            // JObject.Load rejects a root that is not an object, so an array or a bare number
            // fails here with a JsonReaderException.
            var result = JObject.Load(reader);
            // Read returns true if any token follows the closing brace, e.g. "{}{}" or "{} 1", and
            // that input is treated as malformed instead of the tail being ignored.
            if (reader.Read())
            {
                throw new JsonReaderException("Additional content found after the preferences object.");
            }

            return result;
        }

        /// <summary>
        /// GET /v2/preferences/office-addin — either empty defaults or stored JSON.
        /// </summary>
        public static ContentResult OfficeAddinPreferencesContent(string? storedJson)
        {
            JObject defaultPrefs;
            // Null and empty strings both fall through to the defaults; whitespace alone does not,
            // and fails in the parser instead.
            if (!string.IsNullOrEmpty(storedJson))
            {
                // Stored text is parsed and re-serialized rather than passed through, so malformed
                // data throws a Newtonsoft JsonException to the caller and valid data comes back
                // compact.
                defaultPrefs = ParseWithoutDateTimeConversion(storedJson);
            }
            else
            {
                // The defaults carry a fresh timestamp on each call and a profile whose
                // selectedProfileName is JSON null, so clients see the key present but unset.
                defaultPrefs = new JObject
                {
                    ["version"] = "1.0.0",
                    ["lastModified"] = DateTime.UtcNow.ToString("o"),
                    ["preferences"] = new JObject
                    {
                        ["profile"] = new JObject { ["selectedProfileName"] = null! },
                        ["export"] = new JObject()
                    }
                };
            }

            // A ContentResult writes the compact JSON text unchanged, with an application/json
            // type and status 200.
            return new ContentResult
            {
                Content = defaultPrefs.ToString(Formatting.None),
                ContentType = "application/json",
                StatusCode = (int)System.Net.HttpStatusCode.OK
            };
        }

        [HttpGet("office-addin")]
        public IActionResult GetOfficeAddinPreferences()
        {
            try
            {
                log.Debug("GET request received for office-addin preferences");

                // Create IPC query
                var query = new
                {
                    type = "GetSettingQuery",
                    filter = "OfficeAddinPreferences"
                };

                // The request is a small JSON object sent as text after a QUERY: prefix; the
                // checks below accept replies that start with ERR:, start with CONTENT:, or carry
                // bare JSON.
                string queryJson = System.Text.Json.JsonSerializer.Serialize(query);
                log.Debug($"Sending IPC query: QUERY:{queryJson}");

                // Connect to desktop application via IPC
                var namedPipeClient = new NamedPipeClient(_pipeNameProvider, NamedPipeServerConstants.Instance);
                
                string response;
                try
                {
                    response = namedPipeClient.PushMessage($"QUERY:{queryJson}");
                    // Only the first 200 characters are logged, followed by an ellipsis, which
                    // keeps large stored documents out of the debug log.
                    log.Debug($"IPC response received: {(response.Length > 200 ? response.Substring(0, 200) + "..." : response)}");
                }
                catch (Exception ipcEx)
                {
                    log.Error("IPC communication failed during GET preferences", ipcEx);
                    var errorResponse = new StandardErrorResponse
                    {
                        Errors = new System.Collections.Generic.List<StandardError>
                        {
                            new StandardError
                            {
                                Category = "CONNECTION",
                                Message = "Failed to communicate with desktop application. Ensure Lornetec Desktop is running.",
                                Details = new System.Collections.Generic.Dictionary<string, object>
                                {
                                    { "error", ipcEx.Message },
                                    { "errorType", "IPC_COMMUNICATION_FAILED" }
                                }
                            }
                        }
                    };
                    // Transport failures are reported here as CONNECTION, with the exception
                    // message in Details; they never reach the outer handlers.
                    return StatusCode(500, errorResponse);
                }

                // This and the following InvalidOperationExceptions are caught by the final catch
                // below and become a 500 with category UNKNOWN and the message in Details.
                if (string.IsNullOrEmpty(response))
                {
                    log.Error("IPC returned empty response");
                    throw new InvalidOperationException("IPC returned empty response");
                }

                if (response.StartsWith("ERR:", StringComparison.Ordinal))
                {
                    // Substring(4) drops exactly the "ERR:" prefix, e.g. "ERR:not found" yields
                    // "not found".
                    string errorMessage = response.Substring(4);
                    log.Error($"IPC query failed: {errorMessage}");
                    throw new InvalidOperationException($"Setting query failed: {errorMessage}");
                }

                // Handle CONTENT: responses
                string jsonPayload = response.StartsWith("CONTENT:", StringComparison.Ordinal) 
                    ? response.Substring("CONTENT:".Length) 
                    : response;

                // A reply of just "CONTENT:" or "CONTENT:   " leaves no payload and is rejected
                // here, before deserialization.
                if (string.IsNullOrWhiteSpace(jsonPayload))
                {
                    log.Error("IPC response has no content after prefix");
                    throw new InvalidOperationException("IPC response has no content");
                }

                // Deserialize the value
                Dictionary<string, JsonElement> parsed;
                try
                {
                    // The reply must be a JSON object; the literal null deserializes to a null
                    // dictionary, which the next check catches despite the null-forgiving
                    // operator.
                    parsed = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(jsonPayload)!;
                }
                catch (System.Text.Json.JsonException jsonEx)
                {
                    log.Error($"Failed to parse IPC response JSON. Content: {jsonPayload}", jsonEx);
                    throw new InvalidOperationException($"Failed to parse IPC response: {jsonEx.Message}");
                }
                
                // Only the "value" property is read; any other fields in the reply are ignored.
                if (parsed == null || !parsed.TryGetValue("value", out var valueElement))
                {
                    log.Error("IPC response missing 'value' field");
                    throw new InvalidOperationException("IPC response missing 'value' field");
                }

                // GetString yields null for a JSON null, which is mapped to empty so that the
                // defaults are returned. A non-string value such as a number makes GetString throw
                // an InvalidOperationException, which ends in the generic 500.
                string preferencesJson = valueElement.GetString() ?? "";

                log.Debug($"Retrieved preference value: {(preferencesJson.Length > 100 ? preferencesJson.Substring(0, 100) + "..." : preferencesJson)}");

                // Handle empty or missing preferences by returning defaults
                try
                {
                    // Empty text gives the default document; otherwise the stored JSON must be a
                    // single object with nothing after it.
                    return OfficeAddinPreferencesContent(preferencesJson);
                }
                catch (Newtonsoft.Json.JsonException parseEx)
                {
                    log.Error($"Stored preferences contain invalid JSON. Content: {preferencesJson}", parseEx);
                    // Rethrown so the outer Newtonsoft catch answers with category VALIDATION and
                    // errorType INVALID_JSON instead of UNKNOWN.
                    throw;
                }
            }
            catch (Newtonsoft.Json.JsonException jsonEx)
            {
                // Only parse errors from the stored document reach this handler; System.Text.Json
                // failures were already rewrapped as InvalidOperationException.
                log.Error("JSON parsing error in GET preferences", jsonEx);
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new System.Collections.Generic.List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "VALIDATION",
                            Message = "Failed to parse stored preferences. The stored data may be corrupted.",
                            Details = new System.Collections.Generic.Dictionary<string, object>
                            {
                                { "error", jsonEx.Message },
                                { "errorType", "INVALID_JSON" }
                            }
                        }
                    }
                };
                return StatusCode(500, errorResponse);
            }
            catch (Exception ex)
            {
                // Everything else, including the rewrapped reply errors above, lands here with the
                // exception type name in Details.
                log.Error("Unexpected error in GET preferences", ex);
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new System.Collections.Generic.List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "Failed to load preferences",
                            Details = new System.Collections.Generic.Dictionary<string, object>
                            {
                                { "error", ex.Message },
                                { "errorType", ex.GetType().Name }
                            }
                        }
                    }
                };
                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// Accepts any JSON object and stores it merged into the existing document, so a client can
        /// send only the keys it changes. Non-object bodies return 400 before any IPC traffic.
        /// </summary>
        [HttpPost("office-addin")]
        public IActionResult SaveOfficeAddinPreferences([FromBody] JsonElement? body)
        {
            try
            {
                log.Debug("POST request received for office-addin preferences");

                // Validate body is not null
                if (body == null)
                {
                    log.Error("Request body is null or empty");
                    var errorResponse = new StandardErrorResponse
                    {
                        Errors = new System.Collections.Generic.List<StandardError>
                        {
                            new StandardError
                            {
                                Category = "VALIDATION",
                                Message = "Request body cannot be null"
                            }
                        }
                    };
                    return BadRequest(errorResponse);
                }

                // Convert JsonElement to proper format
                var bodyElement = body.Value;
                // A JsonElement can still hold a JSON null or an undefined value even when the
                // nullable wrapper has a value, so both kinds are rejected the same way as a
                // missing body.
                if (bodyElement.ValueKind == JsonValueKind.Null || bodyElement.ValueKind == JsonValueKind.Undefined)
                {
                    log.Error("Request body has no content");
                    return BadRequest(new StandardErrorResponse
                    {
                        Errors = new System.Collections.Generic.List<StandardError>
                        {
                            new StandardError { Category = "VALIDATION", Message = "Request body cannot be null" }
                        }
                    });
                }

                JObject newPreferencesJson;
                try
                {
                    // The body is re-read through Newtonsoft from its raw text; an array, string
                    // or number root fails JObject.Load and returns 400 with a fixed message.
                    newPreferencesJson = ParseWithoutDateTimeConversion(bodyElement.GetRawText());
                }
                catch (Newtonsoft.Json.JsonException jsonEx)
                {
                    log.Error($"Invalid JSON in preferences body: {jsonEx.Message}");
                    var errorResponse = new StandardErrorResponse
                    {
                        Errors = new System.Collections.Generic.List<StandardError>
                        {
                            new StandardError
                            {
                                Category = "VALIDATION",
                                Message = "Request body must be valid JSON"
                            }
                        }
                    };
                    return BadRequest(errorResponse);
                }

                // Logs at most 200 characters of the compact body; the trailing ellipsis is
                // appended even when nothing was cut.
                log.Debug($"Received preferences to save: {newPreferencesJson.ToString(Formatting.None).Substring(0, Math.Min(200, newPreferencesJson.ToString(Formatting.None).Length))}...");

                // Create IPC client
                var namedPipeClient = new NamedPipeClient(_pipeNameProvider, NamedPipeServerConstants.Instance);

                // Step 1: Read existing preferences
                log.Debug("Fetching existing preferences for merge...");
                // This is a read-modify-write: the stored document is fetched with the same query
                // as the GET route, so keys absent from the body keep their stored values.
                var getQuery = new
                {
                    type = "GetSettingQuery",
                    filter = "OfficeAddinPreferences"
                };
                string getQueryJson = System.Text.Json.JsonSerializer.Serialize(getQuery);

                string getResponse;
                try
                {
                    getResponse = namedPipeClient.PushMessage($"QUERY:{getQueryJson}");
                }
                catch (Exception ipcEx)
                {
                    log.Error("IPC communication failed during GET in POST operation", ipcEx);
                    var errorResponse = new StandardErrorResponse
                    {
                        Errors = new System.Collections.Generic.List<StandardError>
                        {
                            new StandardError
                            {
                                Category = "CONNECTION",
                                Message = "Failed to communicate with desktop application. Ensure Lornetec Desktop is running.",
                                Details = new System.Collections.Generic.Dictionary<string, object>
                                {
                                    { "error", ipcEx.Message },
                                    { "errorType", "IPC_COMMUNICATION_FAILED" },
                                    { "operation", "GET_EXISTING" }
                                }
                            }
                        }
                    };
                    // The operation GET_EXISTING in Details tells callers that the failure
                    // happened before anything was written.
                    return StatusCode(500, errorResponse);
                }

                if (string.IsNullOrEmpty(getResponse))
                {
                    log.Error("IPC returned empty response during GET in POST operation");
                    // From here on, reply errors throw and fall to the single outer catch, so they
                    // return 500 UNKNOWN; unlike GET, this route has no separate VALIDATION
                    // handler.
                    throw new InvalidOperationException("IPC returned empty response during GET");
                }

                if (getResponse.StartsWith("ERR:", StringComparison.Ordinal))
                {
                    string errorMessage = getResponse.Substring(4);
                    log.Error($"Get setting query failed: {errorMessage}");
                    throw new InvalidOperationException($"Get setting query failed: {errorMessage}");
                }

                // Handle CONTENT: responses
                string getJsonPayload = getResponse.StartsWith("CONTENT:", StringComparison.Ordinal) 
                    ? getResponse.Substring("CONTENT:".Length) 
                    : getResponse;

                if (string.IsNullOrWhiteSpace(getJsonPayload))
                {
                    log.Error("IPC GET response has no content after prefix");
                    throw new InvalidOperationException("IPC GET response has no content");
                }

                Dictionary<string, JsonElement> getResult;
                try
                {
                    // Same reply unwrapping as GET: the CONTENT: prefix has been removed, and the
                    // payload must be an object holding a "value" field.
                    getResult = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(getJsonPayload)!;
                }
                catch (System.Text.Json.JsonException jsonEx)
                {
                    log.Error("Failed to parse IPC GET response JSON in POST operation", jsonEx);
                    throw new InvalidOperationException($"Failed to parse IPC GET response: {jsonEx.Message}");
                }
                
                if (getResult == null || !getResult.TryGetValue("value", out var getValueElement))
                {
                    log.Error("IPC GET response missing 'value' field");
                    throw new InvalidOperationException("IPC GET response missing 'value' field");
                }

                // An empty or JSON-null value means nothing has been stored yet.
                string existingPreferencesJson = getValueElement.GetString() ?? "";

                log.Debug($"Retrieved existing preferences: {(existingPreferencesJson.Length > 100 ? existingPreferencesJson.Substring(0, 100) + "..." : existingPreferencesJson)}");

                // Step 2: Parse existing preferences or create defaults
                JObject mergedPreferences;
                if (string.IsNullOrEmpty(existingPreferencesJson))
                {
                    log.Debug("No existing preferences, starting fresh");
                    // Starts from an empty object rather than the GET defaults, so a first save
                    // stores only what the body contains plus the metadata added below.
                    mergedPreferences = new JObject();
                }
                else
                {
                    try
                    {
                        mergedPreferences = ParseWithoutDateTimeConversion(existingPreferencesJson);
                        log.Debug("Successfully parsed existing preferences");
                    }
                    catch (Newtonsoft.Json.JsonException existingJsonEx)
                    {
                        // A stored document that fails the strict parse is discarded with only a
                        // warning; the merge then rebuilds from the body alone, and the old text
                        // is overwritten on save.
                        log.Warn($"Existing preferences corrupted, starting fresh: {existingJsonEx.Message}");
                        mergedPreferences = new JObject();
                    }
                }

                // Step 3: Merge new preferences with existing
                log.Debug("Merging new preferences with existing...");

                // Use JObject.Merge to combine preferences properly
                // This merges nested objects/arrays but replaces primitives
                // Null values explicitly clear existing settings
                try
                {
                    // Example: stored
                    // {"preferences":{"profile":{"selectedProfileName":"A"},"export":{"x":1}}}
                    // merged with body {"preferences":{"profile":{"selectedProfileName":"B"}}}
                    // gives selectedProfileName "B" with export kept. An array in the body
                    // replaces the stored array whole, and a JSON null sets the stored property to
                    // null rather than removing the key.
                    mergedPreferences.Merge(newPreferencesJson, new JsonMergeSettings
                    {
                        MergeArrayHandling = MergeArrayHandling.Replace,
                        MergeNullValueHandling = MergeNullValueHandling.Merge
                    });
                    log.Debug("Merge completed successfully");
                }
                catch (Exception mergeEx)
                {
                    log.Error("Failed to merge preferences", mergeEx);
                    // Rewrapped so that the outer catch reports it as UNKNOWN with the merge
                    // message.
                    throw new InvalidOperationException($"Failed to merge preferences: {mergeEx.Message}");
                }

                // Update metadata
                mergedPreferences["lastModified"] = DateTime.UtcNow.ToString("o");
                // lastModified is always overwritten with the server's UTC time in round-trip
                // format, even if the body supplied one; version is only filled in when the key is
                // missing, so a client-sent version is kept.
                if (mergedPreferences["version"] == null)
                {
                    mergedPreferences["version"] = "1.0.0";
                }

                // Serialized compactly because the whole document travels as one string field
                // inside the pipe command.
                string preferencesJsonString = mergedPreferences.ToString(Formatting.None);

                log.Debug($"Saving merged preferences: {(preferencesJsonString.Length > 100 ? preferencesJsonString.Substring(0, 100) + "..." : preferencesJsonString)}");

                // Step 4: Save merged preferences back to settings
                var setQuery = new
                {
                    type = "SetSettingCommand",
                    filter = "OfficeAddinPreferences",
                    newValue = preferencesJsonString
                };
                // The write reuses the QUERY: prefix but names SetSettingCommand and carries the
                // full merged document in newValue, replacing the stored string entirely.
                string setQueryJson = System.Text.Json.JsonSerializer.Serialize(setQuery);

                string setResponse;
                try
                {
                    setResponse = namedPipeClient.PushMessage($"QUERY:{setQueryJson}");
                }
                catch (Exception ipcEx)
                {
                    log.Error("IPC communication failed during SET", ipcEx);
                    var errorResponse = new StandardErrorResponse
                    {
                        Errors = new System.Collections.Generic.List<StandardError>
                        {
                            new StandardError
                            {
                                Category = "CONNECTION",
                                Message = "Failed to save preferences to desktop application. Ensure Lornetec Desktop is running.",
                                Details = new System.Collections.Generic.Dictionary<string, object>
                                {
                                    { "error", ipcEx.Message },
                                    { "errorType", "IPC_COMMUNICATION_FAILED" },
                                    { "operation", "SET_VALUE" }
                                }
                            }
                        }
                    };
                    // The operation SET_VALUE distinguishes a failed write from a failed read.
                    return StatusCode(500, errorResponse);
                }

                if (string.IsNullOrEmpty(setResponse))
                {
                    log.Error("IPC returned empty response during SET");
                    throw new InvalidOperationException("IPC returned empty response during SET");
                }

                // Only an empty or ERR: reply counts as failure; any other reply text is taken as
                // success and is not inspected.
                if (setResponse.StartsWith("ERR:", StringComparison.Ordinal))
                {
                    string errorMessage = setResponse.Substring(4);
                    log.Error($"Set setting query failed: {errorMessage}");
                    throw new InvalidOperationException($"Set setting query failed: {errorMessage}");
                }

                log.Debug("Preferences saved successfully");
                return Ok(new { success = true, message = "Preferences saved successfully" });
            }
            catch (Exception ex)
            {
                // Catches the rewrapped reply, parse and merge errors from the steps above and
                // returns 500 UNKNOWN with the exception type name.
                log.Error("Unexpected error in POST preferences", ex);
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new System.Collections.Generic.List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "Failed to save preferences",
                            Details = new System.Collections.Generic.Dictionary<string, object>
                            {
                                { "error", ex.Message },
                                { "errorType", ex.GetType().Name }
                            }
                        }
                    }
                };
                return StatusCode(500, errorResponse);
            }
        }
    }
}
