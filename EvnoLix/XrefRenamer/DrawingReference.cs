/*
 * Bindable model of one external reference inside a host DrawingFile. It pairs each original value
 * (path, reference name, status) with an edited copy. Assigning DrawingPathNew recomputes
 * DrawingPathChanged, DrawingPathChangeValid and StatusNew. Assigning ReferenceNameNew recomputes
 * ReferenceNameChanged. Path validity comes from CheckPathIsValid, which resolves "." and ".."
 * paths against the host drawing's folder and then checks that the file exists on disk.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;

namespace EvnoLix.XrefRenamer
{
    public class DrawingReference : ObservableObject
    {
        private DrawingFile hostDrawing;

        private string drawingPath;
        /// <summary>
        /// The edited path. It starts equal to drawingPath and is compared with it on every
        /// assignment.
        /// </summary>
        private string drawingPathNew;
        private bool drawingPathChanged;
        private bool drawingPathChangeValid;

        private string referenceName;
        private string referenceNameNew;
        private bool referenceNameChanged;

        private bool renameDrawing;


        private bool isOverlay;
        private bool isNested;
        private string status;
        /// <summary>
        /// The status shown for the edited path. It falls back to status when the edit is undone.
        /// </summary>
        private string statusNew;



        /// <summary>
        /// The setter discards its value, so the host drawing can only be set through the
        /// constructor.
        /// </summary>
        public DrawingFile HostDrawing
        {
            get { return hostDrawing; }
            set
            {

            }
        }
        public string DrawingPath
        {
            get { return drawingPath; }
            set
            {
                drawingPath = value;
                OnPropertyChanged("DrawingPath");
            }
        }
        public string DrawingPathNew
        {
            get { return drawingPathNew; }
            set
            {
                drawingPathNew = value;
                OnPropertyChanged("DrawingPathNew");

                // Plain string equality, so a change in letter case alone counts as a changed
                // path.
                if (drawingPathNew != drawingPath)
                {
                    DrawingPathChanged = true;

                    // Hits the file system on every edit. This must run before the check below,
                    // which reads the freshly set flag.
                    DrawingPathChangeValid = CheckPathIsValid(drawingPathNew);

                    if (!DrawingPathChangeValid)
                    {
                        StatusNew = "New Path Not Found!";
                    }
                    else
                    {
                        StatusNew = "New Path Found";
                    }

                }
                else
                {
                    DrawingPathChanged = false;
                    DrawingPathChangeValid = CheckPathIsValid(drawingPathNew);

                    // Reverting to the original path restores the original status text but still
                    // re-checks existence.
                    StatusNew = Status;
                }

            }
        }
        public bool DrawingPathChanged
        {
            get { return drawingPathChanged; }
            set
            {
                drawingPathChanged = value;
                OnPropertyChanged("DrawingPathChanged");
            }
        }
        public bool DrawingPathChangeValid
        {
            get { return drawingPathChangeValid; }
            set
            {
                drawingPathChangeValid = value;
                OnPropertyChanged("DrawingPathChangeValid");
            }
        }


        public string ReferenceName
        {
            get { return referenceName; }
            set
            {
                referenceName = value;
                OnPropertyChanged("ReferenceName");
            }
        }

        public string ReferenceNameNew
        {
            get { return referenceNameNew; }
            set
            {
                referenceNameNew = value;
                OnPropertyChanged("ReferenceNameNew");

                // Case-sensitive comparison. Typing the original name back clears the changed
                // flag.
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
        public bool ReferenceNameChanged
        {
            get { return referenceNameChanged; }
            set
            {
                referenceNameChanged = value;
                OnPropertyChanged("ReferenceNameChanged");
            }
        }


        public bool RenameDrawing
        {
            get { return renameDrawing; }
            set
            {
                renameDrawing = value;
                OnPropertyChanged("RenameDrawing");
            }
        }


        public bool IsOverlay
        {
            get { return isOverlay; }
            set
            {
                isOverlay = value;
                OnPropertyChanged("IsOverlay");
            }
        }
        public bool IsNested
        {
            get { return isNested; }
            set
            {
                isNested = value;
                OnPropertyChanged("IsNested");
            }
        }
        public string Status
        {
            get { return status; }
            set
            {
                status = value;
                OnPropertyChanged("Status");
            }
        }
        public string StatusNew
        {
            get { return statusNew; }
            set
            {
                statusNew = value;
                OnPropertyChanged("StatusNew");
            }
        }



        /// <summary>
        /// The fields are assigned directly, so no notifications fire here, and the New values
        /// start equal to the originals. hostDrawing must be assigned before the validity check
        /// below, because CheckPathIsValid reads hostDrawing.DrawingPath.
        /// </summary>
        public DrawingReference(DrawingFile hostDrawing_, string drawingPath_, string referenceName_, bool isOverlay_, bool isNested_, string status_)
        {
            hostDrawing = hostDrawing_;
            drawingPath = drawingPath_;
            drawingPathNew = drawingPath_;
            referenceName = referenceName_;
            referenceNameNew = referenceName_;
            isOverlay = isOverlay_;
            isNested = isNested_;
            status = status_;
            statusNew = status_;

            // Set through the property, so this one value does raise a change notification during
            // construction.
            DrawingPathChangeValid = CheckPathIsValid(drawingPath_);
        }

        public bool CheckPathIsValid(string refPath)
        {
            // Splits on backslashes only. A path written with forward slashes falls through to the
            // final branch unchanged.
            string[] splitRefPath = refPath.Split(new string[] { @"\" }, StringSplitOptions.None);
            string[] splitHostPath = hostDrawing.DrawingPath.Split(new string[] { @"\" }, StringSplitOptions.None);

            // Example: host "C:\Proj\Main.dwg" and reference ".\Xref\A.dwg". The host folder parts
            // give "C:/Proj/", the reference parts after "." add "Xref/A.dwg/", and trimming the
            // trailing slash yields "C:/Proj/Xref/A.dwg".
            if (splitRefPath[0] == ".")
            {
                //relative drawing directly within (same dir as) host drawing
                string outputasdas = "";
                // Stops one short of the end so that the host's file name is dropped, leaving only
                // its folder.
                for (int i = 0; i < splitHostPath.Length - 1; i++)
                {
                    outputasdas = outputasdas + splitHostPath[i] + "/";
                }
                for (int i = 1; i < splitRefPath.Length; i++)
                {
                    outputasdas = outputasdas + splitRefPath[i] + "/";
                }
                outputasdas = outputasdas.Remove(outputasdas.Length - 1);



                return System.IO.File.Exists(outputasdas);
            }
            else if (splitRefPath[0] == "..")
            {
                string output = "";
                int upDirCount = 0;
                //first find out how far "up" a level needs to go
                for (int i = 0; i < splitRefPath.Length; i++)
                {
                    if (splitRefPath[i] == "..")
                    {
                        upDirCount++;
                    }
                }

                // Example: host "C:\Proj\Sub\Main.dwg" (4 parts) and reference "..\Lib\B.dwg"
                // (upDirCount 1). The loop runs while i < 2, giving "C:/Proj/". Adding
                // "Lib/B.dwg/" and trimming yields "C:/Proj/Lib/B.dwg".
                for (int i = 0; i < splitHostPath.Length - upDirCount - 1; i++)
                {
                    output = output + splitHostPath[i] + "/";
                }

                // Keeps every segment except "..", including any "." segments, in their original
                // order.
                foreach (string item in splitRefPath)
                {
                    if (item != "..")
                    {
                        output = output + item + "/";
                    }
                }
                output = output.Remove(output.Length - 1);



                return System.IO.File.Exists(output);

            }
            else
            {
                //path exist, unmodified call
                return System.IO.File.Exists(refPath);
            }
        }
    }
}
