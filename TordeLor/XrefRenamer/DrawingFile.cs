using CommunityToolkit.Mvvm.ComponentModel;

namespace TordeLor.XrefRenamer
{
    /// <summary>
    /// Encapsulates a Drawing's attributes.
    /// This class is bound to DrawingFileList DataGrid.
    /// It allows it to receive programmatic updates.
    /// Note - class must be Public or datagrid will NOT see it.
    /// </summary>
    public class DrawingFile : ObservableObject
    {

        //These are the attributes of DrawingFile that are exposed to the DataGrid via getters.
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
                OnPropertyChanged("ReadStatus");
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsXref
        {
            get
            {
                return isXref;
            }
            set
            {
                isXref = value;
                OnPropertyChanged("IsXref");
            }
        }


        //Constructor:
        public DrawingFile(string drawingName_, string drawingPath_, bool isSelected_, bool isXref_ = false) //isXref is OPTIONAL
        {
            // Fields are set directly so that no change notifications are raised during
            // construction.
            drawingName = drawingName_;
            drawingPath = drawingPath_;
            isSelected = isSelected_;
            isXref = isXref_;
        }

    }//DrawingFile

}//ns
