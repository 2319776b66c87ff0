/*
 * Civil 3D commands for alignments, each working on the active document: one toggles a floating
 * palette for batch surface profiles, one rebuilds a 3D polyline as an alignment of fixed lines,
 * one tabulates where a second alignment lies relative to stations of a first, and one sets design
 * speeds from polygons carrying Map object data. The palette is held in a static field, so
 * repeated calls find and toggle the same instance. The other commands prompt the user, then read
 * and write database objects inside a single transaction, and a return before its Commit call
 * discards anything created in it.
 */
using Acad = Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Windows;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Gis.Map;
using Autodesk.Gis.Map.ObjectData;
using CvDB = Autodesk.Civil.DatabaseServices;
using CvEd = Autodesk.Civil.DatabaseServices.Styles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using System.Diagnostics;
using TordeLor.BatchAddSurfaceProfiles;
using WinDrawPoint = System.Drawing.Point;
using Autodesk.AutoCAD.Runtime;
using System.Security.Permissions;
using Microsoft.Win32;
namespace TordeLor
{
	internal class AlignmentTools : Tools
	{
		/// <summary>
		/// Static, so the open palette survives between command calls and is shared by all
		/// AlignmentTools instances; it is null until the first call and again after the toggle
		/// closes it.
		/// </summary>
		private static PaletteSet batchAddSurfaceProfilePalette;
		/// <summary>
		/// Toggles the palette. With no stored palette, or a stored one that is hidden, a new 800
		/// by 800 palette is created and shown. With a visible one, it is hidden and disposed, and
		/// the field is cleared so the next call builds a fresh one.
		/// </summary>
		public void BatchAddSurfaceProfiles()


		{
			if (batchAddSurfaceProfilePalette == null)
			{

				BatchAddSurfaceProfilesPalleteSet spp = new BatchAddSurfaceProfilesPalleteSet
				{
					Size = new System.Drawing.Size(800, 800),
					Name = "Batch Profiles to Alignments"
				};

				spp.Visible = true;
				batchAddSurfaceProfilePalette = spp;

				// Ensure the palette is on the main screen
				if (!IsPaletteOnMainScreen(batchAddSurfaceProfilePalette))
				{
					SetPaletteLocationOnMainScreen(batchAddSurfaceProfilePalette);
				}

			}
			else
			{
				// A stored but hidden palette is replaced by a new one rather than shown again.
				if (batchAddSurfaceProfilePalette.Visible)
				{
					batchAddSurfaceProfilePalette.Visible = false;
					// Dispose follows hiding, and the field is then nulled so a later call does
					// not touch the disposed object.
					batchAddSurfaceProfilePalette.Dispose();
					batchAddSurfaceProfilePalette = null;
				}
				else
				{

					BatchAddSurfaceProfilesPalleteSet spp = new BatchAddSurfaceProfilesPalleteSet
					{
						Size = new System.Drawing.Size(800, 800),
						Name = "Batch Profiles to Alignments"
					};

					spp.Visible = true;
					batchAddSurfaceProfilePalette = spp;

					// Ensure the palette is on the main screen
					if (!IsPaletteOnMainScreen(batchAddSurfaceProfilePalette))
					{
						SetPaletteLocationOnMainScreen(batchAddSurfaceProfilePalette);
					}
				}
			}
		}

		/// <summary>
		/// Only the top-left corner is tested against the primary screen bounds, so a palette
		/// hanging partly off that screen still counts as on it, while one whose corner sits on
		/// another monitor does not.
		/// </summary>
		private bool IsPaletteOnMainScreen(PaletteSet palette)
		{
			Screen mainScreen = Screen.PrimaryScreen;
			WinDrawPoint location = palette.GetLocation();
			return mainScreen.Bounds.Contains(location);
		}

		/// <summary>
		/// Moves the palette to a fixed point 100 pixels right of and below the primary screen's
		/// top-left corner; for example, bounds starting at (0,0) place it at (100,100).
		/// </summary>
		private void SetPaletteLocationOnMainScreen(PaletteSet palette)
		{
			System.Drawing.Rectangle mainScreenBounds = Screen.PrimaryScreen.Bounds;
			// Calculate new location to ensure it's within the main screen bounds
			WinDrawPoint currentLocation = palette.GetLocation();
			int newX = mainScreenBounds.Left + 100; // Add some padding
			int newY = mainScreenBounds.Top + 100; // Add some padding
			palette.SetLocation(new WinDrawPoint(newX, newY));
		}

