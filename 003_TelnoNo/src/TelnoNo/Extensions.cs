using Autodesk.AutoCAD.ApplicationServices.Core;
using ApplicationAcad = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.Runtime;


namespace TelnoNo
{
    public class Extensions : IExtensionApplication
    {
        /// <summary>
        /// Runs when the plug-in assembly is loaded and assumes a document is open, since
        /// MdiActiveDocument is used without a null check.
        /// </summary>
        public void Initialize()
        {
            ApplicationAcad.DocumentManager.MdiActiveDocument.Editor
                .WriteMessage("\nTelnoNo loaded.");
        }

        public void Terminate()
        {

        }
    }
}
