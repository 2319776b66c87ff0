using Microsoft.Win32;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TelnoNo.Settings
{
    /// <summary>
    /// Provides methods for saving and loading application settings in the Windows Registry.
    /// All keys are stored in the CurrentUser hive to ensure user isolation and security.
    /// </summary>
    public static class SettingsManager
    {
        /// <summary>
        /// Every setting sits under this key in HKEY_CURRENT_USER, so each Windows user has
        /// separate values.
        /// </summary>
        private const string RegistryPath = "Software\\RalsaTec";
        private const string AISettingsSubKey = "AIRenamer";

        /// <summary>
        /// Saves a setting to the registry.
        /// </summary>
        /// <param name="key">The registry key name.</param>
        /// <param name="value">The value to save.</param>
        /// <param name="subKey">Optional subkey under the settings root.</param>
        public static void SaveSetting(string key, string value, string subKey = null)
        {
            try
            {
                // A null or empty subKey writes to the root key; otherwise it writes one level
                // below it.
                string fullPath = string.IsNullOrEmpty(subKey) 
                    ? RegistryPath 
                    : $"{RegistryPath}\\{subKey}";

                // CreateSubKey opens the key when it exists and creates it when it does not.
                using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(fullPath))
                {
                    if (registryKey != null)
                    {
                        // A null value is saved as an empty string, because the registry cannot
                        // store null.
                        registryKey.SetValue(key, value ?? string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception.
                throw new Exception($"Failed to save setting '{key}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Loads a setting from the registry.
        /// </summary>
        /// <param name="key">The registry key name.</param>
        /// <param name="defaultValue">Default value if key doesn't exist.</param>
        /// <param name="subKey">Optional subkey under the settings root.</param>
        /// <returns>The stored value or default value.</returns>
        public static string LoadSetting(string key, string defaultValue = "", string subKey = null)
        {
            // Every failure gives the default value, so callers cannot tell a missing setting from
            // an unreadable one.
            try
            {
                string fullPath = string.IsNullOrEmpty(subKey) 
                    ? RegistryPath 
                    : $"{RegistryPath}\\{subKey}";

                using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(fullPath))
                {
                    if (registryKey != null)
                    {
                        object value = registryKey.GetValue(key);
                        // Values of any registry type come back as their ToString text.
                        return value?.ToString() ?? defaultValue;
                    }
                }

                return defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Saves an encrypted setting using DPAPI (Data Protection API) for enhanced security.
        /// </summary>
        /// <param name="key">The registry key name.</param>
        /// <param name="value">The value to save (will be encrypted).</param>
        /// <param name="subKey">Optional subkey under the settings root.</param>
        public static void SaveEncryptedSetting(string key, string value, string subKey = null)
        {
            try
            {
                // An empty value is saved as plain empty text, which LoadEncryptedSetting treats
                // as not set.
                if (string.IsNullOrEmpty(value))
                {
                    SaveSetting(key, string.Empty, subKey);
                    return;
                }

                // Encrypt using DPAPI
                byte[] encryptedBytes = ProtectedData.Protect(
                    Encoding.UTF8.GetBytes(value),
                    null,
                    DataProtectionScope.CurrentUser);

                // Base64 lets the encrypted bytes be stored as a string value.
                string encryptedValue = Convert.ToBase64String(encryptedBytes);
                SaveSetting(key, encryptedValue, subKey);
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to save encrypted setting '{key}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Loads and decrypts a setting using DPAPI.
        /// </summary>
        /// <param name="key">The registry key name.</param>
        /// <param name="defaultValue">Default value if key doesn't exist or decryption fails.</param>
        /// <param name="subKey">Optional subkey under the settings root.</param>
        /// <returns>The decrypted value or default value.</returns>
        public static string LoadEncryptedSetting(string key, string defaultValue = "", string subKey = null)
        {
            try
            {
                // A null default is passed so that a missing value and an empty value take the
                // same branch.
                string encryptedValue = LoadSetting(key, null, subKey);

                if (string.IsNullOrEmpty(encryptedValue))
                    return defaultValue;

                // Decrypt using DPAPI
                byte[] encryptedBytes = Convert.FromBase64String(encryptedValue);
                // A corrupt value, bad Base64 or data from another user throws and gives the
                // default value.
                byte[] decryptedBytes = ProtectedData.Unprotect(
                    encryptedBytes,
                    null,
                    DataProtectionScope.CurrentUser);

                return Encoding.UTF8.GetString(decryptedBytes);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Deletes a setting from the registry.
        /// </summary>
        /// <param name="key">The registry key name.</param>
        /// <param name="subKey">Optional subkey under the settings root.</param>
        public static void DeleteSetting(string key, string subKey = null)
        {
            try
            {
                string fullPath = string.IsNullOrEmpty(subKey) 
                    ? RegistryPath 
                    : $"{RegistryPath}\\{subKey}";

                using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(fullPath, true))
                {
                    // Passing false means a missing value does not throw.
                    registryKey?.DeleteValue(key, false);
                }
            }
            catch
            {
                // Silently fail if key doesn't exist
            }
        }

        /// <summary>
        /// Checks if a setting exists in the registry.
        /// </summary>
        /// <param name="key">The registry key name.</param>
        /// <param name="subKey">Optional subkey under the settings root.</param>
        /// <returns>True if the setting exists, false otherwise.</returns>
        public static bool SettingExists(string key, string subKey = null)
        {
            try
            {
                string fullPath = string.IsNullOrEmpty(subKey) 
                    ? RegistryPath 
                    : $"{RegistryPath}\\{subKey}";

                using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(fullPath))
                {
                    // A stored empty string still counts as existing.
                    return registryKey?.GetValue(key) != null;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Saves the Gemini API key securely.
        /// </summary>
        /// <param name="apiKey">The API key to save.</param>
        public static void SaveGeminiApiKey(string apiKey)
        {
            // An empty or null key is saved as empty text, so HasGeminiApiKey then returns false.
            SaveEncryptedSetting("GeminiApiKey", apiKey, AISettingsSubKey);
        }

        /// <summary>
        /// Loads the Gemini API key securely.
        /// </summary>
        /// <returns>The API key or empty string if not found.</returns>
        public static string LoadGeminiApiKey()
        {
            return LoadEncryptedSetting("GeminiApiKey", string.Empty, AISettingsSubKey);
        }

        /// <summary>
        /// Checks if the Gemini API key is configured.
        /// </summary>
        /// <returns>True if API key exists, false otherwise.</returns>
        public static bool HasGeminiApiKey()
        {
            // Whitespace-only keys count as not configured.
            return !string.IsNullOrWhiteSpace(LoadGeminiApiKey());
        }

        /// <summary>
        /// Deletes the Gemini API key from settings.
        /// </summary>
        public static void DeleteGeminiApiKey()
        {
            DeleteSetting("GeminiApiKey", AISettingsSubKey);
        }

        /// <summary>
        /// Loads the address of the naming service.
        /// </summary>
        /// <param name="defaultUrl">The address used when none is stored.</param>
        /// <returns>The stored address or the default.</returns>
        public static string LoadGeminiApiUrl(string defaultUrl)
        {
            return LoadSetting("GeminiApiUrl", defaultUrl, AISettingsSubKey);
        }

        /// <summary>
        /// Saves the naming convention file path.
        /// </summary>
        /// <param name="filePath">The file path to save.</param>
        public static void SaveNamingConventionPath(string filePath)
        {
            SaveSetting("NamingConventionFilePath", filePath, AISettingsSubKey);
        }

        /// <summary>
        /// Loads the naming convention file path.
        /// </summary>
        /// <returns>The file path or empty string if not found.</returns>
        public static string LoadNamingConventionPath()
        {
            return LoadSetting("NamingConventionFilePath", string.Empty, AISettingsSubKey);
        }

        /// <summary>
        /// Loads the naming convention file content from the stored path.
        /// </summary>
        /// <returns>The file contents or empty string if file not found or error occurs.</returns>
        public static string LoadNamingConventionContent()
        {
            try
            {
                string filePath = LoadNamingConventionPath();
                // The path is checked again on each load, so a file removed since saving gives an
                // empty string.
                if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                    return string.Empty;

                return File.ReadAllText(filePath);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Checks if a valid naming convention file path is configured.
        /// </summary>
        /// <returns>True if file path exists and file exists, false otherwise.</returns>
        public static bool HasValidNamingConventionFile()
        {
            string filePath = LoadNamingConventionPath();
            return !string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath);
        }
    }
}
