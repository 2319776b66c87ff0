/*
 * Reports the installed plugin's product name and version. It reads the Name and AppVersion
 * attributes of the first ApplicationPackage element in the bundle's PackageContents.xml, under
 * the user's roaming application data folder, and prints them to the command line. CheckForUpdates
 * only calls PrintVersion.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using System;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;

class Updater
{
    public void PrintVersion()
    {
        var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        var editor = doc.Editor;

        string manifest = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
            + @"\Autodesk\ApplicationPlugins\RalsaTecFree.bundle\PackageContents.xml";

        string currentVersion = string.Empty;
        string currentProduct = string.Empty;

        try
        {
            // A missing or malformed manifest throws here; the catch prints the exception text and
            // returns without the version line.
            var doc2 = XDocument.Load(manifest);
            var app = doc2.Descendants("ApplicationPackage").FirstOrDefault();
            if (app != null)
            {
                var verAttr = app.Attribute("AppVersion");
                var nameAttr = app.Attribute("Name");
                if (verAttr != null)
                {
                    currentVersion = verAttr.Value.Trim();
                    // When AppVersion is present but Name is not, nameAttr is null, and the
                    // resulting exception is handled by the same catch.
                    currentProduct = nameAttr.Value.Trim();
                }
            }
        }
        catch (Exception ex)
        {
            editor.WriteMessage("Version Not Found" + ex.ToString());
            return;
        }
        editor.WriteMessage("\n" + currentProduct + " " + currentVersion);
        editor.WriteMessage("\nVisit RalsaTec.com to check for a new version");
    }



    /// <summary>
    /// Legacy check kept for compatibility with commands; will print version/product.
    /// </summary>
    public void CheckForUpdates()
    {
        PrintVersion();
    }
}
