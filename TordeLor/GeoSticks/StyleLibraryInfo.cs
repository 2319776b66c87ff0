/*
 * Holds descriptive data about a style library: text fields, a style count and a list of style
 * names. StyleNames starts as an empty list, so it is not null by default.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.ApplicationServices;
using Autodesk.Aec.DatabaseServices;
using TordeLor;
using TordeLor.GeoSticks;

namespace TordeLor.GeoSticks
{
    public class StyleLibraryInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        public string CreatedDate { get; set; }
        public string Author { get; set; }
        /// <summary>
        /// Set separately from StyleNames; nothing here keeps the count equal to the list length.
        /// </summary>
        public int StyleCount { get; set; }
        public List<string> StyleNames { get; set; } = new List<string>();
    }
}
