/*
 * Bindable model of one drawing file, holding its name, full path, read status, selection state
 * and an xref flag. Each setter stores the value and raises PropertyChanged with the property's
 * own name, even when the value is unchanged. The constructor writes the fields directly, so a new
 * instance raises no notifications. ReadStatus is not set by the constructor and keeps the enum's
 * default until assigned.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace EvnoLix.XrefRenamer
{
    public class DrawingFile : ObservableObject
    {
        private string drawingName;
        private string drawingPath;
        private ReadStatus readStatus;
        private bool isSelected;
        private bool isXref;


        public string DrawingName
        {
            get { return drawingName; }
            set
            {
                drawingName = value;
                // The name is passed as a string literal, so renaming the property requires
                // changing this string as well.
                OnPropertyChanged("DrawingName");
            }
        }
        public string DrawingPath
        {
            get { return drawingPath; }
            set
            {
                drawingPath = value;
                OnPropertyChanged("DrawingPath");
            }
        }
        public ReadStatus ReadStatus
        {
            get { return readStatus; }
            set
            {
                readStatus = value;
                // Raises "ReadStatus", so bindings on ReadStatus itself are told
                // of the change.
                OnPropertyChanged("ReadStatus");
            }
        }
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Raises a notification so that bound selection controls refresh when this is set
                // from code.
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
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
        /// isXref defaults to false, so callers listing host drawings can omit it.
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
