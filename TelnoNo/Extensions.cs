using Autodesk.AutoCAD.ApplicationServices.Core;
using ApplicationAcad = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.Runtime;


namespace TelnoNo
{
    public class Extensions : IExtensionApplication
    {
        /// <summary>
        /// Runs when the plug-in assembly is loaded; the message is written only when
        /// a document is open.
        /// </summary>
        public void Initialize()
        {
            var doc = ApplicationAcad.DocumentManager.MdiActiveDocument;
            if (doc != null)
                doc.Editor.WriteMessage("\nTelnoNo loaded.");
        }

        public void Terminate()
        {

        }
    }
}
