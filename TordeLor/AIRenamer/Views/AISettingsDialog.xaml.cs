/*
 * Settings window for the Gemini API key and an optional naming-convention text file. The
 * constructor fills the controls from SettingsManager. The key can then be typed into either a
 * masked PasswordBox or a plain TextBox, and both change handlers route through
 * UpdateApiKeyStatus, which keeps _currentApiKey and the Test and Save buttons in step with the
 * input. Test sends one sample object through a new GeminiNamingService and writes the outcome to
 * a results box. Save writes both values and closes with DialogResult true; Browse picks the file.
 */
using TordeLor.AIRenamer.Services;
using TelnoNo.Settings;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using C3DObjectItem = TordeLor.AIRenamer.Models.RenamerTreeNode;

namespace TordeLor.AIRenamer.Views
{
    /// <summary>
    /// Interaction logic for AISettingsDialog.xaml
    /// </summary>
    public partial class AISettingsDialog : Window
    {
        /// <summary>
        /// False while the masked PasswordBox is the visible editor; flipped by the visibility
        /// toggle.
        /// </summary>
        private bool _isPasswordVisible = false;
        /// <summary>
        /// The key Test and Save use; it follows the last edit in either box, whichever box is
        /// currently shown.
        /// </summary>
        private string _currentApiKey = string.Empty;
        /// <summary>
        /// Holds the convention file path from load until Save; after construction only Browse
        /// changes it.
        /// </summary>
        private string _namingConventionFilePath = string.Empty;

        public AISettingsDialog()
        {
            InitializeComponent();
            // Each loader catches its own errors, so a failure loading the key still lets the path
            // controls fill.
            LoadExistingApiKey();
            LoadNamingConventionPath();
        }

