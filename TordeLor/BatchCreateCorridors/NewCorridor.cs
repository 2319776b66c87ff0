/*
 * Holds one row of the batch corridor grid: the chosen profile, assembly, target surface and
 * styles plus text settings for the optional corridor surface. Every property raises
 * PropertyChanged through ObservableObject, so changes made in the grid and values the view model
 * writes back during creation, such as the layer and resolved surface name, reach the bound view.
 * The view model builds default rows through the full constructor and reads every field when
 * creating the corridor.
 */
using Autodesk.Civil.DatabaseServices.Styles;
using CommunityToolkit.Mvvm.ComponentModel;

namespace TordeLor.BatchCreateCorridors
{
    
    public class NewCorridor : ObservableObject
    {
        /// <summary>
        /// Leaves every reference null and the flag false; a row in that state is skipped at
        /// creation because its profile is null.
        /// </summary>
        public NewCorridor()
        {
        }

        /// <summary>
        /// Arguments go straight into the backing fields, so construction raises no PropertyChanged
        /// events.
        /// </summary>
        public NewCorridor(
            ProfileStatic corridorProfile_,
            AssemblyStatic corridorAssembly_,
            double corridorStartStation_,
            double corridorEndStation_,
            SurfaceStatic corridorSurfaceTarget_,
            string corridorName_,
            CorridorStyle corridorStyle_,
            CodeSetStyle corridorCodeSetStyle_,
            string corridorLayer_,
            bool corridorNeedsSurface_,
            string corridorSurfaceName_,
            string corridorSurfaceDefineLinks_,
            string corridorSurfaceDefineStrings_,
            SurfaceStyle corridorSurfaceStyle_
            )
        {
            // Required: its AlignmentId also supplies the corridor's baseline alignment.
            corridorProfile = corridorProfile_;
            corridorAssembly = corridorAssembly_;
            corridorStartStation = corridorStartStation_;
            corridorEndStation = corridorEndStation_;
            corridorSurfaceTarget = corridorSurfaceTarget_;
            corridorName = corridorName_;
            corridorStyle = corridorStyle_;
            corridorCodeSetStyle = corridorCodeSetStyle_;
            corridorLayer = corridorLayer_;
            corridorNeedsSurface = corridorNeedsSurface_;
            corridorSurfaceName = corridorSurfaceName_;
            corridorSurfaceDefineLinks =corridorSurfaceDefineLinks_;
            corridorSurfaceDefineStrings =corridorSurfaceDefineStrings_;
            corridorSurfaceStyle = corridorSurfaceStyle_;
        }

        ProfileStatic corridorProfile;
        public ProfileStatic CorridorProfile
        {
            get { return corridorProfile; }
            set
            {
                corridorProfile = value;
                OnPropertyChanged(nameof(CorridorProfile));
            }
        }

        /// <summary>
        /// Required; its Links and Strings decide which surface codes typed by the user are
        /// accepted.
        /// </summary>
        AssemblyStatic corridorAssembly;
        public AssemblyStatic CorridorAssembly
        {
            get { return corridorAssembly; }
            set
            {
                corridorAssembly = value;
                OnPropertyChanged(nameof(CorridorAssembly));
            }
        }

        /// <summary>
        /// Seeded by AddCorridor from the first alignment's start station, with the end station
        /// below taken from the same alignment.
        /// </summary>
        double corridorStartStation;
        public double CorridorStartStation
        {
            get { return corridorStartStation; }
            set
            {
                corridorStartStation = value;
                OnPropertyChanged(nameof(CorridorStartStation));
            }
        }

        double corridorEndStation;
        public double CorridorEndStation
        {
            get { return corridorEndStation; }
            set
            {
                corridorEndStation = value;
                OnPropertyChanged(nameof(CorridorEndStation));
            }
        }

