using System;
using System.Linq;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Microsoft.Win32;

namespace Lornetec.Settings
{
  /// <summary>
  /// Provides a convenience API for interacting with the Windows Registry I/O on <see cref="RegistryKey"/> values
  /// in familiar C# types.
  ///
  /// For more information on Registry I/O, check:
  /// https://docs.microsoft.com/en-us/dotnet/api/microsoft.win32.registry
  /// </summary>
  public static class RegistryUtils
  {
    /// <summary>
    /// Gets a nullable boolean from a Registry value.
    /// </summary>
    public static bool? GetRegistryBool(this RegistryKey hive, string keyNamespace, string key)
    {
      // Every failure, including a null hive, is wrapped in LornetecRegistryIoException with the
      // full path in the message.
      try
      {
        using (var subkey = hive.OpenSubKey(keyNamespace ?? "", false))
        {
          // Null is the same as protected registry null values.
          var value = subkey?.GetValue(key);
          // A DWORD 1 gives true and any other integer gives false. For REG_BINARY the first byte
          // decides, so 00 gives false and 05 gives true. An empty byte array, a string or another
          // type gives null.
          switch (value)
          {
            case null:
              return default(bool?);
            case byte[] bytes when bytes.Length > 0:
              return bytes[0] != 0;
            default:
              {
                if (value is int registryInteger)
                {
                  return registryInteger == 1;
                }

                return default(bool?);
              }
          }
        }
      }
      catch (Exception ex)
      {
        throw new LornetecRegistryIoException($"Unable to read boolean from registry key '{hive}\\{keyNamespace}\\{key}", ex);
      }
    }

    public static void SetRegistryBool(this RegistryKey hive, string keyNamespace, string key, bool value)
    {
      try
      {
        // CreateSubKey creates missing intermediate keys, so writing needs no earlier setup. The
        // write fails under a read-only policy hive.
        using (var subKey = hive.CreateSubKey(keyNamespace ?? ""))
        {
          Assert.That(subKey != null, "subKey != null");
          // Booleans are stored as DWORD 1 or 0, which GetRegistryBool reads back.
          subKey.SetValue(key, value ? 1 : 0, RegistryValueKind.DWord);
        }
      }
      catch (Exception ex)
      {
        throw new LornetecRegistryIoException($"Unable to write boolean to registry key '{hive}\\{keyNamespace}\\{key}", ex);
      }
    }

    /// <summary>
    /// Gets a nullable integer from a Registry value.
    /// </summary>
    public static int? GetRegistryInt(this RegistryKey hive, string keyNamespace, string key)
    {
      try
      {
        using (var subkey = hive.OpenSubKey(keyNamespace ?? "", false))
        {
          // Null is the same as protected registry null values.
          return subkey?.GetValue(key) as int?;
        }
      }
      catch (Exception ex)
      {
        throw new LornetecRegistryIoException($"Unable to read integer from registry key '{hive}\\{keyNamespace}\\{key}", ex);
      }
    }

    public static void SetRegistryInt(this RegistryKey hive, string keyNamespace, string key, int value)
    {
      try
      {
        using (var subKey = hive.CreateSubKey(keyNamespace ?? ""))
        {
          Assert.That(subKey != null, "subKey != null");
          subKey.SetValue(key, value, RegistryValueKind.DWord);
        }
      }
      catch (Exception ex)
      {
        throw new LornetecRegistryIoException($"Unable to write integer to registry key '{hive}\\{keyNamespace}\\{key}", ex);
      }
    }

    public static string GetRegistryString(this RegistryKey hive, string keyNamespace, string key)
    {
      try
      {
        using (var subkey = hive.OpenSubKey(keyNamespace ?? "", false))
        {
          // Null is the same as protected registry null values.
          return subkey?.GetValue(key) as string;
        }
      }
      catch (Exception ex)
      {
        throw new LornetecRegistryIoException($"Unable to read string from registry key '{hive}\\{keyNamespace}\\{key}", ex);
      }
    }

    public static void SetRegistryString(this RegistryKey hive, string keyNamespace, string key, string value)
    {
      try
      {
        using (var subKey = hive.CreateSubKey(keyNamespace ?? ""))
        {
          Assert.That(subKey != null, "subKey != null");
          subKey.SetValue(key, value, RegistryValueKind.String);
        }
      }
      catch (Exception ex)
      {
        throw new LornetecRegistryIoException($"Unable to write string to registry key '{hive}\\{keyNamespace}\\{key}", ex);
      }
    }

    public static void DeleteRegistryKey(this RegistryKey hive, string keyNamespace, string key)
    {
      try
      {
        // Opening for write throws on read-only hives. A missing subkey is skipped, and
        // throwOnMissingValue false makes deleting an absent value a no-op.
        using (var subkey = hive.OpenSubKey(keyNamespace ?? "", true))
        {
          subkey?.DeleteValue(key, false);
        }
      }
      catch (Exception ex)
      {
        throw new LornetecRegistryIoException($"Unable to delete registry key '{hive}\\{keyNamespace}\\{key}", ex);
      }
    }

    /// <summary>
    /// Deletes the registry key and all subkeys recursively.
    /// </summary>
    public static void DeleteRegistrySubKeyTree(this RegistryKey hive, string keyNamespace)
    {
      try
      {
        // With throwOnMissingSubKey false, a missing tree is not an error.
        hive.DeleteSubKeyTree(keyNamespace ?? "", false);
      }
      catch (Exception ex)
      {
        throw new LornetecRegistryIoException($"Unable to delete registry subkey tree '{hive}\\{keyNamespace}", ex);
      }
    }

    /// <summary>
    /// Returns true if the given key is read-only (i.e. if the key is part of an ADMX policy).
    /// </summary>
    public static bool IsRegistryKeyReadOnly(this RegistryKey key)
    {
      // [HKLM | HKCU]\Software\Policies\Lornetec is a convention for ADMX policies.
      return key == null
      || key.Name != null && key.Name.ContainsIgnoringCase("policies");
    }
  }
}
