/*
 * Changes AutoCAD system variables for the length of a batch run and puts them back afterwards.
 * The constructor saves six variables and then sets FILEDIA and CMDDIA to 0. Dispose writes all
 * six saved values back, so the object is meant to wrap, in a using block, the work that must not
 * open dialogs. Failures on either side are only reported through the optional logger.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using System;

namespace TordeLor.FinalExporter
{
    /// <summary>
    /// Manages suppression of AutoCAD dialogs and prompts during batch processing
    /// </summary>
    public class AutoCADDialogSuppressor : IDisposable
    {
        private readonly Database db;
        /// <summary>
        /// These snapshots are taken once, in the constructor. If a variable reads back null or as
        /// a type other than short, the fallback after ?? is kept instead, e.g. 1 for FILEDIA.
        /// </summary>
        private readonly short originalFileDia;
        private readonly short originalCmdDia;
        private readonly short originalAttDia;
        private readonly short originalAttReq;
        private readonly short originalExpert;
        private readonly short originalSDI;
        private readonly Action<string> logger;

        public AutoCADDialogSuppressor(Database db, Action<string> logger = null)
        {
            this.db = db;
            this.logger = logger;

            // Store original values
            originalFileDia = (Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("FILEDIA") as short?) ?? (short)1;
            originalCmdDia = (Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CMDDIA") as short?) ?? (short)1;
            originalAttDia = (Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("ATTDIA") as short?) ?? (short)0;
            originalAttReq = (Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("ATTREQ") as short?) ?? (short)1;
            originalExpert = (Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("EXPERT") as short?) ?? (short)0;
            originalSDI = (Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("SDI") as short?) ?? (short)0;

            // Suppress dialogs
            SuppressDialogs();
        }

        /// <summary>
        /// Only FILEDIA and CMDDIA are set to 0; ATTDIA, ATTREQ, EXPERT and SDI are saved and
        /// restored but not changed here. A failure is logged as a warning and the constructor
        /// still completes, so the caller goes on with dialogs possibly still enabled.
        /// </summary>
        private void SuppressDialogs()
        {
            try
            {
                // No native dialogs (FILEDIA = 0)
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("FILEDIA", 0);

                // No command line dialogs (CMDDIA = 0)
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("CMDDIA", 0);

                logger?.Invoke("    Dialog suppression enabled");
            }
            catch (Exception ex)
            {
                logger?.Invoke($"    Warning: Failed to suppress dialogs: {ex.Message}");
            }
        }

        /// <summary>
        /// All six writes share one try block, so if one throws, the variables after it keep their
        /// current values and only a warning is logged.
        /// </summary>
        private void RestoreDialogs()
        {
            try
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("FILEDIA", originalFileDia);
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("CMDDIA", originalCmdDia);
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("ATTDIA", originalAttDia);
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("ATTREQ", originalAttReq);
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("EXPERT", originalExpert);
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("SDI", originalSDI);

                logger?.Invoke("    Dialog suppression restored");
            }
            catch (Exception ex)
            {
                logger?.Invoke($"    Warning: Failed to restore dialog settings: {ex.Message}");
            }
        }

        /// <summary>
        /// There is no disposed check, so a second call writes the saved values again.
        /// </summary>
        public void Dispose()
        {
            RestoreDialogs();
        }
    }
}
