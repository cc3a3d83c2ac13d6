/*
 * Replaces the engine's PlayerPrefs storage with three in-memory dictionaries, one each for ints,
 * floats and strings, backed by a text file under the game root. Init must run first. It loads the
 * file, or, when the file is missing, imports existing values from the registry and writes the
 * file. Harmony prefixes on each PlayerPrefs getter, setter, delete and Save return false, so the
 * engine's own methods are skipped and every call works on the dictionaries. Changes set _dirty,
 * and the file is rewritten only by Save or Flush while that flag is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BepInEx;
using HarmonyLib;
using Microsoft.Win32;
using UnityEngine;

namespace QuZhongJianAccessibility.Patches
{
    [HarmonyPatch]
    public static class PlayerPrefsPatch
    {
        /// <summary>
        /// A key can sit in more than one dictionary at once, for example after SetInt and then
        /// SetString with the same name. Each typed getter looks only in its own dictionary.
        /// </summary>
        private static readonly Dictionary<string, int> _ints = new Dictionary<string, int>();
        private static readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private static readonly Dictionary<string, string> _strings = new Dictionary<string, string>();
        private static string _savePath;
        /// <summary>
        /// Set by every setter and delete, and cleared only after a successful write. A failed save
        /// therefore leaves it set, so the next Save or Flush tries again.
        /// </summary>
        private static bool _dirty;

        public static void Init()
        {
            string saveDir = Path.Combine(Paths.GameRootPath, "save");
            _savePath = Path.Combine(saveDir, "qzj.save");

            // The registry is read only when the file is missing. Once the file exists, later
            // registry changes are never imported.
            if (File.Exists(_savePath))
            {
                LoadFromFile();
                DebugLogger.Log($"PlayerPrefsPatch: loaded {_ints.Count} ints, {_floats.Count} floats, {_strings.Count} strings from file");
            }
            else
            {
                ImportFromRegistry();
                if (!Directory.Exists(saveDir))
                    Directory.CreateDirectory(saveDir);
                // The file is written right after import, even if nothing was found, so the next
                // start loads from it.
                SaveToFile();
                DebugLogger.Log($"PlayerPrefsPatch: imported {_ints.Count} ints, {_floats.Count} floats, {_strings.Count} strings from registry");
            }
        }

        public static void Flush()
        {
            if (_dirty) SaveToFile();
        }

        private static void ImportFromRegistry()
        {
            try
            {
                // The key is opened read-only. A missing key means nothing to import, and the
                // dictionaries stay empty.
                using (var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Tencent\曲中剑"))
                {
                    if (key == null)
                    {
                        DebugLogger.Log("PlayerPrefsPatch: no registry key found, starting fresh");
                        return;
                    }
                    foreach (var valueName in key.GetValueNames())
                    {
                        // A trailing "_h" plus digits is stripped from each value name to get the
                        // key, so "volume_h12345" becomes "volume". A name made only of such a
                        // suffix strips to empty and is skipped.
                        string stripped = System.Text.RegularExpressions.Regex.Replace(valueName, "_h\\d+$", "");
                        if (string.IsNullOrEmpty(stripped)) continue;
                        // Errors are caught per value, so one unreadable value does not stop the
                        // rest from being imported.
                        try
                        {
                            var kind = key.GetValueKind(valueName);
                            switch (kind)
                            {
                                // A DWORD maps to int, a binary value (the engine's UTF-8
                                // string ending in a zero byte) to a string, and a string to a
                                // string. Other kinds are ignored.
                                case RegistryValueKind.DWord:
                                    _ints[stripped] = (int)key.GetValue(valueName);
                                    break;
                                case RegistryValueKind.Binary:
                                    byte[] bin = (byte[])key.GetValue(valueName);
                                    if (bin != null)
                                        _strings[stripped] = Encoding.UTF8.GetString(bin).TrimEnd('\0');
                                    break;
                                case RegistryValueKind.String:
                                    _strings[stripped] = (string)key.GetValue(valueName);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.Log($"PlayerPrefsPatch: failed to import '{valueName}': {ex.Message}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.Log($"PlayerPrefsPatch: registry import failed: {ex.Message}");
            }
        }

        private static void SaveToFile()
        {
            try
            {
                // The file is overwritten, not appended, in UTF-8. It holds [int], [float] and
                // [string] sections, each with key=value lines.
                using (var writer = new StreamWriter(_savePath, false, Encoding.UTF8))
                {
                    writer.WriteLine("[int]");
                    foreach (var kv in _ints)
                        writer.WriteLine($"{EscapeKey(kv.Key)}={kv.Value}");
                    writer.WriteLine();
                    writer.WriteLine("[float]");
                    foreach (var kv in _floats)
                        writer.WriteLine(EscapeKey(kv.Key) + "=" + kv.Value.ToString(CultureInfo.InvariantCulture));
                    writer.WriteLine();
                    writer.WriteLine("[string]");
                    foreach (var kv in _strings)
                        writer.WriteLine(EscapeKey(kv.Key) + "=" + EscapeValue(kv.Value));
                }
                _dirty = false;
            }
            catch (Exception ex)
            {
                DebugLogger.Log($"PlayerPrefsPatch: save failed: {ex.Message}");
            }
        }

        private static void LoadFromFile()
        {
            try
            {
                // Stays null until the first header, so key lines before any header are ignored.
                string section = null;
                foreach (string rawLine in File.ReadAllLines(_savePath, Encoding.UTF8))
                {
                    // Trimmed only to detect blank lines and headers. The key and value come from
                    // the untrimmed line, so spaces inside a value survive.
                    string line = rawLine.Trim();
                    if (string.IsNullOrEmpty(line)) continue;
                    if (line == "[int]") { section = "int"; continue; }
                    if (line == "[float]") { section = "float"; continue; }
                    if (line == "[string]") { section = "string"; continue; }

                    // The first '=' splits key from value. Because '=' inside keys is escaped,
                    // values may contain '=' freely. A sep of 0 or less skips lines with no '=' or
                    // with an empty key.
                    int sep = rawLine.IndexOf('=');
                    if (sep <= 0 || section == null) continue;
                    string key = UnescapeKey(rawLine.Substring(0, sep));
                    string val = rawLine.Substring(sep + 1);

                    switch (section)
                    {
                        case "int":
                            // Unparsable numbers are skipped. A later line with the same key
                            // overwrites an earlier one.
                            if (int.TryParse(val, out int i)) _ints[key] = i;
                            break;
                        case "float":
                            if (float.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) _floats[key] = f;
                            break;
                        case "string":
                            _strings[key] = UnescapeValue(val);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged, and entries parsed before it stay loaded.
                DebugLogger.Log($"PlayerPrefsPatch: load failed: {ex.Message}");
            }
        }

        // Escape backslash first, then '=' as \e so the delimiter stays unambiguous. Unescaping
        // reads each pair once, left to right, so an escaped backslash is never read again.
        private static string EscapeKey(string s) => s.Replace("\\", "\\\\").Replace("=", "\\e");
        /// <summary>
        /// Worked example: the key a=b\c escapes to a\eb\\c. Unescaping turns \e back into '=' and
        /// \\ into one backslash, giving a=b\c again.
        /// </summary>
        private static string UnescapeKey(string s) => System.Text.RegularExpressions.Regex.Replace(s, @"\\[\\e]", m => m.Value == "\\e" ? "=" : "\\");

        /// <summary>
        /// Values escape only backslash, newline and carriage return, so each entry stays on one
        /// line. A value holding a real line break is written as a backslash followed by n.
        /// </summary>
        private static string EscapeValue(string s) => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
        private static string UnescapeValue(string s) => System.Text.RegularExpressions.Regex.Replace(s, @"\\[\\nr]", m => m.Value == "\\n" ? "\n" : m.Value == "\\r" ? "\r" : "\\");

        [HarmonyPrefix, HarmonyPatch(typeof(PlayerPrefs), nameof(PlayerPrefs.SetInt))]
        private static bool SetIntPrefix(string key, int value)
        {
            // Setters change memory only and mark dirty. Nothing reaches disk until Save or Flush.
            _ints[key] = value;
            _dirty = true;
            return false;
        }

        [HarmonyPrefix, HarmonyPatch(typeof(PlayerPrefs), nameof(PlayerPrefs.SetFloat))]
        private static bool SetFloatPrefix(string key, float value)
        {
            _floats[key] = value;
            _dirty = true;
            return false;
        }

        [HarmonyPrefix, HarmonyPatch(typeof(PlayerPrefs), nameof(PlayerPrefs.SetString))]
        private static bool SetStringPrefix(string key, string value)
        {
            // A null string is stored as empty.
            _strings[key] = value ?? "";
            _dirty = true;
            return false;
        }

        /// <summary>
        /// Only the overload taking a key and a default is patched here. A missing key yields
        /// defaultValue.
        /// </summary>
        [HarmonyPrefix, HarmonyPatch(typeof(PlayerPrefs), nameof(PlayerPrefs.GetInt), new[] { typeof(string), typeof(int) })]
        private static bool GetIntPrefix(string key, int defaultValue, ref int __result)
        {
            __result = _ints.TryGetValue(key, out int v) ? v : defaultValue;
            return false;
        }

        [HarmonyPrefix, HarmonyPatch(typeof(PlayerPrefs), nameof(PlayerPrefs.GetFloat), new[] { typeof(string), typeof(float) })]
        private static bool GetFloatPrefix(string key, float defaultValue, ref float __result)
        {
            __result = _floats.TryGetValue(key, out float v) ? v : defaultValue;
            return false;
        }

        [HarmonyPrefix, HarmonyPatch(typeof(PlayerPrefs), nameof(PlayerPrefs.GetString), new[] { typeof(string), typeof(string) })]
        private static bool GetStringPrefix(string key, string defaultValue, ref string __result)
        {
            // A null default is returned as an empty string.
            __result = _strings.TryGetValue(key, out string v) ? v : (defaultValue ?? "");
            return false;
        }

        [HarmonyPrefix, HarmonyPatch(typeof(PlayerPrefs), nameof(PlayerPrefs.HasKey))]
        private static bool HasKeyPrefix(string key, ref bool __result)
        {
            // True if the key exists in any of the three dictionaries, whatever its type.
            __result = _ints.ContainsKey(key) || _floats.ContainsKey(key) || _strings.ContainsKey(key);
            return false;
        }

        [HarmonyPrefix, HarmonyPatch(typeof(PlayerPrefs), nameof(PlayerPrefs.DeleteKey))]
        private static bool DeleteKeyPrefix(string key)
        {
            // Removes the key from all three dictionaries, since the same name may be stored under
            // several types.
            _ints.Remove(key);
            _floats.Remove(key);
            _strings.Remove(key);
            _dirty = true;
            return false;
        }

        [HarmonyPrefix, HarmonyPatch(typeof(PlayerPrefs), nameof(PlayerPrefs.DeleteAll))]
        private static bool DeleteAllPrefix()
        {
            _ints.Clear();
            _floats.Clear();
            _strings.Clear();
            // Marks dirty, so the next save writes a file holding only the three section headers.
            _dirty = true;
            return false;
        }

        [HarmonyPrefix, HarmonyPatch(typeof(PlayerPrefs), nameof(PlayerPrefs.Save))]
        private static bool SavePrefix()
        {
            // Works like Flush: the file is rewritten only when something has changed.
            if (_dirty) SaveToFile();
            return false;
        }
    }
}
