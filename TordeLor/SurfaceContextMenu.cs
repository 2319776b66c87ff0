/*
 * Adds a right-click menu to Civil 3D surface objects, and each of its items queues a surface
 * style toggle command on the active drawing. Attach builds the menu into the shared static
 * extension and registers it for the Surface class. Detach unregisters that same instance, so
 * Attach must run first for Detach to have anything to remove. Each click handler only sends a
 * command string and does no work itself. The toggle is left to whatever command that string
 * names.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.Civil.DatabaseServices;
using RaldeZa;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace TordeLor
{
    public class SurfaceContextMenu
    {
        /// <summary>
        /// Shared between Attach and Detach, because removal needs the very instance that was
        /// registered, so it is kept in a static field.
        /// </summary>
        private static ContextMenuExtension cme;

        public static void Attach()
        {

            cme = new ContextMenuExtension();
            // A menu item whose text is a single hyphen is drawn as a separator line, which sets
            // this block off from other entries in the surface menu.
            MenuItem seperator = new MenuItem("-");
            cme.MenuItems.Add(seperator);
            MenuItem stylesLabel = new MenuItem("Surface Style Toggles:");
            // Disabled so it shows as a heading that cannot be clicked; the two leading spaces on
            // the items below indent them under it.
            stylesLabel.Enabled = false;
            cme.MenuItems.Add(stylesLabel);

            MenuItem itemTriangles = new MenuItem("  Triangles");
            itemTriangles.Click += new System.EventHandler(OnToggleTriangles);
            cme.MenuItems.Add(itemTriangles);

            MenuItem itemMajorContours = new MenuItem("  Major Contours");
            itemMajorContours.Click += new System.EventHandler(OnToggleMajorContours);
            cme.MenuItems.Add(itemMajorContours);

            MenuItem itemMinorContours = new MenuItem("  Minor Contours");
            itemMinorContours.Click += new System.EventHandler(OnToggleMinorContours);
            cme.MenuItems.Add(itemMinorContours);

            MenuItem itemBorder = new MenuItem("  Border");
            itemBorder.Click += new System.EventHandler(OnToggleBorder);
            cme.MenuItems.Add(itemBorder);

            MenuItem itemSlopes = new MenuItem("  Slopes");
            itemSlopes.Click += new System.EventHandler(OnToggleSlopes);
            cme.MenuItems.Add(itemSlopes);

            MenuItem itemElevations = new MenuItem("  Elevations");
            itemElevations.Click += new System.EventHandler(OnToggleElevations);
            cme.MenuItems.Add(itemElevations);

            MenuItem itemUserContours = new MenuItem("  User Contours");
            itemUserContours.Click += new System.EventHandler(OnToggleUserContours);
            cme.MenuItems.Add(itemUserContours);
            MenuItem itemPoints = new MenuItem("  Points");
            itemPoints.Click += new System.EventHandler(OnTogglePoints);
            cme.MenuItems.Add(itemPoints);

            MenuItem itemSlopeArrows = new MenuItem("  Slope Arrows");
            itemSlopeArrows.Click += new System.EventHandler(OnToggleSlopeArrows);
            cme.MenuItems.Add(itemSlopeArrows);

            MenuItem seperator2 = new MenuItem("-");
            cme.MenuItems.Add(seperator2);

            try
            {
                // Registering against the RX class of Surface makes the menu show when a surface
                // is selected and right-clicked. Any failure is swallowed, so the menu simply does
                // not appear and nothing is reported.
                Autodesk.AutoCAD.ApplicationServices.Application.AddObjectContextMenuExtension(
               RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Surface)), cme);
            }
            catch (System.Exception)
            {
            }

        }

        public static void Detach()
        {
            // Null when Attach never ran, in which case there is nothing to unregister.
            if (null == cme) return;
            try
            {
                // Errors on removal are ignored the same way as on registration.
                Autodesk.AutoCAD.ApplicationServices.Application.RemoveObjectContextMenuExtension(
                  RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Surface)), cme);

            }
            catch (System.Exception)
            {
            }

        }
        #region menu events
        private static void OnToggleTriangles(Object o, EventArgs e)
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            // The underscore prefix asks for the untranslated command name and the dot for the
            // built-in form, and the trailing space acts as Enter so the command runs. The flags
            // activate the document, skip wrapping up an inactive one and turn off echo.
            doc.SendStringToExecute("_.CYVOTOR_SURFTOGGLE_TRIS ", true, false, false);
        }
        private static void OnToggleMajorContours(Object o, EventArgs e)
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            doc.SendStringToExecute("_.CYVOTOR_SURFTOGGLE_CONTSMAJ ", true, false, false);
        }
        private static void OnToggleMinorContours(Object o, EventArgs e)
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            doc.SendStringToExecute("_.CYVOTOR_SURFTOGGLE_CONTSMIN ", true, false, false);
        }
        private static void OnToggleBorder(Object o, EventArgs e)
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            doc.SendStringToExecute("_.CYVOTOR_SURFTOGGLE_BORDER ", true, false, false);
        }
        private static void OnToggleSlopes(Object o, EventArgs e)
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            doc.SendStringToExecute("_.CYVOTOR_SURFTOGGLE_SLOPES ", true, false, false);
        }
        private static void OnToggleElevations(Object o, EventArgs e)
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            doc.SendStringToExecute("_.CYVOTOR_SURFTOGGLE_ELEVATIONS ", true, false, false);
        }
        private static void OnToggleUserContours(Object o, EventArgs e)
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            doc.SendStringToExecute("_.CYVOTOR_SURFTOGGLE_CONTSUSER ", true, false, false);
        }
        private static void OnTogglePoints(Object o, EventArgs e)
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            doc.SendStringToExecute("_.CYVOTOR_SURFTOGGLE_POINTS ", true, false, false);
        }

        /// <summary>
        /// Follows the same pattern as the handlers above and differs only in the command name
        /// sent.
        /// </summary>
        private static void OnToggleSlopeArrows(Object o, EventArgs e)
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            doc.SendStringToExecute("_.CYVOTOR_SURFTOGGLE_SLOPEARROWS ", true, false, false);
        }
        #endregion
    }
}