        /// <summary>
        /// Load existing API key from settings
        /// </summary>
        private void LoadExistingApiKey()
        {
            try
            {
                _currentApiKey = SettingsManager.LoadGeminiApiKey();
                // Both boxes are filled so the key is present whichever one is visible. Status and
                // buttons are set afterwards, so they stand even if filling the boxes raised the
                // change handlers.
                if (!string.IsNullOrWhiteSpace(_currentApiKey))
                {
                    ApiKeyPasswordBox.Password = _currentApiKey;
                    ApiKeyTextBox.Text = _currentApiKey;
                    ApiKeyStatusText.Text = "? API Key is configured";
                    ApiKeyStatusText.Foreground = System.Windows.Media.Brushes.Green;
                    SaveButton.IsEnabled = true;
                    TestButton.IsEnabled = true;
                }
                else
                {
                    // This branch leaves the buttons alone; they change once a key is typed,
                    // through UpdateApiKeyStatus.
                    ApiKeyStatusText.Text = "No API key configured";
                    ApiKeyStatusText.Foreground = System.Windows.Media.Brushes.Gray;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error loading API key: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Load naming convention file path from settings
        /// </summary>
        private void LoadNamingConventionPath()
        {
            try
            {
                _namingConventionFilePath = SettingsManager.LoadNamingConventionPath();
                NamingConventionPathTextBox.Text = _namingConventionFilePath;

                // Three outcomes: a file SettingsManager accepts shows green, a set path it does
                // not accept shows orange, and no path shows gray.
                if (SettingsManager.HasValidNamingConventionFile())
                {
                    NamingConventionStatusText.Text = "? Naming convention file is configured and exists";
                    NamingConventionStatusText.Foreground = System.Windows.Media.Brushes.Green;
                }
                else if (!string.IsNullOrWhiteSpace(_namingConventionFilePath))
                {
                    NamingConventionStatusText.Text = "? File path configured but file not found";
                    NamingConventionStatusText.Foreground = System.Windows.Media.Brushes.Orange;
                }
                else
                {
                    NamingConventionStatusText.Text = "No naming convention file configured (optional)";
                    NamingConventionStatusText.Foreground = System.Windows.Media.Brushes.Gray;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error loading naming convention path: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Handle API key password changes
        /// </summary>
        private void ApiKeyPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            UpdateApiKeyStatus(ApiKeyPasswordBox.Password);
        }

        /// <summary>
        /// Handle API key text changes (when visible)
        /// </summary>
        private void ApiKeyTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            UpdateApiKeyStatus(ApiKeyTextBox.Text);
        }

        /// <summary>
        /// Update API key status and button states
        /// </summary>
        private void UpdateApiKeyStatus(string apiKey)
        {
            // Stored before any check, so a blank entry also replaces the previous key, and Test
            // and Save then refuse to run.
            _currentApiKey = apiKey;

            if (string.IsNullOrWhiteSpace(apiKey))
            {
                ApiKeyStatusText.Text = "API key is required";
                ApiKeyStatusText.Foreground = System.Windows.Media.Brushes.Gray;
                SaveButton.IsEnabled = false;
                TestButton.IsEnabled = false;
            }
            else if (apiKey.StartsWith("AIzaSy") && apiKey.Length > 30)
            {
                ApiKeyStatusText.Text = "? API key format looks valid";
                ApiKeyStatusText.Foreground = System.Windows.Media.Brushes.Green;
                SaveButton.IsEnabled = true;
                TestButton.IsEnabled = true;
            }
            else
            {
                ApiKeyStatusText.Text = "? API key format may be incorrect (should start with 'AIzaSy')";
                ApiKeyStatusText.Foreground = System.Windows.Media.Brushes.Orange;
                SaveButton.IsEnabled = true;
                TestButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Toggle API key visibility
        /// </summary>
        private void ToggleApiKeyVisibility_Click(object sender, RoutedEventArgs e)
        {
            // The value is copied into the box about to be shown before the visibility swap, so
            // the editor being shown starts with the current key.
            _isPasswordVisible = !_isPasswordVisible;

            if (_isPasswordVisible)
            {
                // Show as text
                ApiKeyTextBox.Text = ApiKeyPasswordBox.Password;
                ApiKeyPasswordBox.Visibility = Visibility.Collapsed;
                ApiKeyTextBox.Visibility = Visibility.Visible;
                ApiKeyTextBox.Focus();
                // Puts the caret after the last character so typing continues at the end.
                ApiKeyTextBox.SelectionStart = ApiKeyTextBox.Text.Length;
            }
            else
            {
                // Show as password
                ApiKeyPasswordBox.Password = ApiKeyTextBox.Text;
                ApiKeyTextBox.Visibility = Visibility.Collapsed;
                ApiKeyPasswordBox.Visibility = Visibility.Visible;
                ApiKeyPasswordBox.Focus();
            }
        }

        /// <summary>
        /// Test API connection
        /// </summary>
        private async void TestButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_currentApiKey))
            {
                TestResultsTextBox.Text = "ERROR: Please enter an API key first.";
                TestResultsTextBox.Foreground = System.Windows.Media.Brushes.Red;
                return;
            }

            // Disabled while the request runs so a second test cannot start; the finally block
            // restores it whatever the outcome.
            TestButton.IsEnabled = false;
            TestButton.Content = "Testing...";
            TestResultsTextBox.Foreground = System.Windows.Media.Brushes.Black;
            TestResultsTextBox.Text = "Testing connection to Gemini API...\n";

            try
            {
                // Create test service
                TestResultsTextBox.Text += "Creating service instance...\n";
                // The service constructor validates the key; a rejected key lands in the catch
                // below.
                var service = new GeminiNamingService(_currentApiKey);
                
                // Test with a simple object
                var testObjects = new List<C3DObjectItem>
                {
                    new C3DObjectItem
                    {
                        // A single Surface node with a fixed name and id is the whole object list,
                        // so at most one suggestion is expected back.
                        Name = "TestSurface",
                        ObjectId = "TEST123",
                        ObjectType = "Surface",
                        IsSelected = true
                    }
                };

                TestResultsTextBox.Text += "Sending request to Gemini API...\n";
                // Reads the service's private constant by reflection, so this shows the built-in
                // default address. GetValue(null) works because a const is a static field, and a
                // failed lookup prints nothing.
                TestResultsTextBox.Text += $"Endpoint: {service.GetType().GetField("ApiBaseUrl", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)?.GetValue(null)}\n\n";

                // This text goes into the prompt as the caller's instructions, after the
                // guidelines.
                var suggestions = await service.GenerateSuggestionsAsync(testObjects, "This is a test connection. Suggest a professional name for this surface.");

                // Shows only the first suggestion; a null or empty list counts as a reachable
                // service with an unusable reply.
                if (suggestions != null && suggestions.Count > 0)
                {
                    TestResultsTextBox.Text += "\n? SUCCESS!\n";
                    TestResultsTextBox.Text += $"API returned {suggestions.Count} suggestion(s).\n\n";
                    TestResultsTextBox.Text += "Example suggestion:\n";
                    TestResultsTextBox.Text += $"  Current: {suggestions[0].CurrentName}\n";
                    TestResultsTextBox.Text += $"  Proposed: {suggestions[0].ProposedName}\n";
                    TestResultsTextBox.Text += $"  Reasoning: {suggestions[0].Reasoning}\n";
                    TestResultsTextBox.Text += $"\nYour API key is working correctly!";
                    TestResultsTextBox.Foreground = System.Windows.Media.Brushes.Green;
                }
                else
                {
                    TestResultsTextBox.Text += "\n? WARNING\n";
                    TestResultsTextBox.Text += "Connection established but no suggestions returned.\n";
                    TestResultsTextBox.Text += "This may indicate an issue with the API response format.";
                    TestResultsTextBox.Foreground = System.Windows.Media.Brushes.Orange;
                }
            }
            catch (Exception ex)
            {
                TestResultsTextBox.Text += $"\n? ERROR\n";
                TestResultsTextBox.Text += $"Connection test failed.\n\n";
                TestResultsTextBox.Text += $"Error Type: {ex.GetType().Name}\n";
                TestResultsTextBox.Text += $"Error Message:\n{ex.Message}\n\n";
                
                // Only one inner level is printed; for a parse error that level is the parse
                // wrapper, whose message already holds the JSON error and the cleaned reply.
                if (ex.InnerException != null)
                {
                    TestResultsTextBox.Text += $"Inner Exception:\n{ex.InnerException.Message}\n\n";
                }
                
                TestResultsTextBox.Text += $"Stack Trace:\n{ex.StackTrace}\n\n";
                TestResultsTextBox.Text += "Troubleshooting:\n";
                TestResultsTextBox.Text += "• Verify your API key is correct\n";
                TestResultsTextBox.Text += "• Check internet connection\n";
                TestResultsTextBox.Text += "• Ensure API key is enabled in Google AI Studio\n";
                TestResultsTextBox.Text += "• Check if you've exceeded rate limits (15/min)\n";
                TestResultsTextBox.Text += $"• Copy this error and check Gemini API documentation";
                TestResultsTextBox.Foreground = System.Windows.Media.Brushes.Red;
            }
            finally
            {
                TestButton.Content = "Test Connection";
                TestButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Save API key and naming convention file path
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // A blank key stops the save here, whatever enabled the button, including a file
            // picked through Browse.
            if (string.IsNullOrWhiteSpace(_currentApiKey))
            {
                MessageBox.Show("Please enter an API key.", "No API Key", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // If either call throws, the error box is shown and the window stays open with
                // DialogResult unset.
                SettingsManager.SaveGeminiApiKey(_currentApiKey);
                // The coalesce covers a stored path that came back null.
                SettingsManager.SaveNamingConventionPath(_namingConventionFilePath ?? string.Empty);

                string message = "Settings saved successfully!\n\nAPI key is encrypted and stored securely in:\n" +
                                "HKEY_CURRENT_USER\\Software\\RalsaTec\\AIRenamer";

                if (!string.IsNullOrWhiteSpace(_namingConventionFilePath))
                {
                    message += $"\n\nNaming convention file:\n{_namingConventionFilePath}";
                }

                MessageBox.Show(message, "Settings Saved", MessageBoxButton.OK, MessageBoxImage.Information);
                
                // Lets the caller of ShowDialog tell a save from a cancel.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to save settings: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Browse for naming convention file
        /// </summary>
        private void BrowseNamingConvention_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                Title = "Select Naming Convention File",
                Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*",
                DefaultExt = ".txt",
                CheckFileExists = true
            };

            if (!string.IsNullOrWhiteSpace(_namingConventionFilePath))
            {
                // Opens in the folder of the current path so picking again starts beside the last
                // file.
                openFileDialog.InitialDirectory = Path.GetDirectoryName(_namingConventionFilePath);
            }

            // ShowDialog returns a nullable bool, so only an explicit true counts as a pick; a
            // cancel leaves path and status unchanged.
            if (openFileDialog.ShowDialog() == true)
            {
                _namingConventionFilePath = openFileDialog.FileName;
                NamingConventionPathTextBox.Text = _namingConventionFilePath;

                // Try to read and validate the file
                try
                {
                    // The file is read only to check it; the path is already kept and will be
                    // saved even when the file is empty or unreadable.
                    string content = File.ReadAllText(_namingConventionFilePath);
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        NamingConventionStatusText.Text = "? File is empty";
                        NamingConventionStatusText.Foreground = System.Windows.Media.Brushes.Orange;
                    }
                    else
                    {
                        NamingConventionStatusText.Text = $"? File loaded ({content.Length} characters)";
                        NamingConventionStatusText.Foreground = System.Windows.Media.Brushes.Green;
                    }

                    SaveButton.IsEnabled = true; // Enable save even without API key if we have naming convention
                }
                catch (Exception ex)
                {
                    NamingConventionStatusText.Text = $"? Error reading file: {ex.Message}";
                    NamingConventionStatusText.Foreground = System.Windows.Media.Brushes.Red;
                }
            }
        }
    }
}
