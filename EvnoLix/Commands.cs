/*
 * Registers the add-in's AutoCAD commands under the CYVOTOR group. Each command method builds a
 * new helper object (updater, geometry, layer, text or drawing-management tools) and makes one
 * call on it, so no state carries over between runs. CommandFlags.Modal commands run in the active
 * document's context, while CommandFlags.Session commands run in the application context. The
 * internal commands class is a resource accessor: it creates one ResourceManager on first use and
 * reads four named strings with an optional culture override.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using static System.Net.Mime.MediaTypeNames;
using System.Security.Cryptography;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using System.Windows;
using DaldaVel;
using TordeLor;


namespace EvnoLix
{
    /// <summary>
    /// AutoCAD finds these handlers through their CommandMethod attributes. The method names only
    /// mirror the global command names and are not what gets typed.
    /// </summary>
    public class Commands
    {
        
        /// <summary>
        /// "CYVOTOR" is the command group; the second argument is the global name typed at the
        /// command line.
        /// </summary>
        [CommandMethod("CYVOTOR", "CYVOTOR_CHECKFORUPDATES", CommandFlags.Modal)]
        public void CYVOTOR_CHECKFORUPDATES()
        {
            // A new Updater is made for each run. This command and CYVOTOR_GETVERSION end in the
            // same PrintVersion output, because CheckForUpdates only calls PrintVersion.
            Updater updateME = new Updater();
            updateME.CheckForUpdates();

        }
        [CommandMethod("CYVOTOR", "CYVOTOR_GETVERSION", CommandFlags.Modal)]
        public void CYVOTOR_GETVERSION()
        {
            Updater updateME = new Updater();
            updateME.PrintVersion();

        }

        /// <summary>
        /// CommandFlags.Session runs the handler in the application execution context rather than a
        /// single document's context.
        /// </summary>
        [CommandMethod("CYVOTOR", "CYVOTOR_MERGEPOLYGONS", CommandFlags.Session)]
        public void CYVOTOR_MERGEPOLYGONS()
        {
            GeometryTools geometryTools = new GeometryTools();
            geometryTools.MergePolygons();

        }
        [CommandMethod("CYVOTOR", "CYVOTOR_LINECONNECTORACAD", CommandFlags.Session)]
        public void CYVOTOR_LINECONNECTORACAD()
        {
            GeometryTools geometryTools = new GeometryTools();
            geometryTools.lineConnectorACAD();

        }

        /// <summary>
        /// Modal, unlike the layer prefix and suffix commands below, which are Session commands.
        /// </summary>
        [CommandMethod("CYVOTOR", "CYVOTOR_LAYEXPORTTODXF", CommandFlags.Modal)]
        public void CYVOTOR_LAYEXPORTTODXF()
        {
            LayerTools layerTools = new LayerTools();
            layerTools.ExportLayersToDXF();
        }
        /// <summary>
        /// CYVOTOR_LAYSUF and CYVOTOR_LAYPRE call the same LayerAppender and differ only in its
        /// flag: false here, true in CYVOTOR_LAYPRE.
        /// </summary>
        [CommandMethod("CYVOTOR", "CYVOTOR_LAYSUF", CommandFlags.Session)]
        public void CYVOTOR_LAYSUF()
        {
            LayerTools layerTools = new LayerTools();
            layerTools.LayerAppender(false);
        }
        [CommandMethod("CYVOTOR", "CYVOTOR_LAYPRE", CommandFlags.Session)]
        public void CYVOTOR_LAYPRE()
        {
            LayerTools layerTools = new LayerTools();
            layerTools.LayerAppender(true);
        }
        [CommandMethod("CYVOTOR", "CYVOTOR_COPYTEXTCONTENTS", CommandFlags.Session)]
        public void CYVOTOR_COPYTEXTCONTENTS()
        {
            TextTools textTools = new TextTools();
            textTools.CopyTextToAnotherText();

        }
        [CommandMethod("CYVOTOR", "CYVOTOR_STRIPTEXTFORMATTING", CommandFlags.Session)]
        public void CYVOTOR_STRIPTEXTFORMATTING()
        {
            TextTools textTools = new TextTools();
            textTools.RemoveMTextFormatting();

        }
        [CommandMethod("CYVOTOR", "CYVOTOR_RESETSCALESACAD", CommandFlags.Modal)]
        public void CYVOTOR_RESETSCALESACAD()
        {
            DrawingManagementTools drawingManagementTools = new DrawingManagementTools();
            drawingManagementTools.ResetScalesACAD();
        }
        /// <summary>
        /// The same command name string is passed as the second base-constructor argument of
        /// XrefRenamerPaletteSet.
        /// </summary>
        [CommandMethod("CYVOTOR", "CYVOTOR_DWGXREFREPATHER", CommandFlags.Modal)]
        public void CYVOTOR_DWGXREFREPATHER()
        {
            DrawingManagementTools drawingManagementTools = new DrawingManagementTools();
            drawingManagementTools.XrefRepather();
        }

        [CommandMethod("CYVOTOR", "CYVOTOR_SWAPOBJECTIDS", CommandFlags.Session)]
        public void CYVOTOR_SWAPOBJECTIDS()
        {


            DrawingManagementTools drawingManagementTools = new DrawingManagementTools();
            drawingManagementTools.SwapObjectIds();

        }



    }

    /// <summary>
    /// Strongly typed accessor for the EvnoLix.Commands resource table; the resource names below
    /// must match entries in that table.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class commands
    {

        /// <summary>
        /// Created on the first ResourceManager read and reused for every later lookup.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Null until Culture is set. ResourceManager.GetString with a null culture uses the
        /// current UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal commands()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    // The base name "EvnoLix.Commands" is looked up in the assembly that holds the
                    // public Commands class, which is also the assembly of this class.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EvnoLix.Commands", typeof(Commands).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            // Changes the culture for every later string lookup through this class.
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// ResourceManager.GetString returns null when the table has no entry under this name. The
        /// same applies to the three properties below.
        /// </summary>
        internal static string MyCommandLocal
        {
            get
            {
                return ResourceManager.GetString("MyCommandLocal", resourceCulture);
            }
        }

        internal static string MyLispFunctionLocal
        {
            get
            {
                return ResourceManager.GetString("MyLispFunctionLocal", resourceCulture);
            }
        }

        internal static string MyPickFirstLocal
        {
            get
            {
                return ResourceManager.GetString("MyPickFirstLocal", resourceCulture);
            }
        }

        internal static string MySessionCmdLocal
        {
            get
            {
                return ResourceManager.GetString("MySessionCmdLocal", resourceCulture);
            }
        }
    }
}
