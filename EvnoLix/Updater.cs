/*
 * Prints the add-in's name and version to the active document's command line. Both values are read
 * from the ApplicationPackage element of a PackageContents.xml file in the same folder as the
 * executing assembly. CheckForUpdates makes no remote lookup and only repeats this local print.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using System.Reflection;
using System.Xml.Linq;


internal class Updater
{
    public void PrintVersion()
    {
        //get the version from the packageContents.xml
        Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
        Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;

        // The manifest is expected next to the loaded DLL, not in the drawing's folder or the
        // working directory.
        string pcFullName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PackageContents.xml");
        string version = "";
        string name = "";

        try
        {
            XDocument xDoc = XDocument.Load(pcFullName);
            // Takes the first ApplicationPackage element at any depth. With none, version and name
            // stay empty and the message prints only a space.
            XElement appPackage = xDoc.Descendants("ApplicationPackage").FirstOrDefault();

            if (appPackage != null)
            {
                XAttribute ver1 = appPackage.Attribute("AppVersion");
                XAttribute name1 = appPackage.Attribute("Name");
                // Only the version attribute is checked before both values are read.
                if (ver1 != null)
                {

                    version = ver1.Value.Trim();
                    name = name1.Value.Trim();
                }
            }
        }
        catch (Exception e)
        {
            // A failure to load or parse the file prints the exception text and returns before the
            // version lines are written.
            ed.WriteMessage("Version Not Found" + e.ToString());
            return;
        }

        //file version (doc CMD window)
        string localVersion = version;

        //print thisversion
        ed.WriteMessage("\n" + name + " " + localVersion);
        ed.WriteMessage("\nVisit RalsaTec.com to check for a new version");
    }

    public void CheckForUpdates()
    {
        PrintVersion();

    }
}
