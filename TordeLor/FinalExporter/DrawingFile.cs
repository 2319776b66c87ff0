using CommunityToolkit.Mvvm.ComponentModel;
using System.IO;

namespace TordeLor.FinalExporter
{
    /// <summary>
    /// A drawing in the final exporter's list: selected for processing when it is added, with the
    /// status the processing reports.
    /// </summary>
    public class DrawingFile : ObservableObject
    {
        private string status = "Pending";
        private bool hasWarnings;
        private bool isSelected = true;

        public DrawingFile(string filePath)
        {
            FilePath = filePath;
            FileName = Path.GetFileName(filePath);
        }

        public string FilePath { get; }

        public string FileName { get; }

        public string Status
        {
            get => status;
            set => SetProperty(ref status, value);
        }

        public bool HasWarnings
        {
            get => hasWarnings;
            set => SetProperty(ref hasWarnings, value);
        }

        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }
    }
}
