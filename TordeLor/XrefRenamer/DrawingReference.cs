/*
 * Holds one external reference found in a host drawing as a bindable row: the original path and
 * name read from the drawing, alongside editable new values, flags and a pending status. Writing
 * DrawingPathNew compares it with the original path, resolves it against the host drawing's folder
 * through CheckPathIsValid, and sets DrawingPathChanged, DrawingPathChangeValid and StatusNew to
 * match. Every setter raises a property-change notification so a bound grid refreshes. The host
 * drawing is fixed at construction and needs a DrawingPath, because path checks split it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;

namespace TordeLor.XrefRenamer
{
    public class DrawingReference : ObservableObject
    {
        //These are the attributes of DrawingReference that are exposed to the DataGrid via getters.
        private DrawingFile hostDrawing;
        private string drawingPath;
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
        private string statusNew;

        public DrawingFile HostDrawing
        {
            get { return hostDrawing; }
            // Assignments are ignored, so a binding or caller writing HostDrawing leaves the
            // constructor's value in place.
            set { } //This should never need to change.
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

                // Example: original "..\B\x.dwg" and new "D:\New\x.dwg" differ, so the change flag
                // is set and StatusNew reports whether the new file exists; setting the value back
                // to the original clears the flag and restores StatusNew to Status.
                if (drawingPathNew != drawingPath)
                {
                    DrawingPathChanged = true;
                    DrawingPathChangeValid = CheckPathIsValid(drawingPathNew);
                    if (!DrawingPathChangeValid)
                    {
                        StatusNew = "New Path Not Found!"; //USER could change the DWG Reference Path, so we update the ststus arrt that as well.
                    }
                    else
                    {
                        StatusNew = "New Path Found";
                    }
                } else {
                    DrawingPathChanged = false;
                    // Validity is rechecked even for an unchanged path, so a file that appeared or
                    // vanished since construction is reflected.
                    DrawingPathChangeValid = CheckPathIsValid(drawingPathNew);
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

                // The comparison is by value and case-sensitive, so a name that differs only in
                // letter case counts as changed.
                if (referenceNameNew != referenceName)
                {
                    ReferenceNameChanged = true;
                } else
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

        //Constructor:
        public DrawingReference(DrawingFile hostDrawing_, string drawingPath_, string referenceName_, bool isOverlay_, bool isNested_, string status_)
        {
            // hostDrawing is assigned before CheckPathIsValid runs at the end of the constructor,
            // because that method reads the host's DrawingPath.
            hostDrawing = hostDrawing_;
            
            drawingPath = drawingPath_;
            drawingPathNew = drawingPath_;//Will be the same on first read.
            
            referenceName = referenceName_;
            referenceNameNew = referenceName_;//Will be the same on first read.

            isOverlay = isOverlay_;
            isNested = isNested_;

            status = status_;
            statusNew = status_;

            // The other fields are set directly, without notifications; only validity goes through
            // its property, computed from the original path because both paths start out equal.
            DrawingPathChangeValid = CheckPathIsValid(drawingPath_);
        }


        //Local methods
        public bool CheckPathIsValid(string refPath)
        {
            //Hlper to determine if the reference's relative path is Valid and can be resolved by the runtime.
            string[] refPathSegments = refPath.Split("\\");
            // Both paths are split on backslashes only, so a path written with forward slashes
            // stays one segment and reaches the plain check in the last branch.
            string[] hostPathSegments = hostDrawing.DrawingPath.Split("\\");

            string resolvedPath = "";

            // Example: host "C:\Proj\A\host.dwg" gives the segments C:, Proj, A and host.dwg;
            // reference ".\x.dwg" keeps every host segment except the file name and appends x.dwg,
            // giving "C:/Proj/A/x.dwg".
            if (refPathSegments[0] == ".")
            {
                for (int i = 0; i < hostPathSegments.Length - 1; i++)//Minus 1 because we are getting the PARENT folder.
                {
                    resolvedPath += hostPathSegments[i] +"/";
                }

                //Append relative reference path:
                for (int i = 1; i < refPathSegments.Length; i++)//Skip the ".\" segment.
                {
                    resolvedPath += refPathSegments[i] + "/";
                }
                resolvedPath = resolvedPath.Remove(resolvedPath.Length - 1);//attempt without trailing slash.

                return System.IO.File.Exists(resolvedPath);
            }
            else if (refPathSegments[0] == "..")
            {
                //Count the ".." segments in the relative path.
                int countDoubleDot = 0;
                // Every ".." segment is counted, wherever it appears in the path, and every one is
                // dropped again in the append loop below.
                for (int i = 0; i < refPathSegments.Length; i++)
                {
                    if (refPathSegments[i] == "..")
                    {
                        countDoubleDot++;
                    }
                }

                //Take the host path's folders, dropping the file name and one folder per "..".
                for (int i = 0; i < hostPathSegments.Length - countDoubleDot - 1; i++)
                {
                    // Example: host "C:\Proj\A\host.dwg" (4 segments) and reference
                    // "..\..\B\x.dwg" (2 dots) keep 4-2-1 = 1 host segment, "C:", then append B
                    // and x.dwg, giving "C:/B/x.dwg"; with more ".." than host folders, this loop
                    // runs zero times and only the reference's own segments remain.
                    resolvedPath += hostPathSegments[i] + "/";
                }
                //Append rest of reference's segments, not the ".."s
                foreach (string seg in refPathSegments)
                {
                    if (seg != "..")
                    {
                        resolvedPath += seg + "/";
                    }
                }
                // Removing the last character drops the "/" appended after the final segment.
                resolvedPath = resolvedPath.Remove(resolvedPath.Length - 1); //Attempt without trailing slash

                return System.IO.File.Exists(resolvedPath);
            }
            else 
            {
                // Any other first segment, such as an absolute path or a bare file name, is
                // checked as written, so a bare name resolves against the process's current
                // directory, not the host folder.
                return System.IO.File.Exists(refPath);
            }

        }//CheckPathValid

    }//DrawingReference
}
