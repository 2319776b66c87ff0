/*
 * Holds the inputs and results of one tailings deposition run as observable properties, each
 * setter raising PropertyChanged with its own name. RunDeposition checks that the base surface,
 * spigots, grid spacing and grade are set. It then gets the deposition surface and starts an empty
 * DepositionPoints collection. GetDepositionSurface returns the existing DepositionSurface if
 * there is one. Otherwise it locks the document, creates a TIN surface with the chosen or first
 * available style, and finds that surface again in the list returned by
 * C3Dobjects.GetSurfaces(true). Only RunDeposition stores the result in DepositionSurface.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.DatabaseServices;
using CommunityToolkit.Mvvm.ComponentModel;
using TordeLorActions.Events;
using TordeLor.Interfaces;
using TordeLor.tailings_tool.Entities;
using TordeLor.tailings_tool.Views.SubViews;
using TordeLor_.HorizontalAlignment;
using TordeLor_.Settings;
using CYVOTOR25XUtils;
using CYVOTOR25XObjects;
using Exception = System.Exception;
using static TordeLor.Libraries.Surfaces.Surfaces;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.Colors;

namespace TordeLor.TailingsTool;

public class Deposition : ObservableObject
{
    private ObjectId objectId = ObjectId.Null;
    public ObjectId ObjectId
    {
        get { return objectId; }
        set
        {
            objectId = value;
            OnPropertyChanged("ObjectId");
        }
    }
    private string? name = null;
    public string? Name
    {
        get { return name; }
        set
        {
            name = value;
            OnPropertyChanged("Name");
        }
    }
    private string? description;
    public string? Description
    {
        get { return description; }
        set
        {
            description = value;
            OnPropertyChanged("Description");
        }
    }
    private ObjectId analysisExtentPolylineId;
    public ObjectId AnalysisExtentPolylineId
    {
        get { return analysisExtentPolylineId; }
        set
        {
            analysisExtentPolylineId = value;
            OnPropertyChanged("AnalysisExtentPolylineId");
        }
    }
    private CogoPointCollection? spigots;
    public CogoPointCollection? Spigots
    {
        get { return spigots; }
        set
        {
            spigots = value;
            OnPropertyChanged("Spigots");
        }
    }
    /// <summary>
    /// The default is 1. RunDeposition rejects 0 but lets negative values through.
    /// </summary>
    private double depositionGridSpacing = 1;
    public double DepositionGridSpacing
    {
        get { return depositionGridSpacing; }
        set
        {
            depositionGridSpacing = value;
            OnPropertyChanged("DepositionGridSpacing");
        }
    }
    /// <summary>
    /// The default is 1. As with spacing, RunDeposition rejects only 0.
    /// </summary>
    private double depositionGrade = 1;
    public double DepositionGrade
    {
        get { return depositionGrade; }
        set
        {
            depositionGrade = value;
            OnPropertyChanged("DepositionGrade");
        }
    }
    private SurfaceStatic? baseSurface;
    public SurfaceStatic? BaseSurface
    {
        get { return baseSurface; }
        set
        {
            baseSurface = value;
            OnPropertyChanged("BaseSurface");
        }
    }
    private SurfaceStatic? depositionSurface;
    public SurfaceStatic? DepositionSurface
    {
        get { return depositionSurface; }
        set
        {
            depositionSurface = value;
            OnPropertyChanged("DepositionSurface");
        }
    }
    private SurfaceStyle? depositionSurfaceStyle;
    public SurfaceStyle? DepositionSurfaceStyle
    {
        get { return depositionSurfaceStyle; }
        set
        {
            depositionSurfaceStyle = value;
            OnPropertyChanged("DepositionSurfaceStyle");
        }
    }
    private Point3dCollection? depositionPoints;
    public Point3dCollection? DepositionPoints
    {
        get { return depositionPoints; }
        set
        {
            depositionPoints = value;
            OnPropertyChanged("DepositionPoints");
        }
    }
    private ObjectId depositionExtent;
    public ObjectId DepositionExtent
    {
        get { return depositionExtent; }
        set
        {
            depositionExtent = value;
            OnPropertyChanged("DepositionExtent");
        }
    }

    // ---------------------------
    // Constructor Region
    // ---------------------------
    #region Constructor Region
    public Deposition()
    {
    }

    /// <summary>
    /// Each assignment goes through its setter, so every one raises PropertyChanged.
    /// </summary>
    public Deposition(ObjectId objectId, string? name, string? description, bool isSelected)
    {
        ObjectId = objectId;
        Name = name;
        Description = description;
    }
    #endregion

    // ---------------------------
    // RunDeposition Method Region
    // ---------------------------
    #region RunDeposition Method Region
    public bool RunDeposition()
    {
        // Returns false when any input is missing. For example, a spigot collection with 0 points
        // fails here before any surface is created.
        if (BaseSurface == null || Spigots == null || Spigots.Count == 0 || DepositionGridSpacing == 0 || DepositionGrade == 0)
        {
            return false;
        }
        // The Name and Description properties become the new surface's name and description.
        // Because an existing DepositionSurface is returned as is, repeat runs reuse the same
        // surface.
        DepositionSurface = GetDepositionSurface(Name, Description);
        // Each run replaces the point collection with a new, empty one.
        DepositionPoints = new Point3dCollection();


        return true;
    }

    #endregion

    // ---------------------------
    // GetDepositionSurface Method Region
    // ---------------------------
    #region GetDepositionSurface Method Region
    public SurfaceStatic? GetDepositionSurface(string? surfaceName, string? surfaceDescription)
    {
        if (DepositionSurface != null) return DepositionSurface;
        SurfaceStatic? depositionSurface = null;
        ObjectId depoSurfaceObjectId = ObjectId.Null;
        CivilDocument civilDocument = CivilApplication.ActiveDocument;
        Document document = Application.DocumentManager.MdiActiveDocument;
        Database db = document.Database;
        // Creating a surface writes to the drawing, and from a palette's context that needs a
        // document lock. The lock is released after the transaction is disposed.
        DocumentLock docLock = document.LockDocument();
        using (Transaction transaction = db.TransactionManager.StartTransaction())
        {
            try
            {
                // With no style chosen, the drawing's first surface style is used and remembered.
                // If that fails, the exception goes to the message box below and no surface is
                // made.
                if (DepositionSurfaceStyle == null)
                    DepositionSurfaceStyle = transaction.GetObject(civilDocument.Styles.SurfaceStyles[0],
                    OpenMode.ForRead) as SurfaceStyle;
                depoSurfaceObjectId = TinSurface.Create(surfaceName, DepositionSurfaceStyle.ObjectId);
            }
            catch (Exception ex)
            {
                // The ID stays Null after an error, so the method returns null.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }

            // The transaction is committed whether or not creation succeeded.
            transaction.Commit();

            if (depoSurfaceObjectId != ObjectId.Null)
            {
                var surfaces = C3Dobjects.GetSurfaces(true);
                // FirstOrDefault gives null when no returned surface has the new ID.
                depositionSurface = surfaces.Where(x => x.ObjectId == depoSurfaceObjectId).FirstOrDefault();
            }
        }
        docLock.Dispose();
        return depositionSurface;
    }
    #endregion


}
