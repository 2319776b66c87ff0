/*
 * Models one external drawing reference inside a host drawing as an observable row for a rename
 * UI. The constructor copies the path, reference name and status into matching "New" values.
 * Editing a New value compares it with the original and updates the changed flags. For the path,
 * it also re-checks whether the file exists and sets StatusNew. The checks resolve references
 * starting with "." or ".." against the host drawing's folder, so the host and its DrawingPath
 * must be available before any check runs, including the one in the constructor.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Windows;

namespace DaldaVel.XrefRenamer
{
    public class DrawingReference : ObservableObject
    {
        /// <summary>
        /// Assigned only by the constructor; it supplies the base folder for resolving relative
        /// reference paths.
        /// </summary>
        DrawingFile hostDrawing;

        public DrawingFile HostDrawing
        {
            get { return hostDrawing; }
            set { }
        }
        string drawingPath;
        public string DrawingPath
        {
            get { return drawingPath; }
            set
            {
                drawingPath = value;
                OnPropertyChanged(nameof(DrawingPath));
            }
        }
        string drawingPathNew;
        public string DrawingPathNew
        {
            get { return drawingPathNew; }
            set
            {
                drawingPathNew = value;
                OnPropertyChanged(nameof(DrawingPathNew));

                // String inequality is ordinal, so a path differing only in letter case counts as
                // changed and is re-checked.
                if (drawingPathNew != drawingPath)
                {
                    
                    DrawingPathChanged = true;
                    DrawingPathChangeValid = CheckPathIsValid(drawingPathNew);
                    if (DrawingPathChangeValid != true)
                        StatusNew = "New Path Not Found!";
                    else
                        StatusNew = "New Path Found";
                }
                else
                {
                    DrawingPathChanged = false;
                    DrawingPathChangeValid = CheckPathIsValid(drawingPathNew);
                    // Reverting to the original path restores the original status text instead of
                    // a found/not-found message.
                    StatusNew = Status;
                }
            }
        }

        bool drawingPathChanged;
        public bool DrawingPathChanged
        {
            get { return drawingPathChanged; }
            set
            {
                drawingPathChanged = value;
                OnPropertyChanged(nameof(DrawingPathChanged));
            }
        }
        /// <summary>
        /// Starts false until the constructor checks the original path.
        /// </summary>
        bool drawingPathChangeValid = false;
        public bool DrawingPathChangeValid
        {
            get { return drawingPathChangeValid; }
            set
            {
                drawingPathChangeValid = value;
                OnPropertyChanged(nameof(DrawingPathChangeValid));
            }
        }
        string referenceName;
        public string ReferenceName
        {
            get { return referenceName; }
            set
            {
                referenceName = value;
                OnPropertyChanged(nameof(ReferenceName));
            }
        }
        string referenceNameNew;
        public string ReferenceNameNew
        {
            get { return referenceNameNew; }
            set
            {
                referenceNameNew = value;
                OnPropertyChanged(nameof(ReferenceNameNew));

                // Setting the name back to the original value clears the changed flag again.
                if (referenceNameNew != referenceName)
                {
                    ReferenceNameChanged = true;
                }
                else
                {
                    ReferenceNameChanged = false;
                }
            }
        }
        bool referenceNameChanged;
        public bool ReferenceNameChanged
        {
            get { return referenceNameChanged; }
            set
            {
                referenceNameChanged = value;
                OnPropertyChanged(nameof(ReferenceNameChanged));
            }
        }
        bool renameDrawing;
        public bool RenameDrawing
        {
            get { return renameDrawing; }
            set
            {
                renameDrawing = value;
                OnPropertyChanged(nameof(RenameDrawing));
            }
        }
        bool isOverlay;
        public bool IsOverlay
        {
            get { return isOverlay; }
            set
            {
                isOverlay = value;
                OnPropertyChanged(nameof(IsOverlay));
            }
        }
        bool isNested;
        public bool IsNested
        {
            get { return isNested; }
            set
            {
                isNested = value;
                OnPropertyChanged(nameof(IsNested));
            }
        }
        string status;
        public string Status
        {
            get { return status; }
            set
            {
                status = value;
                OnPropertyChanged(nameof(Status));
            }
        }
        string statusNew;
        public string StatusNew
        {
            get { return statusNew; }
            set
            {
                statusNew = value;
                OnPropertyChanged(nameof(StatusNew));
            }
        }
        public DrawingReference(DrawingFile hostDrawing_, string drawingPath_, string referenceName_, bool isOverlay_, bool isNested_, string status_)
        {
            hostDrawing = hostDrawing_;
            drawingPath = drawingPath_;
            // The New values start equal to the originals, so both changed flags begin false.
            drawingPathNew = drawingPath_;
            referenceName = referenceName_;
            referenceNameNew = referenceName_;
            isOverlay = isOverlay_;
            isNested = isNested_;
            status = status_;
            statusNew = status_;
            // Runs after hostDrawing is assigned, because the check reads the host's path.
            // Assigning through the property also raises PropertyChanged.
            DrawingPathChangeValid = CheckPathIsValid(drawingPath_);

        }
        /// <summary>
        /// Both refPath and the host's DrawingPath must be non-null, since both are split on
        /// backslashes only. For a reference starting with ".", the segments after it are appended
        /// to the host's folder, which is the host path minus its file name. For example, host
        /// C:\A\B\h.dwg and .\x\r.dwg give C:/A/B/x/r.dwg. Paths without a leading "." or ".." are
        /// passed to File.Exists unchanged.
        /// </summary>
        public bool CheckPathIsValid(string refPath)
        {
            string[] arrRefPath = refPath.Split(new string[] { @"\" }, StringSplitOptions.None);
            string[] arrHostPath = hostDrawing.DrawingPath.Split(new string[] { @"\" }, StringSplitOptions.None);

            if (arrRefPath[0] == ".")
            {
                string newRefPath = "";
                for (int i = 0; i < arrHostPath.Length - 1; i++)
                {
                    newRefPath = newRefPath + arrHostPath[i] + "/";
                }
                for (int j = 1; j < arrRefPath.Length; j++)
                {
                    newRefPath = newRefPath + arrRefPath[j] + "/";
                }

                // Removes the slash appended after the last segment.
                newRefPath = newRefPath.Remove(newRefPath.Length - 1);

                return System.IO.File.Exists(newRefPath);
            }
            else if (arrRefPath[0] == "..")
            {
                string newRefPath = "";
                // Counts every ".." segment anywhere in the reference, then drops that many
                // folders plus the file name from the host path. For example, host C:\A\B\h.dwg
                // and ..\x\r.dwg give count 1, which keeps C:/A/ and appends x/r.dwg to form
                // C:/A/x/r.dwg.
                int count = 0;
                for (int i = 0; i < arrRefPath.Length; i++)
                {
                    if (arrRefPath[i] == "..") count++;
                }
                for (int i = 0; i < arrHostPath.Length - count - 1; i++)
                {
                    newRefPath = newRefPath + arrHostPath[i] + "/";
                }
                //this will check for additional folder notation
                foreach (string path in arrRefPath)
                {
                    if (path != "..") newRefPath = newRefPath + path + "/";
                }

                newRefPath = newRefPath.Remove(newRefPath.Length - 1);

                return System.IO.File.Exists(newRefPath);
            }
            else return System.IO.File.Exists(refPath);
        }
    }
}
