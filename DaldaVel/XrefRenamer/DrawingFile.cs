/*
 * Keeps one drawing's name, path, read status, selection and xref flag as properties that a bound
 * view can watch. Each setter stores the new value and then raises PropertyChanged under the
 * property's own name. The setter does not compare against the old value, so assigning an equal
 * value still notifies listeners. The constructor writes the backing fields directly, so building
 * an instance raises no change events.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DaldaVel.XrefRenamer
{
    public class DrawingFile : ObservableObject
    {
        private string drawingName;
        public string DrawingName
        {
            get { return drawingName; }
            set
            {
                drawingName = value;
                OnPropertyChanged("DrawingName");
            }
        }

        private string drawingPath;
        public string DrawingPath
        {
            get { return drawingPath; }
            set
            {
                drawingPath = value;
                OnPropertyChanged("DrawingPath");
            }
        }

        /// <summary>
        /// Starts as NotRead; the constructor takes no status, so only the setter changes it.
        /// </summary>
        private ReadStatus readStatus = ReadStatus.NotRead;
        public ReadStatus ReadStatus
        {
            get { return readStatus; }
            set
            {
                readStatus = value;
                // The event is raised under the name "ReadStatus", so a binding to
                // ReadStatus is told of changes.
                OnPropertyChanged("ReadStatus");
            }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        private bool isXref;
        public bool IsXref
        {
            get { return isXref; }
            set
            {
                isXref = value;
                OnPropertyChanged("IsXref");
            }
        }

        /// <summary>
        /// isXref_ is optional, so a three-argument call makes a non-xref drawing.
        /// </summary>
        public DrawingFile(string drawingName_, string drawingPath_, bool isSelected_, bool isXref_ = false)
        {
            drawingName = drawingName_;
            drawingPath = drawingPath_;
            isSelected = isSelected_;
            isXref = isXref_;
        }
    }
}