		/// <summary>
		/// Copies a selected 3D polyline's vertices into a new lightweight polyline in model space,
		/// dropping Z, then walks its segments. For each run of two or more consecutive segments
		/// with the same rounded direction, it adds one fixed line to a new alignment; bends
		/// between runs get no entity.
		/// </summary>
		internal void Convert3DPolylineToAlignment()
		{
			Acad.Document doc = Acad.Core.Application.DocumentManager.MdiActiveDocument;
			CivilDocument cdoc = CivilApplication.ActiveDocument;
			Database db = doc.Database;
			Editor ed = Acad.Core.Application.DocumentManager.MdiActiveDocument.Editor;
			BlockTable blockTable;
			BlockTableRecord currSpace;

			// Direction angles are in radians and are rounded to 4 decimal places before
			// comparison, so directions such as 0.78541 and 0.78538 (both 0.7854) count as
			// collinear; a small difference can still fall across a rounding boundary.
			int precision = 4; // For angle rounding

			// Declare overarching variables
			PolylineVertex3d vert3DPt;
			// startPoint is set whenever a run opens, and endPoint is set before each line is
			// added.
			Point3d startPoint = new Point3d(0, 0, 0);
			Point3d endPoint = new Point3d(1, 1, 0);
			// firstPointFound marks an open straight run whose start is held in startPoint; the
			// remaining flags are switched by the look-ahead block further down.
			bool firstPointFound = false;
			bool lastPointFound = false;
			bool intersectionFound = false;
			bool addToLine = false;
			bool firstPointOneFound = false;
			bool firstPointTwoFound = false;

			// Prompt user to select a polyline for conversion
			PromptEntityOptions peo = new PromptEntityOptions("\n Select a 2D/3D polyline to covnert to an Alignment");
			peo.SetRejectMessage("\nObject is not a 2D/3D polyline");
			// The second argument also admits subclasses. Heavyweight 2D, 3D and lightweight
			// polylines all pass the prompt, but only a Polyline3d is converted below.
			peo.AddAllowedClass(typeof(Polyline2d), true);
			peo.AddAllowedClass(typeof(Polyline3d), true);
			peo.AddAllowedClass(typeof(Polyline), true);

			PromptEntityResult per = ed.GetEntity(peo);

			if (per.Status == PromptStatus.OK) // User has selected a valid polyline
			{
				// Begin opening database objects
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					// Create Alignment
					ObjectId newAlignmentId = CvDB.Alignment.Create(cdoc,
						"New Alignment",
						null,
						"0",
						"Standard",
						"Standard");

					// Created with a fixed name, no site, layer 0 and the Standard style and label
					// set, before the input type is known; it persists only if the transaction
					// reaches Commit.
					Alignment newAlignment = (tr.GetObject(newAlignmentId, OpenMode.ForWrite)) as Alignment;
					bool is3dPolyline = false;

					Autodesk.AutoCAD.DatabaseServices.Entity converted = (Autodesk.AutoCAD.DatabaseServices.Entity)tr.GetObject(per.ObjectId, OpenMode.ForRead);

					blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
					currSpace = (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite);


					// Flattened working copy: each 3D vertex becomes a 2D vertex with zero bulge
					// and width, so every segment is straight and its direction angle can be
					// compared.
					Polyline newPolyLine = new Polyline();
					newPolyLine.SetDatabaseDefaults();

					// Part One : Evalaute if the polyline is 3D or 2D
					if (converted.GetType() == typeof(Polyline2d))
					{
						// A Polyline2d, and a lightweight Polyline that matches neither test,
						// leave is3dPolyline false. Nothing is then built and Commit is never
						// reached, so the alignment created above is discarded when the
						// transaction is disposed.
						is3dPolyline = false;
					}
					else if (converted.GetType() == typeof(Polyline3d))
					{

						is3dPolyline = true;
						int newVertCount = 0;
						// Vertices come as ObjectIds of PolylineVertex3d objects, and each
						// position is also echoed to the command line.
						foreach (ObjectId vert3DID in (Polyline3d)tr.GetObject(per.ObjectId, OpenMode.ForRead))
						{

							vert3DPt = (PolylineVertex3d)tr.GetObject(vert3DID, OpenMode.ForRead);
							ed.WriteMessage(vert3DPt.Position.ToString());
							newPolyLine.AddVertexAt(newVertCount, new Point2d(vert3DPt.Position.X, vert3DPt.Position.Y), 0, 0, 0);
							newVertCount++;
						}

						// The flattened copy is added to model space and stays in the drawing,
						// alongside the alignment, after Commit.
						currSpace.AppendEntity(newPolyLine);
						tr.AddNewlyCreatedDBObject(newPolyLine,true);
					}

					//Part One-A - Create an alignment based on input 2D/3D polyline
					if (is3dPolyline)
					{
						// Ensure the alignment can actually be calculated
						if (newPolyLine.NumberOfVertices <= 3)
						{
							// At least four vertices are required. Returning here skips Commit, so
							// disposing the transaction aborts it and neither the new alignment
							// nor the flattened polyline is kept.
							ed.WriteMessage("Polyline must have more than 3 vertices");
							return;
						}

						for (int i = 0; i < newPolyLine.NumberOfVertices; i++)
						{
							// Segments i and i+1 are compared, so i stops at NumberOfVertices - 3,
							// where segment i+1 is the last segment of the open polyline.
							if (i < newPolyLine.NumberOfVertices - 2)
							{
								// Determine if the curve if found 
								if (Math.Round(newPolyLine.GetLineSegment2dAt(i).Direction.Angle, precision) == Math.Round(newPolyLine.GetLineSegment2dAt(i + 1).Direction.Angle, precision))
								{
									// A run opens at vertex i the first time two adjacent segments
									// match. Trace with five vertices A to E, where A-B-C-D are
									// collinear: i=0 opens the run at A, i=1 matches again, and
									// i=2 finds that C-D differs from D-E and adds the line A to
									// D.
									if (!firstPointFound)
									{
										startPoint = newPolyLine.GetPoint3dAt(i);
										firstPointFound = true;
									}
								}

								else
								{
									// This is for when not all curves and lines can be modeled. 
									// If this is true, it means there is a curve and a line, or a line and a curve.
									// When this code is true, the end point of the line or curve has been found.
									if (!addToLine)
									{
										// The tangent point has been found and a curve can be added between the tangent points
										if (firstPointFound)
										{
											// The run ends at the far vertex of segment i, the
											// last one that matched. The flag is cleared so the
											// next match starts a new run.
											endPoint = newPolyLine.GetPoint3dAt(i + 1);
											newAlignment.Entities.AddFixedLine(startPoint, endPoint);
											firstPointFound = false;
											Object test = newAlignment.Entities.LastEntity;

										}

									}
									else
									{
										// The alignment needs to be connected and implemented, and curves or line needs to be added
										if (firstPointFound)
										{
											// Implement the alignment, and another alignment has been found.
											endPoint = newPolyLine.GetPoint3dAt(i + 1);
											// Same closing step as above, reached once the
											// look-ahead has set addToLine.
											newAlignment.Entities.AddFixedLine(startPoint, endPoint);
											firstPointFound = false;
										}
										Object test = newAlignment.Entities.LastEntity;


									}

									// Watchout for wiggly polylines don't double back and make an hgigh speed alignment. 
									if (i + 4 < newPolyLine.NumberOfVertices)
									{

										// These are differences between the rounded angles of
										// segments i to i+3. The i + 4 < NumberOfVertices guard
										// above makes sure segment i+3, which ends at vertex i+4,
										// exists.
										double curAngle = Math.Round(newPolyLine.GetLineSegment2dAt(i).Direction.Angle, precision) - Math.Round(newPolyLine.GetLineSegment2dAt(i + 1).Direction.Angle, precision);
										double curAngle2 = Math.Round(newPolyLine.GetLineSegment2dAt(i + 1).Direction.Angle, precision) - Math.Round(newPolyLine.GetLineSegment2dAt(i + 2).Direction.Angle, precision);
										double curAngle3 = Math.Round(newPolyLine.GetLineSegment2dAt(i + 2).Direction.Angle, precision) - Math.Round(newPolyLine.GetLineSegment2dAt(i + 3).Direction.Angle, precision);

										// When the next two turns are equal, addToLine is set and
										// stays set for the rest of the walk; intersectionFound is
										// cleared again once those turns differ.
										if (!intersectionFound)
										{
											if (curAngle2 == curAngle3)
											{
												intersectionFound = true;
												addToLine = true;
											}
											else
											{
												if (addToLine)
												{
													if (!lastPointFound)
													{
														lastPointFound = true;
													}
												}
												else
												{
													if (!firstPointTwoFound)
													{
														firstPointOneFound = true;
														firstPointTwoFound = true;
													}
												}
											}
										}
										if (intersectionFound && curAngle2 != curAngle3)
										{
											intersectionFound = false;
										}
										if ( firstPointOneFound && curAngle == curAngle2)
										{
											firstPointOneFound = false;
										}
									}

								}
							}

						}
						// The straight run still open at the last vertex ends the alignment.
						if (firstPointFound)
						{
							newAlignment.Entities.AddFixedLine(startPoint, newPolyLine.GetPoint3dAt(newPolyLine.NumberOfVertices - 1));
						}
						// Commit is reached only for a Polyline3d with more than three vertices.
						tr.Commit();
					}


				}
			}
		}
		/// <summary>
		/// Samples the primary alignment from its starting station at a user interval and projects
		/// each sample point onto the secondary alignment. It then places a table of primary
		/// station, secondary station and offset for the samples with a nonzero offset.
		/// </summary>
		internal void AlignmentHorizontalRelationship()
		{
			Acad.Document doc = Acad.Core.Application.DocumentManager.MdiActiveDocument;
			CivilDocument cdoc = CivilApplication.ActiveDocument;
			Database db = doc.Database;
			Editor ed = Acad.Core.Application.DocumentManager.MdiActiveDocument.Editor;

			List<string> recordList = new List<string>();
			string main = "main";
			string comp = "compare";

			if (cdoc.GetAlignmentIds().Count < 1)
			{
				ed.WriteMessage("No Alignments Found in drawing");
				return;
			}
			PromptEntityOptions peo = new PromptEntityOptions("\n Select an primary alignment");
			peo.SetRejectMessage("\nObject is not an Alignment");
			peo.AddAllowedClass(typeof(CvDB.Alignment), true);

			PromptEntityOptions peo2 = new PromptEntityOptions("\n Select a secondary alignment to compare");
			peo2.SetRejectMessage("\nSecond Object is not an Alignment");
			peo2.AddAllowedClass(typeof(CvDB.Alignment), true);

			PromptEntityResult per = ed.GetEntity(peo);
			// Both selections are prompted before either status is checked, so cancelling the
			// first still shows the second prompt.
			PromptEntityResult per2 = ed.GetEntity(peo2);

			if (per.Status == PromptStatus.OK && per2.Status == PromptStatus.OK)
			{
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{

					

					PromptDoubleOptions pdo = new PromptDoubleOptions("\n Type a station interval for reporting");
					pdo.AllowNegative = false;
					// Zero is refused because curStation advances by this value; a zero interval
					// would never reach the ending station.
					pdo.AllowZero = false;
					pdo.AllowArbitraryInput = false;

					PromptDoubleResult pdr = ed.GetDouble(pdo);

					if (pdr.Status == PromptStatus.OK) // Get a positive, non zero double for use below
					{


						CvDB.Alignment primaryAlignment = (CvDB.Alignment)tr.GetObject(per.ObjectId, OpenMode.ForRead);
						CvDB.Alignment comparisonAlignment = (CvDB.Alignment)tr.GetObject(per2.ObjectId, OpenMode.ForRead);

						main = primaryAlignment.Name;
						comp = comparisonAlignment.Name;

						// Sampled stations are StartingStation plus multiples of the interval
						// while they stay below EndingStation, so the ending station itself is
						// never sampled; for example, 0 to 100 at 30 gives 0, 30, 60 and 90.
						double curStation = primaryAlignment.StartingStation;
						while (curStation < primaryAlignment.EndingStation)
						{
							// Main Alignment Values
							double easting = 0;
							double northing = 0;
							// Directional Offset Values
							double offsetLeRi = 0;
							double offsetInOut = 0;

							// Relative values to the main caligment, if not on the main alginment, offset not calculate and == 0
							primaryAlignment.PointLocation(curStation, 0, ref easting, ref northing);
							// StationOffset throws when the point cannot be projected onto the
							// secondary alignment. The message is then written and both values
							// keep the 0 they were reset to for this sample. On success,
							// offsetLeRi receives the station on the secondary alignment and
							// offsetInOut the offset, matching the table columns. A row is kept
							// only for a nonzero offset, which drops failed projections and points
							// lying exactly on the secondary alignment.
							try
							{
								comparisonAlignment.StationOffset(easting, northing, ref offsetLeRi, ref offsetInOut);

							}
							catch
							{
								// Off the main alignment
								ed.WriteMessage("\nNo Alignment to Compare at CH" + curStation);
							}


							// On the main alignment
							if (offsetInOut != 0)
							{
								// Rows are stored as tab-joined text and split again when the
								// table is filled, so the values must not contain tabs.
								recordList.Add(curStation.ToString() + "\t" + offsetLeRi.ToString() + "\t" + offsetInOut.ToString());
							}

							curStation += pdr.Value;
						}
						// With no kept rows the method returns before Commit; nothing has been
						// written yet, so the abort loses nothing.
						if (recordList.Count < 1)
						{
							ed.WriteMessage("Alignments have no relatioship");
							return;
						}
						PromptPointResult ppr = ed.GetPoint("\nSelect table insertion point: ");
						if (ppr.Status == PromptStatus.OK)
						{


							Autodesk.AutoCAD.DatabaseServices.Table tb = new Autodesk.AutoCAD.DatabaseServices.Table();
							tb.TableStyle = db.Tablestyle;
							// Two rows more than the records: row 0 holds the title and row 1 the
							// column headings, and data starts at row 2, hence i - 2 in the fill
							// loop.
							tb.SetSize(recordList.Count + 2, 3);
							// A single height and width apply to every row and column.
							tb.SetRowHeight(3);
							tb.SetColumnWidth(15);
							tb.Position = ppr.Value;

							tb.Cells[0, 0].TextHeight = 2.1;
							tb.Cells[0, 0].Value = "Alignment Relationship - " + main + " to " + comp;
							tb.Cells[0, 0].Alignment = CellAlignment.MiddleCenter;

							tb.Cells[1, 0].TextHeight = 2.1;
							tb.Cells[1, 0].Value = main;
							tb.Cells[1, 0].Alignment = CellAlignment.MiddleCenter;
							tb.Cells[1, 1].TextHeight = 2.1;
							tb.Cells[1, 1].Value = comp;
							tb.Cells[1, 1].Alignment = CellAlignment.MiddleCenter;
							tb.Cells[1, 2].TextHeight = 2.1;
							tb.Cells[1, 2].Value = "Offset to " + comp;
							tb.Cells[1, 2].Alignment = CellAlignment.MiddleCenter;

							for (int i = 2; i < recordList.Count + 2; i++)
							{
								// Each stored row splits back into exactly three parts (primary
								// station, secondary station and offset) for the three columns.
								string[] tempString = recordList[i - 2].Split('\t');
								for (int s = 0; s < 3; s++)
								{
									tb.Cells[i, s].TextHeight = 1.4;
									tb.Cells[i, s].Value = tempString[s].ToString();
									tb.Cells[i, s].Alignment = CellAlignment.MiddleCenter;
								}
							}
							tb.GenerateLayout();

							// The table goes into model space, not the current space, and joins
							// the transaction committed below.
							BlockTable blockTable = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
							BlockTableRecord currSpace = (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
							currSpace.AppendEntity(tb);
							tr.AddNewlyCreatedDBObject(tb, true);
						}
					}
					// Commit also runs when the interval or insertion-point prompt is cancelled;
					// only objects opened for read are involved then.
					tr.Commit();
				}
			}
		}
		/// <summary>
		/// Opens the selected alignment for write and collects polylines on a named layer. It reads
		/// speed and comment fields from their Map object data, turns each boundary crossing into a
		/// station, and replaces the alignment's design speeds with those stations.
		/// </summary>
		internal void ImportAlignmentSpeedZones()
		{
			Acad.Document doc = Acad.Core.Application.DocumentManager.MdiActiveDocument;
			CivilDocument cdoc = CivilApplication.ActiveDocument;
			Database db = doc.Database;
			Editor ed = Acad.Core.Application.DocumentManager.MdiActiveDocument.Editor;

			// Begin with checks for prompt user to select alignment and layer with speed zones
			if (cdoc.GetAlignmentIds().Count < 1)
			{
				ed.WriteMessage("No Alignments Found in drawing");
				return;
			}

			ObjectId alignmentPolylineId = ObjectId.Null;

			PromptEntityOptions peo = new PromptEntityOptions("\n Select an primary alignment");
			peo.SetRejectMessage("\nObject is not an Alignment");
			peo.AddAllowedClass(typeof(CvDB.Alignment), true);

			PromptEntityResult per = ed.GetEntity(peo);

			if (per.Status == PromptStatus.OK)
			{
				// Every early return below comes before the first change to the drawing (the
				// GetPolyline call), so leaving without Commit alters nothing.
				using (OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction())
				{
					CvDB.Alignment primaryAlignment = (CvDB.Alignment)tr.GetObject(per.ObjectId, OpenMode.ForWrite);
					PromptStringOptions pso = new PromptStringOptions("\nType the layer name containing the speed zone polygons: ");
					pso.AllowSpaces = true;
					PromptResult psr = ed.GetString(pso);
					// Check if the layer name is valid

					if (psr.Status != PromptStatus.OK)
					{
						ed.WriteMessage("\nInvalid Layer Name");
						return;
					}
					if (!((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead)).Has(psr.StringResult))
					{
						ed.WriteMessage("\nLayer does not exist");
						return;
					}

					// The DXF type list admits lightweight polylines and Map polygon entities, but
					// the loop further down keeps only objects that cast to Polyline.
					SelectionFilter filter = new SelectionFilter(
						new TypedValue[]
						{
							new TypedValue((int)DxfCode.Start, "LWPOLYLINE,POLYGON,MPOLYGON"),
							new TypedValue((int)DxfCode.LayerName, psr.StringResult)
						});


					// SelectAll searches the whole drawing without user picking, and a non-OK
					// status covers the case of no matching objects.
					PromptSelectionResult selectionResult = ed.SelectAll(filter);
					if (selectionResult.Status != PromptStatus.OK)
					{
						ed.WriteMessage("\nNo Polygons found on layer "+ psr.StringResult);
						return;
					}

					// Map, OD Table and fields below to use for the speed value
					Tables od;
					FieldDefinitions fields;
					List<String> fieldNames = new List<string>();
					int speedFieldIndex = -1;
					int ControlTypeIndex = -1;

					try
					{
						od = HostMapApplicationServices.Application.ActiveProject.ODTables;

					}
					catch
					{
						ed.WriteMessage("\nNo Map Tables found in drawing, please create a table and attach it to the layer");
						return;
					}
				

					try
					{
						// This first pass only gathers field names. For each polygon, the first
						// attached record's fields are echoed and appended, then break moves on to
						// the next polygon. Names from several polygons are concatenated, so the
						// same name can appear more than once.
						foreach (ObjectId id in selectionResult.Value.GetObjectIds())
						{

							using (Records mapRecords = od.GetObjectRecords(0, id, Autodesk.Gis.Map.Constants.OpenMode.ForWrite, true))
							{
								if (mapRecords.Count > 0)
								{
									foreach (Record record in mapRecords)
									{
										ed.WriteMessage("\nRecord Name: " + record.TableName);
										ed.WriteMessage("\nRecord Count: " + record.Count.ToString());

										fields = od[record.TableName].FieldDefinitions;
										for (int i = 0; i < record.Count; i++)
										{
											
											ed.WriteMessage("\n" + fields[i].Name + " : " + record[i].StrValue);
											fieldNames.Add(fields[i].Name);
										}
										break;

									}

								}
							}

						}
					}
					catch
					{
						ed.WriteMessage("\nError reading Map tables or non found attached to selected layers objects, please create a table and attach it to the layer");
						return;
					}

					PromptStringOptions pso2 = new PromptStringOptions("\nType the field name to use for the speed value: ");
					pso2.AllowSpaces = true;
					PromptResult pr = ed.GetString(pso2);
					//Iterate to the first table name by which contains the speed field name

					if (pr.Status != PromptStatus.OK)
					{
						ed.WriteMessage("\nInvalid Field Name");
						return;
					}
					if (pr.Status == PromptStatus.OK)
					{
						if (!fieldNames.Contains(pr.StringResult))
						{
							ed.WriteMessage("\nField does not exist in any of the map tables attached to the layers objects");
							return;
						}
						// IndexOf gives the first position of the name in the concatenated list,
						// and that number is later used as a field position inside each polygon's
						// first record.
						speedFieldIndex = fieldNames.IndexOf(pr.StringResult);
					}

					PromptStringOptions pso3 = new PromptStringOptions("\nType the field name to use for the comments value: ");
					pso3.AllowSpaces = true;
					PromptResult pr2 = ed.GetString(pso3);
					//Iterate to the first table name by which contains the comments field name

					if (pr2.Status != PromptStatus.OK)
					{
						ed.WriteMessage("\nInvalid Field Name");
						return;
					}
					if (pr2.Status == PromptStatus.OK)
					{
						if (!fieldNames.Contains(pr2.StringResult))
						{
							ed.WriteMessage("\nField does not exist in any of the map tables attached to the layers objects");
							return;
						}
						ControlTypeIndex = fieldNames.IndexOf(pr2.StringResult);
					}

					// End checks, start reading data from drawing

					// Creat the alignment polyline

					alignmentPolylineId = primaryAlignment.GetPolyline();

					// Start and end points can lie inside a zone without any boundary crossing.
					// These flags record when each has been found, and testing stops once both
					// are.
					Point3d alignmentIntersectStartPoint = primaryAlignment.StartPoint;
					bool alignmentStartPointIntersected = false;
					Point3d alignmentIntersectEndPoint = primaryAlignment.EndPoint;
					bool alignmentEndPointIntersected = false;

					List<AlignmentIntersectionSpeedZonePoint> pointsIntersectionList = new List<AlignmentIntersectionSpeedZonePoint>();


					Polyline alPolyline = (Polyline)tr.GetObject(alignmentPolylineId, OpenMode.ForWrite);

					foreach (ObjectId id in selectionResult.Value.GetObjectIds())
					{
						
						
						// Determine if the alignments inital start and end points are inside a speed zone, if so the intersection will not be found in the more involved while loop.

						Polyline speedZonePolyline = tr.GetObject(id, OpenMode.ForRead) as Polyline;
						// MPOLYGON and POLYGON entities do not cast to Polyline and are skipped
						// here.
						if (speedZonePolyline == null)
						{
							continue;
						}

						using (Records mapRecords = od.GetObjectRecords(0, id, Autodesk.Gis.Map.Constants.OpenMode.ForWrite, true))
						{
							Point3dCollection alignmentPolylineCollection = new Point3dCollection();
							// A start or end point inside this polygon is added to the same
							// collection as the crossings, so it receives this polygon's speed and
							// comment.
							if (!alignmentEndPointIntersected ||!alignmentStartPointIntersected)
							{
								
								bool alignmentStartPointInside = AcadTools.IsPointInside(alignmentIntersectStartPoint,speedZonePolyline);
								bool alignmentEndPointInside = AcadTools.IsPointInside(alignmentIntersectEndPoint, speedZonePolyline);

								if(alignmentStartPointInside)
								{
									alignmentPolylineCollection.Add(alignmentIntersectStartPoint);
									alignmentStartPointIntersected=true;
								}

								if(alignmentEndPointInside)
								{
									alignmentPolylineCollection.Add(alignmentIntersectEndPoint); 
									alignmentEndPointIntersected=true;
								}
							}

							// Crossing points are appended to the collection, after any start or
							// end point added above.
							alPolyline.IntersectWith(speedZonePolyline, Intersect.OnBothOperands, alignmentPolylineCollection, IntPtr.Zero, IntPtr.Zero);


							// Polygons that neither cross the alignment nor contain its ends add
							// nothing.
							if (alignmentPolylineCollection.Count > 0)
							{

								// Locate the rule value in teh feature class
								double ruleValueDouble;
								try
								{
									// Attempt to parse the rule plae value
									if(!double.TryParse(mapRecords[0][speedFieldIndex].StrValue, out ruleValueDouble))
									{
										ruleValueDouble = 0;
									}
								}
								catch(System.Exception)
								{
									ed.WriteMessage("\nError parsing speed value, defaulting to 66");
									ruleValueDouble = 0;
									continue;
								}
								double ruleValue = ruleValueDouble;

								// Placeholder used throughout for a blank comment; a failure
								// reading the field keeps it.
								string controlType = " \u00A0";
								try
								{
									controlType = mapRecords[0][ControlTypeIndex].StrValue;
								}
								catch (System.Exception)
								{
									ed.WriteMessage("\nError parsing comments value, defaulting to blank");
									controlType = " \u00A0";
								}
								// Store the intersection points in a collection
								foreach (Point3d point in alignmentPolylineCollection)
								{
									double station = 0;
									double rawOffset = 0;
									// Only the station is kept; the offset from the alignment is
									// discarded.
									primaryAlignment.StationOffset(point.X, point.Y, ref station, ref rawOffset);
									pointsIntersectionList.Add(new AlignmentIntersectionSpeedZonePoint(station, ruleValue, controlType));
								}

							}
						}



					}
					// If the start and end points are not intersected in the selected zone polyline, assume the alignment is in a valid zone
					if(!alignmentStartPointIntersected)
					{
						// An end not found inside any polygon gets a speed-0 entry with the blank
						// comment, at station 0 for the start and at EndingStation for the end.
						pointsIntersectionList.Add(new AlignmentIntersectionSpeedZonePoint(0, 0, " \u00A0"));
					}
					if(!alignmentEndPointIntersected)
					{
						pointsIntersectionList.Add(new AlignmentIntersectionSpeedZonePoint(primaryAlignment.EndingStation, 0, " \u00A0"));
					}
					

					// Remove and identical intersection points to make the most accurate complex but simple speed zone layout possibole
					pointsIntersectionList = pointsIntersectionList.OrderBy(s => s.Station).ToList();
					// After sorting, coincident stations come from polygons sharing a boundary,
					// and of such a pair the entry whose comment matches the previous entry is
					// removed. The loop bound is re-read each pass because RemoveAt shortens the
					// list, and index 0 is never removed.
					bool curPointPlaceholderSwitch = true;
					// Custom made, sloppy, but get the points where the alignment goes into next speed zone
					for (int i = 1; i < pointsIntersectionList.Count-1; i++)
					{
						
						
						if (pointsIntersectionList[i].Station == pointsIntersectionList[i + 1].Station)
						{
							curPointPlaceholderSwitch = true;
							if (pointsIntersectionList[i].Comments == pointsIntersectionList[i-1].Comments)
							{
								pointsIntersectionList.RemoveAt(i);
							}
							else if (pointsIntersectionList[i + 1].Comments == pointsIntersectionList[i - 1].Comments)
							{
								pointsIntersectionList.RemoveAt(i + 1);
							}
						}
						else
						{
							// The flag alternates over distinct stations. After a coincident pair,
							// or at the start, it is true, so the next distinct point only clears
							// it and the one after gets the blank comment. For example, distinct
							// stations 10, 20 and 30 after a pair at 5: 10 clears the flag, 20 is
							// blanked, and 30 clears it again.
							if(!curPointPlaceholderSwitch)
							{
								pointsIntersectionList[i].Comments = " \u00A0"; // Add null space instead
								curPointPlaceholderSwitch = true;
							}
							else // Move on
							{
								curPointPlaceholderSwitch = false;
							}

							
						}
					}
					// Debug
					foreach (AlignmentIntersectionSpeedZonePoint curPoint in pointsIntersectionList)
					{
						// Echoes the final list to the command line before it is applied.
						ed.WriteMessage("\nCH: "+ curPoint.Station.ToString() + " Speed: " + curPoint.Speed.ToString()+ " Comments: "+ curPoint.Comments );
					}

					if (pointsIntersectionList.Count > 0)
					{
						// Remove all pre-existing design speed values
						for (int i = primaryAlignment.DesignSpeeds.Count - 1; i >= 0; i--)
						{
							try
							{
								// Removal runs from the last index down so the remaining indices
								// stay valid as the collection shrinks; a failed removal is
								// reported and the loop carries on.
								primaryAlignment.DesignSpeeds.Remove(i);
							}
							catch (System.Exception)
							{
								ed.WriteMessage("\nError deleting existing design speeds, please check alignment manually");
							}
						}
						foreach (AlignmentIntersectionSpeedZonePoint point in pointsIntersectionList)
						{
							try
							{
								// Add returns the new design speed entry, whose Comment is set in
								// the same statement, so each list point becomes one entry.
								primaryAlignment.DesignSpeeds.Add(point.Station, point.Speed).Comment = point.Comments;
							}
							catch (System.Exception)
							{
								ed.WriteMessage("\nError adding design speeds to alignment, please check alignment manually");
							}
						}
					}
					else
					{
						ed.WriteMessage("\nNo Speed Zones found along or containing the alignment");
					}
					// Delete the temporary alignment border polyline created for this action
					try
					{
						// alPolyline was opened for write above, which Erase requires.
						alPolyline.Erase();
					}
					catch (System.Exception)
					{
						ed.WriteMessage("\nError deleting temporary alignment polyline, please delete manually");
					}
					tr.Commit();
				}
			}

		}
	}
}