        /// <summary>
        /// Required even when no corridor surface is wanted; the one surface is assigned to every
        /// surface target of the corridor.
        /// </summary>
        SurfaceStatic corridorSurfaceTarget;
        public SurfaceStatic CorridorSurfaceTarget
        {
            get { return corridorSurfaceTarget; }
            set
            {
                corridorSurfaceTarget = value;
                OnPropertyChanged(nameof(CorridorSurfaceTarget));
            }
        }

        /// <summary>
        /// Must not match an existing corridor name; it also drives the layer, baseline and region
        /// name formats and replaces the "&lt;UseCorridorName&gt;" placeholder.
        /// </summary>
        string corridorName;
        public string CorridorName
        {
            get { return corridorName; }
            set
            {
                corridorName = value;
                OnPropertyChanged(nameof(CorridorName));
            }
        }

        CorridorStyle corridorStyle;
        public CorridorStyle CorridorStyle
        {
            get { return corridorStyle; }
            set
            {
                corridorStyle = value;
                OnPropertyChanged(nameof(CorridorStyle));
            }
        }
        /// <summary>
        /// Required for creation, like the corridor style above it.
        /// </summary>
        CodeSetStyle corridorCodeSetStyle;
        public CodeSetStyle CorridorCodeSetStyle
        {
            get { return corridorCodeSetStyle; }
            set
            {
                corridorCodeSetStyle = value;
                OnPropertyChanged(nameof(CorridorCodeSetStyle));
            }
        }

        /// <summary>
        /// Overwritten during creation with a name derived from the corridor name before the layer
        /// is made, so the seeded text does not survive.
        /// </summary>
        string corridorLayer;
        public string CorridorLayer
        {
            get { return corridorLayer; }
            set
            {
                corridorLayer = value;
                OnPropertyChanged(nameof(CorridorLayer));
            }
        }

        /// <summary>
        /// The surface name, link codes and point codes are read only when this is true.
        /// </summary>
        bool corridorNeedsSurface;
        public bool CorridorNeedsSurface
        {
            get { return corridorNeedsSurface; }
            set
            {
                corridorNeedsSurface = value;
                OnPropertyChanged(nameof(CorridorNeedsSurface));
            }
        }

        /// <summary>
        /// Any "&lt;UseCorridorName&gt;" in this text is replaced with the corridor name during
        /// creation and written back here.
        /// </summary>
        string corridorSurfaceName;
        public string CorridorSurfaceName
        {
            get { return corridorSurfaceName; }
            set
            {
                corridorSurfaceName = value;
                OnPropertyChanged(nameof(CorridorSurfaceName));
            }
        }

        /// <summary>
        /// Comma-separated link codes, seeded as "Top"; codes not present in the assembly's links
        /// are dropped.
        /// </summary>
        string corridorSurfaceDefineLinks;
        public string CorridorSurfaceDefineLinks
        {
            get { return corridorSurfaceDefineLinks; }
            set
            {
                corridorSurfaceDefineLinks = value;
                OnPropertyChanged(nameof(CorridorSurfaceDefineLinks));
            }
        }

        /// <summary>
        /// Comma-separated point codes for surface feature lines, seeded as "P2"; codes missing
        /// from the assembly's strings are dropped.
        /// </summary>
        string corridorSurfaceDefineStrings;
        public string CorridorSurfaceDefineStrings
        {
            get { return corridorSurfaceDefineStrings; }
            set
            {
                corridorSurfaceDefineStrings = value;
                OnPropertyChanged(nameof(CorridorSurfaceDefineStrings));
            }
        }

        /// <summary>
        /// Checked for null on every row, so a missing surface style blocks the corridor even when
        /// no surface is requested.
        /// </summary>
        SurfaceStyle corridorSurfaceStyle;
        public SurfaceStyle CorridorSurfaceStyle
        {
            get { return corridorSurfaceStyle; }
            set
            {
                corridorSurfaceStyle = value;
                OnPropertyChanged(nameof(CorridorSurfaceStyle));
            }
        }
    }
}
