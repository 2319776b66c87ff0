// Civil 3D API namespace
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

// AutoCAD API namespace
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

// CommunityToolkit MVVM
using CommunityToolkit.Mvvm;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using System.Windows;
using TordeLor.BatchCreateAlignments;
using System.Collections.Generic;


namespace TordeLor.BatchCreateAlignments
{
    /// <summary>
    /// Holds the settings for one source drawing object that is to be turned into an alignment, so
    /// a UI can bind to it and edit it before creation. It derives from ObservableObject, and each
    /// property setter stores the value and then raises PropertyChanged, so bound controls refresh.
    /// Setters do not compare old and new values, so assigning the same value still raises the
    /// event.
    /// </summary>
    public class NewAligment : ObservableObject
    {
        #region NewAligment constructors  
        /// <summary>
        /// empty NewAligment constructor 
        /// </summary>
        public NewAligment()
        {
            
        }    

        /// <summary>
        /// Fills the identity, naming, style and geometry values from the caller. ReverseDirection,
        /// FilletCurves, OverridePolylineLevels, MinRadiusForCurves, DeleteExisting,
        /// CreateDesignProfile, DesignProfileLevel and IsSelected keep their field defaults.
        /// </summary>
        public NewAligment(ObjectId objectToConvert_, string objectToConvertLayerName_, ConvertToAlignmentType objectTypeToConvert_, string name_, string description_, AlignmentStyle alignmentStyle_, AlignmentLabelSetStyle alignLabelSetStyle_,  List<Point3d> points_)
        {
            // Assigning through the properties raises PropertyChanged for each one, but no handler
            // can be attached while the constructor runs, so these notifications reach nobody.
            ObjectIdToConvert = objectToConvert_;
            ObjectToConvertLayerName = objectToConvertLayerName_;
            ObjectTypeToConvert = objectTypeToConvert_;
            Name = name_;
            Description = description_;
            AlignmentStyle = alignmentStyle_;
            LabelSetStyle = alignLabelSetStyle_;
            // The caller's list reference is stored, not a copy, so later changes the caller makes
            // to that list show up here.
            Points = points_;

        }
        
        #endregion NewAligment constructors  
        /// <summary>
        /// The following sets the visible properties we can change 
        /// after a selection is made further in the UI
        /// </summary>
        #region NewAligment NotifyofchangeProperties      
        private ObjectId objectToConvert;

        /// <summary>
        /// Nullable because the parameterless constructor leaves it unset.
        /// </summary>
        private string? objectToConvertLayerName;

        private ConvertToAlignmentType objectTypeToConvert;

        private bool reverseDirection;

        private string? name;
        private string? description;

        /// <summary>
        /// After the parameterless constructor this and labelSetStyle stay null until they are
        /// assigned through their properties.
        /// </summary>
        private AlignmentStyle alignmentStyle;

        private AlignmentLabelSetStyle labelSetStyle;

        private bool filletCurves;

        private bool overridePolylineLevels;

        /// <summary>
        /// Starts at 20 for every instance; decimal keeps the value exact when a UI edits it.
        /// </summary>
        private decimal minRadiusForCurves = 20;


        /// <summary>
        /// Defaults to true, so a newly made item starts with this option on unless the UI clears
        /// it.
        /// </summary>
        private bool deleteExisting = true;

        private bool createDesignProfile = true;
        /// <summary>
        /// Defaults to 1 and has no constructor parameter, so it can only change through
        /// DesignProfileLevel.
        /// </summary>
        private decimal designProfileLevel = 1;


        /// <summary>
        /// Starts true, so every item built by either constructor begins selected.
        /// </summary>
        private bool isSelected = true;

        /// <summary>
        /// Starts as an empty list, so Points is not null after the parameterless constructor
        /// unless null is later assigned.
        /// </summary>
        private List<Point3d> points = new();

        /// <summary>
        /// ObjectId is a value type that refers to the source entity in the drawing database; this
        /// class only stores it.
        /// </summary>
        public ObjectId ObjectIdToConvert
        {
            get { return objectToConvert; }
            set
            {
                objectToConvert = value;
                // The string must match the property name exactly, or bound controls will not
                // refresh; the same rule holds for every setter below.
                OnPropertyChanged("ObjectIdToConvert");
            }
        }

        public string? ObjectToConvertLayerName
        {
            get { return objectToConvertLayerName; }
            set
            {
                objectToConvertLayerName = value;
                OnPropertyChanged("ObjectToConvertLayerName");
            }
        }

        public ConvertToAlignmentType ObjectTypeToConvert
        {
            get { return objectTypeToConvert; }
            set
            {
                objectTypeToConvert = value;
                OnPropertyChanged("ObjectTypeToConvert");
            }
        }

        public bool ReverseDirection
        {
            get { return reverseDirection; }
            set
            {
                reverseDirection = value;
                OnPropertyChanged("ReverseDirection");
            }
        }

        public string? Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public string? Description
        {
            get { return description; }
            set
            {
                description = value;
                OnPropertyChanged("Description");
            }
        }

        public AlignmentStyle AlignmentStyle
        {
            get { return alignmentStyle; }
            set
            {
                alignmentStyle = value;
                OnPropertyChanged("AlignmentStyle");
            }
        }

        public AlignmentLabelSetStyle LabelSetStyle
        {
            get { return labelSetStyle; }
            set
            {
                labelSetStyle = value;
                OnPropertyChanged("LabelSetStyle");
            }
        }

        public bool FilletCurves
        {
            get { return filletCurves; }
            set
            {
                filletCurves = value;
                OnPropertyChanged("FilletCurves");
            }
        }

        /// <summary>
        /// No range check is made here, so zero or negative values are stored as given.
        /// </summary>
        public decimal MinRadiusForCurves
        {
            get { return minRadiusForCurves; }
            set
            {
                minRadiusForCurves = value;
                OnPropertyChanged("MinRadiusForCurves");
            }
        }

        public bool DeleteExisting
        {
            get { return deleteExisting; }
            set
            {
                deleteExisting = value;
                OnPropertyChanged("DeleteExisting");
            }
        }

        public bool CreateDesignProfile
        {
            get { return createDesignProfile; }
            set
            {
                createDesignProfile = value;
                OnPropertyChanged("CreateDesignProfile");
            }
        }

        public bool OverridePolylineLevels
        {
            get { return overridePolylineLevels; }
            set
            {
                overridePolylineLevels = value;
                OnPropertyChanged("OverridePolylineLevels");
            }
        }

        /// <summary>
        /// Any decimal is accepted here without a limit.
        /// </summary>
        public decimal DesignProfileLevel
        {
            get { return designProfileLevel; }
            set
            {
                designProfileLevel = value;
                OnPropertyChanged("DesignProfileLevel");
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

        /// <summary>
        /// Replacing the list raises PropertyChanged, but adding or removing points in the existing
        /// List&lt;T&gt; raises nothing, so bindings only see a change when a new list is assigned.
        /// </summary>
        public List<Point3d> Points
        {
            get { return points; }
            set
            {
                points = value;
                OnPropertyChanged("Points");
            }
        }

        #endregion NewAligment NotifyofchangeProperties
    }
}
