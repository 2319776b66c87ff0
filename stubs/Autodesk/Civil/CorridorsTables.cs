// Stand-in for the CAD host's .NET API (Autodesk.Civil.DatabaseServices): point tables, legend tables and labels.
// A legend table keeps the rows of data it was made from; its title and column headers come from its table style.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using LabelStyle = Autodesk.Civil.DatabaseServices.Styles.LabelStyle;
using CivilTableStyle = Autodesk.Civil.DatabaseServices.Styles.TableStyle;

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>A table of points, placed at its top left corner.</summary>
    public partial class PointTable : Entity
    {
        internal Point3d location;

        protected internal override IEnumerable<Point3d> ExtentPoints() => new[] { location };
        protected internal override Type StyleType => typeof(CivilTableStyle);
    }

    /// <summary>
    /// A legend table placed at its top left corner: a title row and a header row from its style, then one row per entry
    /// of rows (the values the host worked out from the object the table describes, one string per column).
    /// </summary>
    public partial class LegendTable : Entity
    {
        internal Point3d location;
        internal List<List<string>> rows = new List<List<string>>();
        internal double rowHeight = 5;
        internal double columnWidth = 20;
        internal double textHeight = 2.5;

        private CivilTableStyle Style => styleId.Target as CivilTableStyle;
        private string Title => Style?.Title ?? "";
        private List<string> Headers => Style?.columns.Select(c => c.HeaderString ?? "").ToList() ?? new List<string>();
        private int ColumnCount => Math.Max(Headers.Count, rows.Select(r => r.Count).DefaultIfEmpty(0).Max());
        private double RowHeight => rowHeight > 0 ? rowHeight : 5;
        private double ColumnWidth => columnWidth > 0 ? columnWidth : 20;

        protected internal override IEnumerable<Point3d> ExtentPoints() =>
            new[] { location, location + new Vector3d(Math.Max(1, ColumnCount) * ColumnWidth, -(rows.Count + 2) * RowHeight, 0) };

        /// <summary>
        /// Gives one block reference whose own explode gives the cells as MText: the title first, then column by column
        /// the header and the cells from the top row down. Nothing is added to the drawing.
        /// </summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            var cells = new List<MText> { Cell(Title, 0, 0) };
            var headers = Headers;
            for (int c = 0; c < ColumnCount; c++)
            {
                cells.Add(Cell(c < headers.Count ? headers[c] : "", 1, c));
                for (int r = 0; r < rows.Count; r++) cells.Add(Cell(c < rows[r].Count ? rows[r][c] : "", r + 2, c));
            }
            entitySet.Add(new LegendTableBlock(location, cells));
        }

        private MText Cell(string text, int row, int column) => new MText
        {
            Contents = text ?? "",
            Location = new Point3d(location.X + column * ColumnWidth, location.Y - row * RowHeight, location.Z),
            TextHeight = textHeight > 0 ? textHeight : 2.5,
            LayerId = LayerId,
        };

        protected internal override Type StyleType => typeof(CivilTableStyle);
    }

    /// <summary>Stand-in only: the block reference an exploded legend table gives; it explodes into the table's cells.</summary>
    internal class LegendTableBlock : BlockReference
    {
        [NonSerialized] private readonly List<MText> cells;
        internal LegendTableBlock(Point3d position, List<MText> cells) : base(position, ObjectId.Null) { this.cells = cells; }

        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (var c in cells) entitySet.Add((MText)c.Clone());
        }

        protected internal override IEnumerable<Point3d> ExtentPoints() => cells.Select(c => c.Location).DefaultIfEmpty(Position);
    }

    public partial class LabelBase : Entity
    {
        protected internal override Type StyleType => typeof(LabelStyle);
    }

    public partial class LabelGroup : Entity
    {
        protected internal override Type StyleType => typeof(LabelStyle);
    }
}
