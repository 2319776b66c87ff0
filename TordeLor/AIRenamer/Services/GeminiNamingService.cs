/*
 * Sends selected tree nodes to the Gemini generateContent endpoint and turns the model's reply
 * into NamingSuggestion objects. GenerateSuggestionsAsync drives the flow. BuildPrompt writes a
 * text prompt from the saved conventions, fixed guidelines, the caller's instructions and one line
 * per object. The request is wrapped in the nested contents and parts shape and posted, and the
 * first candidate's text goes to ParseAIResponse, which strips code fences, closes a cut-off array
 * and deserializes it. The last raw and parsed replies stay on the instance for display, and every
 * failure reaches the caller as a wrapped Exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using TordeLor.AIRenamer.Models;
using TelnoNo.Settings;
using C3DObjectItem = TordeLor.AIRenamer.Models.RenamerTreeNode;

namespace TordeLor.AIRenamer.Services
{
    /// <summary>
    /// Service for generating naming suggestions using Google Gemini API
    /// </summary>
    public class GeminiNamingService
    {
        private readonly HttpClient _httpClient;
        private readonly string _apiKey;
        private const string ApiBaseUrl = "https://generativelanguage.googleapis.com/v1beta/models/gemini-2.5-flash-lite:generateContent";

        /// <summary>
        /// Set during each call and not cleared between calls; the raw body is stored as soon as
        /// any response is read.
        /// </summary>
        public string LastRawResponse { get; private set; }
        public string LastParsedResponse { get; private set; }

        public GeminiNamingService(string apiKey)
        {
            if (string.IsNullOrWhiteSpace(apiKey))
                throw new ArgumentException("API key cannot be empty", nameof(apiKey));

            _apiKey = apiKey;
            // A request running past 60 seconds is cancelled by HttpClient and ends in the outer
            // catch as a wrapped exception.
            _httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(60)
            };
        }

        /// <summary>
        /// Generate naming suggestions for selected objects
        /// </summary>
        public async Task<List<NamingSuggestion>> GenerateSuggestionsAsync(
            List<C3DObjectItem> selectedObjects, 
            string additionalInstructions)
        {
            // The catch below also catches the exceptions thrown in this block for a failed status
            // or an empty reply. Every error therefore reaches the caller with a "Failed to
            // generate naming suggestions" prefix and the original as InnerException.
            try
            {
                // Build the prompt
                string prompt = BuildPrompt(selectedObjects, additionalInstructions);

                // Create request
                var request = new GeminiRequest
                {
                    Contents = new List<GeminiContent>
                    {
                        new GeminiContent
                        {
                            Parts = new List<GeminiPart>
                            {
                                new GeminiPart { Text = prompt }
                            }
                        }
                    },
                    GenerationConfig = new GeminiGenerationConfig
                    {
                        Temperature = 0.7,
                        MaxOutputTokens = 8192
                    }
                };

                // Camel-case naming produces the field names the endpoint reads, e.g.
                // {"contents":[{"parts":[{"text":"..."}]}],"generationConfig":{"temperature":0.7,"maxOutputTokens":8192}};
                // null properties are left out.
                string jsonRequest = JsonSerializer.Serialize(request, new JsonSerializerOptions 
                { 
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                    DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
                });

                // The key travels as a query string parameter, so the full URL contains it. The address
                // is a setting, with the service's own address as the default.
                string url = $"{SettingsManager.LoadGeminiApiUrl(ApiBaseUrl)}?key={_apiKey}";

                var httpContent = new StringContent(jsonRequest, Encoding.UTF8, "application/json");
                
                // Make API call
                var response = await _httpClient.PostAsync(url, httpContent);
                // The body is read before the status check, so error bodies are also stored and
                // quoted in the thrown message.
                string responseJson = await response.Content.ReadAsStringAsync();
                
                // Store raw response
                LastRawResponse = responseJson;

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Gemini API error: {response.StatusCode} - {responseJson}");
                }

                // Case-insensitive matching maps the reply's lower-case fields, such as candidates
                // and content, onto the PascalCase models below.
                var geminiResponse = JsonSerializer.Deserialize<GeminiResponse>(responseJson, new JsonSerializerOptions 
                { 
                    PropertyNameCaseInsensitive = true 
                });

                if (geminiResponse?.Candidates == null || geminiResponse.Candidates.Count == 0)
                {
                    throw new Exception("No response from Gemini API");
                }

                // Only the first part of the first candidate is read. A candidate without content
                // or parts throws a NullReferenceException or an out-of-range exception, which the
                // outer catch wraps.
                string aiResponse = geminiResponse.Candidates[0].Content.Parts[0].Text;

                // Store the parsed AI text response
                LastParsedResponse = aiResponse;

                var suggestions = ParseAIResponse(aiResponse, selectedObjects);

                // Update the stored response with actual suggestions Json
                LastParsedResponse = JsonSerializer.Serialize(suggestions);

                return suggestions;
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to generate naming suggestions: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Build the prompt for Gemini API
        /// </summary>
        private string BuildPrompt(List<C3DObjectItem> objects, string userInstructions)
        {
            // Builds the prompt in a fixed order: intro, saved conventions, guidelines, caller
            // instructions, object list, then the required JSON shape. Blank optional sections are
            // left out entirely.
            var promptBuilder = new StringBuilder();

            // Intro
            promptBuilder.AppendLine("You are an expert in Civil 3D naming conventions. Your task is to suggest professional, descriptive names for Civil 3D objects.");
            promptBuilder.AppendLine();

            // Default naming conventions from file (if available)
            string defaultConventions = SettingsManager.LoadNamingConventionContent();
            // The conventions block appears only when the loaded content is not blank; its
            // presence also picks the heading used for the caller's instructions below.
            if (!string.IsNullOrWhiteSpace(defaultConventions))
            {
                promptBuilder.AppendLine("DEFAULT NAMING CONVENTIONS:");
                promptBuilder.AppendLine(defaultConventions);
                promptBuilder.AppendLine();
            }

            // Guidelines
            promptBuilder.AppendLine("GUIDELINES:");
            promptBuilder.AppendLine("- Follow standard civil engineering naming conventions");
            promptBuilder.AppendLine("- Use clear, descriptive names that indicate purpose");
            promptBuilder.AppendLine("- Keep names concise but meaningful");
            promptBuilder.AppendLine("- Use hyphens or underscores for readability");
            promptBuilder.AppendLine("- Avoid special characters that might cause issues");
            promptBuilder.AppendLine("- Consider sequential numbering where appropriate");

            // User instructions (these will combine with default conventions)
            if (!string.IsNullOrWhiteSpace(userInstructions))
            {
                promptBuilder.AppendLine();
                if (!string.IsNullOrWhiteSpace(defaultConventions))
                {
                    promptBuilder.AppendLine("ADDITIONAL INSTRUCTIONS (to be combined with default conventions above):");
                }
                else
                {
                    promptBuilder.AppendLine("USER INSTRUCTIONS:");
                }
                promptBuilder.AppendLine(userInstructions);
            }
            promptBuilder.AppendLine();

            // Objects to rename
            promptBuilder.AppendLine("OBJECTS TO RENAME:");
            promptBuilder.AppendLine();
            // One line per object, e.g. - Type: Surface, Current Name: "TestSurface", ObjectId:
            // "TEST123"; the template below asks the model to echo that ObjectId in each entry.
            foreach (var obj in objects)
            {
                promptBuilder.AppendLine($"- Type: {obj.ObjectType}, Current Name: \"{obj.Name}\", ObjectId: \"{obj.ObjectId}\"");
            }
            promptBuilder.AppendLine();

            // Output format
            promptBuilder.AppendLine("Provide your response as a JSON array with this exact structure:");
            // The field names in this template match NamingSuggestion's properties
            // case-insensitively, which lets ParseAIResponse deserialize the reply directly.
            promptBuilder.AppendLine("[");
            promptBuilder.AppendLine("  {");
            promptBuilder.AppendLine("    \"objectId\": \"<ObjectId from above>\",");
            promptBuilder.AppendLine("    \"currentName\": \"<current name>\",");
            promptBuilder.AppendLine("    \"proposedName\": \"<your suggested name>\",");
            promptBuilder.AppendLine("    \"objectType\": \"Surface\" or \"Alignment\",");
            promptBuilder.AppendLine("    \"reasoning\": \"<brief explanation in 10 words or less>\",");
            promptBuilder.AppendLine("    \"confidence\": 95");
            promptBuilder.AppendLine("  }");
            promptBuilder.AppendLine("]");
            promptBuilder.AppendLine();
            promptBuilder.AppendLine("IMPORTANT: Keep reasoning BRIEF (max 10 words). Return ONLY the JSON array, no additional text.");

            return promptBuilder.ToString();
        }

        /// <summary>
        /// Parse the AI response into NamingSuggestion objects
        /// </summary>
        private List<NamingSuggestion> ParseAIResponse(string aiResponse, List<C3DObjectItem> originalObjects)
        {
            // Cleans the text before deserializing: trim, strip one leading and one trailing code
            // fence, trim again, then close an array the model left unterminated.
            try
            {
                // Remove markdown code blocks if present
                aiResponse = aiResponse.Trim();
                // Checked before the plain fence so a json-tagged opener loses all seven
                // characters; for example, "```json\n[...]\n```" loses both fences and ends as
                // [...] after the second trim.
                if (aiResponse.StartsWith("```json"))
                    aiResponse = aiResponse.Substring(7);
                if (aiResponse.StartsWith("```"))
                    aiResponse = aiResponse.Substring(3);
                if (aiResponse.EndsWith("```"))
                    aiResponse = aiResponse.Substring(0, aiResponse.Length - 3);
                
                aiResponse = aiResponse.Trim();

                // Additional cleanup: close a truncated JSON array
                if (!aiResponse.EndsWith("]") && aiResponse.Contains("[") && !aiResponse.EndsWith("]"))
                {
                    // Try to find the last complete array element and close it
                    int lastCompleteObj = aiResponse.LastIndexOf("}");
                    // Text with a [ but no closing ] is cut after its last } and closed; for
                    // example, [{"a":1},{"b": becomes [{"a":1} plus a newline and ]. With no }
                    // past position 0 the text is left as is, and deserializing it fails.
                    if (lastCompleteObj > 0)
                    {
                        aiResponse = aiResponse.Substring(0, lastCompleteObj + 1) + "\n]";
                    }
                }

                // Fields the reply omits keep their NamingSuggestion defaults.
                var suggestions = JsonSerializer.Deserialize<List<NamingSuggestion>>(
                    aiResponse, 
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                
                // A reply that is the JSON literal null deserializes to null and becomes an empty
                // list rather than an error.
                return suggestions ?? new List<NamingSuggestion>();
            }
            catch (JsonException jex)
            {
                // Both handlers quote the cleaned text in the message, so the caller's error
                // display shows exactly what failed to parse.
                throw new Exception($"Failed to parse AI response: {jex.Message}. Response: {aiResponse}", jex);
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to parse AI response: {ex.Message}. Response: {aiResponse}", ex);
            }
        }

        // Gemini API request/response models
        private class GeminiRequest
        {
            public List<GeminiContent> Contents { get; set; }
            public GeminiGenerationConfig GenerationConfig { get; set; }
        }

        private class GeminiContent
        {
            public List<GeminiPart> Parts { get; set; }
        }

        private class GeminiPart
        {
            public string Text { get; set; }
        }

        private class GeminiGenerationConfig
        {
            public double Temperature { get; set; }
            public int MaxOutputTokens { get; set; }
        }

        private class GeminiResponse
        {
            /// <summary>
            /// Only the candidate text is read; other fields in the reply are ignored during
            /// deserialization.
            /// </summary>
            public List<GeminiCandidate> Candidates { get; set; }
        }

        private class GeminiCandidate
        {
            public GeminiContent Content { get; set; }
        }
    }
}
