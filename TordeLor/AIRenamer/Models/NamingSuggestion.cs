/*
 * Holds one suggested rename, created when the model's JSON reply is deserialized. Only
 * ProposedName and IsSelected raise change notifications, so the UI can edit the name and toggle
 * the row after loading.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace TordeLor.AIRenamer.Models
{
    public class NamingSuggestion : ObservableObject
    {
        public string ObjectId { get; set; }
        public string CurrentName { get; set; }

        private string proposedName;
        public string ProposedName
        {
            get => proposedName;
            set => SetProperty(ref proposedName, value);
        }

        public string ObjectType { get; set; }
        public string Reasoning { get; set; }
        public int Confidence { get; set; }

        /// <summary>
        /// Starts true, so every suggestion, including each deserialized one, begins selected.
        /// </summary>
        private bool isSelected = true;
        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }

        public NamingSuggestion()
        {
            // Stays 100 when the parsed JSON has no confidence field.
            Confidence = 100;
        }
    }
}
