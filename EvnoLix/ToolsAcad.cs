/*
 * Static helpers for an AutoCAD plug-in: network reachability checks, a date cutoff and a
 * beta-user record kept in an XML settings file, a drawing-unit check, user prompts, conversions
 * to 3D polylines, and 3D polyline and face geometry. The main geometric path runs from selected
 * 3D polylines to straight segments, then drops every pair of segments that share a midpoint, then
 * joins what is left end to end into new polylines in the current space. That path works inside
 * the caller's transaction and reports to the caller's progress meter. The conversion helpers and
 * the bridge join start their own transactions on the active document and add their new entities
 * to model space. RegisterBetaUser writes an "id,unixSeconds" record that
 * CheckLocalBetaUserIsValid later reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using CYVOTORRoadwayDesigner.CogoPoints;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

/// <summary>
/// Holds no fields; every member is static and works either on the active document or on the
/// objects passed in.
/// </summary>
public class ToolsAcad
{
  /// <summary>
  /// Sends one ICMP echo to the given host and reports whether it answered.
  /// </summary>
  public static bool IsWebsiteReachable(string websiteUrl)
  {
    try
    {
      var ping = new Ping();
      // Any reply status other than Success falls through to false; a PingException is swallowed
      // and also gives false, while other exception types reach the caller.
      if (ping.Send(websiteUrl).Status == IPStatus.Success) return true;
    }
    catch (PingException)
    {
    }

    return false;
  }

  /// <summary>
  /// Sends an HTTP HEAD request and returns true only for status 200, so other success codes such
  /// as 204 give false.
  /// </summary>
  public static bool IsUrlReachable(string url)
  {
    try
    {
      var request = (HttpWebRequest)WebRequest.Create(url);
      // The timeout is in milliseconds, so the request gives up after five seconds and the
      // resulting WebException is rethrown below.
      request.Timeout = 5000;
      request.Method = "HEAD";
      using (var response = (HttpWebResponse)request.GetResponse()) return response.StatusCode == HttpStatusCode.OK;
    }
    catch (WebException ex)
    {
      // Only a 404 answer is turned into false; timeouts, name resolution failures and every other
      // error status are rethrown to the caller.
      if (ex.Response is HttpWebResponse response && response.StatusCode == HttpStatusCode.NotFound) return false;
      throw;
    }
  }

  /// <summary>
  ///   Check entitlements
  /// </summary>
  /// <returns></returns>
  public static bool CheckEntitlements()
  {
    _ = Application.DocumentManager.MdiActiveDocument.Database;
    var ed = Application.DocumentManager.MdiActiveDocument.Editor;

    // Local time is compared with a fixed cutoff; because the test is strict, the tool still
    // passes at the exact cutoff instant.
    var today = DateTime.Now;
    var limit = new DateTime(2028, 3, 1);
    if (today > limit)
    {
      ed.WriteMessage(
        "\nThis tool has expired, please visit RalsaTec.com and download a new version to continue using it");
      return false;
    }

    // The preview notice is printed on every call that passes, so commands that call this show it
    // each time.
    ed.WriteMessage(
      "\nThis is a RalsaTec.com Free Preview function. Note this function may expire when this tool is released on the Autocad App Store");
    return true;
  }

  /// <summary>
  ///   CheckLocalBetaUserIsValid
  /// </summary>
  public static bool CheckLocalBetaUserIsValid(string userId, bool CheckUser = true)
  {
    //On dll note directory            
    var fileDirectory1 = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    // The settings file is looked up in a Resources folder beside the loaded assembly, the same
    // path RegisterBetaUser writes to.
    var dllstring = Path.Combine(fileDirectory1, "Resources", "CYVOTOR_Settings.xml");
    var myXPathDoc = new XPathDocument(dllstring);
    var myXPathNav = myXPathDoc.CreateNavigator();
    // With no Betauser element the check fails before the file is loaded a second time as an
    // XmlDocument.
    if (myXPathNav.Select("CYVOTORSettings/Betauser").Count == 0) return false;
    var xmldoc = new XmlDocument();
    xmldoc.Load(dllstring);
    var xmlnode = xmldoc.SelectSingleNode("CYVOTORSettings/Betauser");
    // The element text is expected as "userId,unixSeconds", the format RegisterBetaUser writes.
    var PostSplit = xmlnode.InnerText.Split(',');
    // The non-short-circuit & still evaluates both sides; when CheckUser is false the stored id is
    // ignored and only the timestamp decides.
    if (PostSplit[0] != userId & CheckUser) return false;

    try
    {
      // 2592000 seconds is thirty days, so the cutoff lies thirty days before now; for example,
      // now = 1000000000 gives a cutoff of 997408000.
      var timestampCheck = DateTimeOffset.Now
        .ToUnixTimeSeconds() - 2592000;
      // With that cutoff a stored 997000000 is older and fails, while 998000000 passes; a missing
      // second field or non-numeric text throws and is caught as false.
      if (Convert.ToInt64(PostSplit[1]) < timestampCheck) return false;
    }
    catch (System.Exception ex)
    {
      return false;
    }

    return true;
  }

  /// <summary>
  /// Stamps the given user id with the current Unix time in seconds, so a later validity check runs
  /// thirty days from this call.
  /// </summary>
  public static void RegisterBetaUser(string userId)
  {
    var fileDirectory1 = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    var dllstring = Path.Combine(fileDirectory1, "Resources", "CYVOTOR_Settings.xml");
    var myXPathDoc = new XPathDocument(dllstring);
    var myXPathNav = myXPathDoc.CreateNavigator();
    // When no Betauser element exists, a new one is appended directly under the document root.
    if (myXPathNav.Select("CYVOTORSettings/Betauser").Count == 0)
    {
      var xmldoc1 = new XmlDocument();
      xmldoc1.Load(dllstring);
      var xmlnode1 = xmldoc1.CreateElement("Betauser");
      // The record is written as "userId,seconds" with no escaping, so a user id that contains a
      // comma would shift the fields when it is read back.
      var finalBeitaUserResult = userId + "," + DateTimeOffset.Now
        .ToUnixTimeSeconds();
      xmlnode1.InnerText = finalBeitaUserResult;
      xmldoc1.DocumentElement.AppendChild(xmlnode1);
      xmldoc1.Save(dllstring);
    }
    else
    {
      // When the element already exists its text is overwritten, so only one registration is kept
      // at a time.
      var xmldoc = new XmlDocument();
      xmldoc.Load(dllstring);
      var xmlnode = xmldoc.SelectSingleNode("CYVOTORSettings/Betauser");
      var finalBeitaUserResult = userId + "," + DateTimeOffset.Now
        .ToUnixTimeSeconds();
      xmlnode.InnerText = finalBeitaUserResult;
      xmldoc.Save(dllstring);
    }
  }

  /// <summary>
  ///   DrawingImperialCheckACAD
  /// </summary>
  /// <returns></returns>
  public static bool DrawingImperialCheckACAD()
  {
    //http://knowledge.autodesk.com/support/autocad/troubleshooting/caas/sfdcarticles/sfdcarticles/Changing-the-drawing-measurement-system-between-English-and-metric.html
    var acDb = Application.DocumentManager.MdiActiveDocument.Database;
    // INSUNITS is cast to int so that ranges of the unit enumeration can be compared; any value
    // outside 0 to 24 reaches the final false.
    var Menum = (int)acDb.Insunits;
    //if there is no defined value. most people wont be using unitless coordinates. added or assumed intentionally. we will need another user input option (conversion factor). 
    if (Menum == 0) return false;
    //inches, feet or miles, assumed to be imperial
    if (Menum >= 1 && Menum <= 3) return true;
    //millimeters to kilometers, we are dealing with a metric drawing
    if (Menum >= 4 && Menum <= 7) return false;
    //micro inches, mils or yards, assumed to be imperial
    if (Menum >= 8 && Menum <= 10) return true;
    //very small, very large and astronomical scales, doubt any lines will ever use these for CYVOTOR but it is implemented for completeness sakes
    if (Menum >= 11 && Menum <= 20) return false;
    //survey and related units, the coordinates are still assumed to be imperial
    if (Menum >= 21 && Menum <= 24) return true;
    return false;
  }

  /////////////////////////
  //// geometry tools  
  /// <summary>
  ///   Converts polylien3dlist to segments
  /// </summary>
  /// <param name="polylines"></param>
  /// <param name="tr"></param>
  /// <returns></returns>
  public static List<CYVOTOR_LineSegment3d> ConvertPolyline3DCollectionToSegments(List<Polyline3d> polylines,
    Transaction tr, ProgressMeter pm)
  {
    // One segment is produced for each pair of consecutive vertices, plus a closing leg when the
    // polyline is closed.
    var segmentsList = new List<CYVOTOR_LineSegment3d>();
    // An empty input list skips the progress meter entirely and returns null rather than an empty
    // list.
    if (polylines.Count > 0)
    {
      pm.SetLimit(polylines.Count);
      pm.Start("Extracting Polyline Segments");
      foreach (var polyline in polylines)
      {
        // Each polyline is reopened by ObjectId in the caller's transaction, so instances that
        // came from an already finished transaction can still be read.
        var polyLineObject = tr.GetObject(polyline.ObjectId, OpenMode.ForRead) as Polyline3d;
        pm.MeterProgress();
        // A runtime error on one polyline drops only the rest of that polyline's segments;
        // segments already added stay in the list.
        try
        {
          Point3d previousPoint = new();
          var hasPreviousPoint = false;
          // Iterating a Polyline3d yields the ObjectIds of its vertices, and each one is opened to
          // read its Position.
          foreach (ObjectId vertexId in polyLineObject)
          {
            var vertex = tr.GetObject(vertexId, OpenMode.ForRead) as PolylineVertex3d;
            var currentPoint = vertex.Position;
            if (hasPreviousPoint)
            {
              var tempSegment = new CYVOTOR_LineSegment3d();
              tempSegment.StartPoint = previousPoint;
              tempSegment.EndPoint = currentPoint;
              // The midpoint is stored because RemoveDuplicateSegments matches segments by it; for
              // example, (0,0,0) to (2,4,6) gives (1,2,3).
              tempSegment.MidPoint = new Point3d((previousPoint.X + currentPoint.X) / 2.0,
                (previousPoint.Y + currentPoint.Y) / 2.0, (previousPoint.Z + currentPoint.Z) / 2.0);
              tempSegment.sourcePolyline = polyLineObject.ObjectId;
              segmentsList.Add(tempSegment);
            }

            previousPoint = currentPoint;
            hasPreviousPoint = true;
          }

          // A closed polyline with 4 vertices gives 3 segments from the loop plus this leg back to
          // StartPoint, 4 in total.
          if (polyLineObject.Closed)
          {
            //add the last leg to close the poly
            var LastLegSegment = new CYVOTOR_LineSegment3d();
            LastLegSegment.StartPoint = previousPoint;
            LastLegSegment.EndPoint = polyLineObject.StartPoint;
            LastLegSegment.MidPoint = new Point3d(
              (previousPoint.X + LastLegSegment.EndPoint.X) / 2.0,
              (previousPoint.Y + LastLegSegment.EndPoint.Y) / 2.0,
              (previousPoint.Z + LastLegSegment.EndPoint.Z) / 2.0);
            LastLegSegment.sourcePolyline = polyLineObject.ObjectId;
            segmentsList.Add(LastLegSegment);
          }
        }
        catch (Exception ex)
        {
        }
      }

      pm.Stop();
      return segmentsList;
    }

    // Callers must handle null here; MergeOverlapping3Dpolylines avoids this case by returning
    // early for fewer than two polylines.
    return null;
  }

  /// <summary>
  ///   Splits the polylines into segments, drops shared segments and joins the rest into new polylines
  /// </summary>
  /// <param name="polylines"></param>
  /// <param name="tr"></param>
  /// <returns></returns>
  public static List<Polyline3d> MergeOverlapping3Dpolylines(List<Polyline3d> polylines, Transaction tr, Database db,
    ProgressMeter pm)
  {
    // With fewer than two polylines there is nothing to merge, so the input, or null, is returned
    // unchanged.
    if (polylines == null || polylines.Count < 2) return polylines;

    // Segments shared by two polylines are removed completely, so only the outer edges remain to
    // be joined.
    var SegmentList = ConvertPolyline3DCollectionToSegments(polylines, tr, pm);
    var mergedSegments = RemoveDuplicateSegments(SegmentList, pm);
    // Endpoints within 0.002 drawing units are treated as touching; grouping by regionId is off,
    // so any segment may join any other, and the new polylines go into the current space while the
    // originals stay.
    var r = JoinSegmentsToPolyline3DList(mergedSegments, 0.002, pm, tr, db, false);
    return r;
  }

  /// <summary>
  ///   Removes both segments of each pair sharing the same midpoint
  /// </summary>
  /// <param name="segments"></param>
  /// <returns></returns>
  public static List<CYVOTOR_LineSegment3d> RemoveDuplicateSegments(List<CYVOTOR_LineSegment3d> segments, ProgressMeter pm)
  {
    // The input list is consumed and is empty on return; the caller's list object is changed.
    var outputSegments = new List<CYVOTOR_LineSegment3d>();
    pm.SetLimit(segments.Count);
    pm.Start("Removing Duplicate Segments");
    // Each pass takes the first segment and compares it with the rest, so the work grows with the
    // square of the count.
    while (segments.Count > 0)
    {
      pm.MeterProgress();
      var segment = segments[0];
      segments.RemoveAt(0);
      // Matching uses Point3d equality of the midpoints only, so two different segments that cross
      // at a shared midpoint would also be paired.
      var duplicateSegment = segments
        .FirstOrDefault(s => s.MidPoint == segment.MidPoint && s != segment);
      // Both members of a pair are dropped; with three segments sharing one midpoint, the first
      // two cancel and the third is kept.
      if (duplicateSegment != null)
      {
        segments.Remove(duplicateSegment);
        pm.MeterProgress();
      }
      else
      {
        outputSegments.Add(segment);
      }
    }

    pm.Stop();
    return outputSegments;
  }

  public static string PromptUserString(string requestText)
  {
    var doc = Application.DocumentManager.MdiActiveDocument;
    var prLaenevejPickOptions = new PromptStringOptions("\n" + requestText + ": ");
    prLaenevejPickOptions.AllowSpaces = true;
    // The prompt status is not checked, so the caller receives StringResult whatever the user did.
    return doc.Editor.GetString(prLaenevejPickOptions).StringResult;
  }

  public static bool CheckPolylineClosed(Polyline checkpoly)
  {
    // Works on a lightweight polyline's 2D vertices and ignores its Closed flag.
    var lastPoint = checkpoly.NumberOfVertices - 1;
    var firstPoint = checkpoly.GetPoint2dAt(0);
    var lastPointActual = checkpoly.GetPoint2dAt(lastPoint);
    // First and last vertex closer than 1 drawing unit count as closed; for example, (0,0) and
    // (0.6,0.8) are exactly 1 apart and count as open.
    if (firstPoint.GetDistanceTo(lastPointActual) < 1) return true;
    return false;
  }

  public static List<Polyline3d> PromptUserPolyline3DList(string requesttext)
  {
    var doc =
      Application.DocumentManager.MdiActiveDocument;
    var ed = Application.DocumentManager.MdiActiveDocument.Editor;
    var db =
      Application.DocumentManager.MdiActiveDocument.Database;
    var polyline3dlist = new List<Polyline3d>();
    var pfor2dpline = new PromptSelectionOptions();
    pfor2dpline.MessageForAdding = "\n" + requesttext + ": ";
    PromptSelectionResult result = ed.GetSelection(pfor2dpline);
    // Any status other than OK returns null, so result.Value is only read after a selection.
    if (result.Status != PromptStatus.OK) return null;

    {
      // The selection may hold any entity type; the filter is applied below by exact runtime type.
      var ids = result.Value.GetObjectIds();
      using (var trans =
             db.TransactionManager.StartTransaction())
      {
        // Exact type comparison keeps only Polyline3d itself, not derived types, and non-matching
        // objects are skipped without any message.
        foreach (var id in ids)
          if (((Entity)trans.GetObject(id, OpenMode.ForRead)).GetType() == typeof(Polyline3d))
          {
            var polyline = trans.GetObject(id, OpenMode.ForRead) as Polyline3d;
            polyline3dlist.Add(polyline);
          }

        // The objects are returned after this transaction ends, so users of the list reopen them
        // by ObjectId, as ConvertPolyline3DCollectionToSegments does.
        trans.Commit();
      }
    }
    // Returns an empty list when the selection held no 3D polylines and null when the prompt did
    // not return OK.
    return polyline3dlist;
  }

  public static ObjectId PromptUserPolylineAll(string requesttext)
  {
    var ed = Application.DocumentManager.MdiActiveDocument.Editor;
    var pfor2dpline = new PromptEntityOptions("\n" + requesttext + ": ");
    pfor2dpline.SetRejectMessage("\nThe selected object is not a line based object.");
    // The second argument requests an exact class match, so only lightweight polylines, 3D
    // polylines and lines themselves can be picked.
    pfor2dpline.AddAllowedClass(typeof(Polyline), true);
    pfor2dpline.AddAllowedClass(typeof(Polyline3d), true);
    pfor2dpline.AddAllowedClass(typeof(Line), true);
    PromptEntityResult result = ed.GetEntity(pfor2dpline);
    if (result.Status == PromptStatus.OK) return result.ObjectId;
    // A cancelled or failed pick returns ObjectId.Null, which callers should test before
    // converting.
    return ObjectId.Null;
  }

  /// <summary>
  /// Returns a new 3D polyline in model space for each of the three accepted classes; the source
  /// entity is never erased here.
  /// </summary>
  public static Polyline3d ConvertPolylineAllto3DPolyline(ObjectId objectIdToConvert)
  {
    var doc =
      Application.DocumentManager.MdiActiveDocument;
    var ed = Application.DocumentManager.MdiActiveDocument.Editor;
    using (var trans =
           doc.Database.TransactionManager.StartTransaction())
    {
      // The choice is made by the runtime class name of the ObjectId, so the object need not be
      // opened to decide.
      if (objectIdToConvert.ObjectClass.Name == "AcDbPolyline")
      {
        // The helper starts its own transaction, nested inside this one, and adds the result to
        // model space.
        var polyline3d =
          ConvertPolylineToPolyline3d(trans.GetObject(objectIdToConvert, OpenMode.ForRead) as Polyline, false);
        trans.Commit();
        return polyline3d;
      }

      if (objectIdToConvert.ObjectClass.Name == "AcDb3dPolyline")
      {
        // A copy in model space, as for polylines and lines, since the join erases what it is given.
        var points = new Point3dCollection();
        // Vertex positions are copied in order; the copy is built with its closed flag set to
        // false.
        foreach (ObjectId vertexId in (Polyline3d)trans.GetObject(objectIdToConvert, OpenMode.ForRead))
          points.Add(((PolylineVertex3d)trans.GetObject(vertexId, OpenMode.ForRead)).Position);
        var polyline3d = new Polyline3d(Poly3dType.SimplePoly, points, false);
        var btr = (BlockTableRecord)trans.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(doc.Database), OpenMode.ForWrite);
        btr.AppendEntity(polyline3d);
        trans.AddNewlyCreatedDBObject(polyline3d, true);
        trans.Commit();
        return polyline3d;
      }

      if (objectIdToConvert.ObjectClass.Name == "AcDbLine")
      {
        // As with the polyline case, the line stays in place and a two-vertex 3D polyline is
        // added.
        var polyline3d = ConvertLineToPolyline3d(trans.GetObject(objectIdToConvert, OpenMode.ForRead) as Line);
        trans.Commit();
        return polyline3d;
      }

      trans.Commit();
      // Any other class returns null after committing the unchanged transaction.
      return null;
    }
  }

  /// <summary>
  ///   Converts a polyline to a 3d polyline in model space
  /// </summary>
  /// <param name="polyline"></param>
  /// <param name="eraseOriginal"></param>
  /// <returns></returns>
  public static Polyline3d ConvertPolylineToPolyline3d(Polyline polyline, bool eraseOriginal = false)
  {
    var db = Application.DocumentManager.MdiActiveDocument.Database;

    using (var trans = db.TransactionManager.StartTransaction())
    {
      //Assinging some member necessary for transaction, primarily BlockTable, model space and ObjectId
      var bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
      var btr = (BlockTableRecord)trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
      var threeDPtList = new Point3dCollection();
      // Only vertex positions are copied, so arc bulges become straight legs between the same
      // vertices.
      for (var i = 0; i < polyline.NumberOfVertices; i++)
      {
        var vert = polyline.GetPoint2dAt(i);
        // Every vertex takes the polyline's Elevation as Z, so the result is flat at that height.
        var threeDPt = new Point3d(vert.X, vert.Y, polyline.Elevation);
        threeDPtList.Add(threeDPt);
      }

      Polyline3d retvalPoly = null;
      if (threeDPtList != null)
      {
        // The new polyline is created open even when the source is closed.
        retvalPoly = new Polyline3d(Poly3dType.SimplePoly, threeDPtList, false);
        btr.AppendEntity(retvalPoly);
        trans.AddNewlyCreatedDBObject(retvalPoly, true);
      }

      // Erasing needs the source opened for write; ConvertPolylineAllto3DPolyline opens it for
      // read and passes false.
      if (eraseOriginal) polyline.Erase();
      trans.Commit();
      return retvalPoly;
    }
  }

  /// <summary>
  ///   Converts a line to a 3d polyline in model space
  /// </summary>
  /// <param name="line"></param>
  /// <param name="eraseOriginal"></param>
  /// <returns></returns>
  public static Polyline3d ConvertLineToPolyline3d(Line line, bool eraseOriginal = false)
  {
    var db = Application.DocumentManager.MdiActiveDocument.Database;
    using (var trans = db.TransactionManager.StartTransaction())
    {
      //Assinging some member necessary for transaction, primarily BlockTable, model space and ObjectId
      var bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
      var btr = (BlockTableRecord)trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
      // The result has exactly two vertices, the line's start and end points.
      Point3dCollection threeDPtList = new();
      threeDPtList.Add(line.StartPoint);
      threeDPtList.Add(line.EndPoint);
      Polyline3d retvalPoly = null;
      if (threeDPtList != null)
      {
        retvalPoly = new Polyline3d(Poly3dType.SimplePoly, threeDPtList, false);
        btr.AppendEntity(retvalPoly);
        trans.AddNewlyCreatedDBObject(retvalPoly, true);
      }

      if (eraseOriginal) line.Erase();

      trans.Commit();
      return retvalPoly;
    }
  }

  /// <summary>
  ///   This method joins a list of segments into polylines
  /// </summary>
  /// <param name="edgeList"></param>
  /// <param name="fuzzDistance"></param>
  /// <param name="tr"></param>
  /// <param name="db"></param>
  /// <param name="useGroups"></param>
  /// <returns></returns>
  public static List<Polyline3d> JoinSegmentsToPolyline3DList(List<CYVOTOR_LineSegment3d> edgeList, double fuzzDistance,
    ProgressMeter pm, Transaction tr, Database db, bool useGroups = false)
  {
    // The method consumes edgeList and returns one new open polyline for each connected chain it
    // grows.
    var profileslist = new List<Polyline3d>();
    var i = 0;
    pm.SetLimit(edgeList.Count);
    pm.Start("Constructing Boundaries");
    // New polylines go into the current space, which may be a layout, rather than always into
    // model space.
    var btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
    // Each chain starts from the first remaining segment and grows at both ends until no remaining
    // segment touches either end.
    while (edgeList.Count > 0)
    {
      pm.MeterProgress();
      var pathSegment = edgeList[0];
      edgeList.RemoveAt(0);
      var pts = new Point3dCollection();
      pts.Add(pathSegment.StartPoint);
      pts.Add(pathSegment.EndPoint);
      var cur = pathSegment.StartPoint;
      var lastPt = pathSegment.EndPoint;
      // When useGroups is true, only segments with the same regionId as the seed segment can join
      // the chain.
      for (var j = 0; j < edgeList.Count; j++)
        if (!useGroups || pathSegment.regionId == edgeList[j].regionId)
        {
          // The tail end is tested before the head end; the first segment within fuzzDistance of
          // either end is taken, oriented so the chain stays continuous.
          if (edgeList[j].StartPoint.DistanceTo(lastPt) <= fuzzDistance)
          {
            lastPt = edgeList[j].EndPoint;
            pts.Add(lastPt);
            pm.MeterProgress();
            edgeList.RemoveAt(j);
            // After a removal the scan restarts from index 0, because a segment passed over
            // earlier may now touch the new end.
            j = -1; // start over
          }
          else if (edgeList[j].EndPoint.DistanceTo(lastPt) <= fuzzDistance)
          {
            lastPt = edgeList[j].StartPoint;
            pts.Add(lastPt);
            pm.MeterProgress();
            edgeList.RemoveAt(j);
            j = -1; // start over
          }
          else if (edgeList[j].StartPoint.DistanceTo(cur) <= fuzzDistance)
          {
            // Example: chain (0,0)-(1,0)-(1,1) and segment (0,1)-(0,0); its end matches the head,
            // so (0,1) is inserted in front.
            cur = edgeList[j].EndPoint;
            pts.Insert(0, cur);
            pm.MeterProgress();
            edgeList.RemoveAt(j);
            j = -1; // start over
          }
          else if (edgeList[j].EndPoint.DistanceTo(cur) <= fuzzDistance)
          {
            cur = edgeList[j].StartPoint;
            pts.Insert(0, cur);
            pm.MeterProgress();
            edgeList.RemoveAt(j);
            j = -1; // start over
          }
        }

      // Each chain of points becomes one simple 3D polyline, even when its two ends meet.
      using (var pl = new Polyline3d(Poly3dType.SimplePoly, pts, false))
      {
        i++;
        pl.SetDatabaseDefaults();
        btr.AppendEntity(pl);
        tr.AddNewlyCreatedDBObject(pl, true);
        profileslist.Add(pl);
      }
    }

    pm.Stop();
    return profileslist;
  }

  /// <summary>
  /// Joins two 3D polylines at their closest pair of endpoints into one new polyline in model space
  /// and erases both inputs, which must already be in the database.
  /// </summary>
  public static Polyline3d JoinPolyline3dBridge(Polyline3d pl1, Polyline3d pl2)
  {
    var doc = Application.DocumentManager.MdiActiveDocument;
    var db = doc.Database;

    Polyline3d retVal = null;
    var pts = new Point3dCollection();
    using (var trans = doc.TransactionManager.StartTransaction())
    {
      var bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
      var btr = (BlockTableRecord)trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);


      //get end and start points
      var pl1p1 = pl1.StartPoint;
      var pl1p2 = pl1.EndPoint;
      var pl2p1 = pl2.StartPoint;
      var pl2p2 = pl2.EndPoint;
      // Vertex ObjectIds are collected so that either polyline can be walked forwards or
      // backwards.
      var pl1Array = pl1.Cast<ObjectId>().ToArray();
      var pl2Array = pl2.Cast<ObjectId>().ToArray();
      var nearestPt1 = -1;
      var nearestPt2 = -1;
      // The four endpoint pairings are tested in order with a strict less-than, so on a tie the
      // earlier pairing is kept.
      var smallestdist = double.MaxValue;
      if (pl1p1.DistanceTo(pl2p1) < smallestdist)
      {
        smallestdist = pl1p1.DistanceTo(pl2p1);
        nearestPt1 = 0;
        nearestPt2 = 0;
      }

      if (pl1p2.DistanceTo(pl2p1) < smallestdist)
      {
        smallestdist = pl1p2.DistanceTo(pl2p1);
        nearestPt1 = 1;
        nearestPt2 = 0;
      }

      if (pl1p1.DistanceTo(pl2p2) < smallestdist)
      {
        smallestdist = pl1p1.DistanceTo(pl2p2);
        nearestPt1 = 0;
        nearestPt2 = 1;
      }

      if (pl1p2.DistanceTo(pl2p2) < smallestdist)
      {
        smallestdist = pl1p2.DistanceTo(pl2p2);
        nearestPt1 = 1;
        nearestPt2 = 1;
      }

      // With start touching start, the first polyline is reversed so that its start ends up next
      // to the second polyline's start.
      if (nearestPt1 == 0 && nearestPt2 == 0)
      {
        //revers 1 and add 2
        for (var i = pl1Array.Length - 1; i >= 0; i--)
        {
          var tempVertex = trans.GetObject(pl1Array[i], OpenMode.ForRead) as PolylineVertex3d;
          if (tempVertex != null)
          {
            var PolylinePnt = new Point3d(tempVertex.Position.X, tempVertex.Position.Y, tempVertex.Position.Z);
            pts.Add(PolylinePnt);
          }
        }

        for (var i = 0; i < pl2Array.Length; i++)
        {
          var tempVertex = trans.GetObject(pl2Array[i], OpenMode.ForRead) as PolylineVertex3d;
          if (tempVertex != null)
          {
            var PolylinePnt = new Point3d(tempVertex.Position.X, tempVertex.Position.Y, tempVertex.Position.Z);
            pts.Add(PolylinePnt);
          }
        }
      }
      else if (nearestPt1 == 1 && nearestPt2 == 0)
      {
        // With the first polyline's end near the second polyline's start, both are copied
        // forwards.
        for (var i = 0; i < pl1Array.Length; i++)
        {
          var tempVertex = trans.GetObject(pl1Array[i], OpenMode.ForRead) as PolylineVertex3d;
          if (tempVertex != null)
          {
            var PolylinePnt = new Point3d(tempVertex.Position.X, tempVertex.Position.Y, tempVertex.Position.Z);
            pts.Add(PolylinePnt);
          }
        }

        for (var i = 0; i < pl2Array.Length; i++)
        {
          var tempVertex = trans.GetObject(pl2Array[i], OpenMode.ForRead) as PolylineVertex3d;
          if (tempVertex != null)
          {
            var PolylinePnt = new Point3d(tempVertex.Position.X, tempVertex.Position.Y, tempVertex.Position.Z);
            pts.Add(PolylinePnt);
          }
        }
      }
      else if (nearestPt1 == 0 && nearestPt2 == 1)
      {
        // With the first polyline's start near the second polyline's end, the second polyline
        // comes first so that its end meets the first polyline's start.
        for (var i = 0; i < pl2Array.Length; i++)
        {
          var tempVertex = trans.GetObject(pl2Array[i], OpenMode.ForRead) as PolylineVertex3d;
          if (tempVertex != null)
          {
            var PolylinePnt = new Point3d(tempVertex.Position.X, tempVertex.Position.Y, tempVertex.Position.Z);
            pts.Add(PolylinePnt);
          }
        }

        for (var i = 0; i < pl1Array.Length; i++)
        {
          var tempVertex = trans.GetObject(pl1Array[i], OpenMode.ForRead) as PolylineVertex3d;
          if (tempVertex != null)
          {
            var PolylinePnt = new Point3d(tempVertex.Position.X, tempVertex.Position.Y, tempVertex.Position.Z);
            pts.Add(PolylinePnt);
          }
        }
      }
      else
      {
        // The remaining case is end near end, so the second polyline is walked backwards after the
        // first.
        for (var i = 0; i < pl1Array.Length; i++)
        {
          var tempVertex = trans.GetObject(pl1Array[i], OpenMode.ForRead) as PolylineVertex3d;
          if (tempVertex != null)
          {
            var PolylinePnt = new Point3d(tempVertex.Position.X, tempVertex.Position.Y, tempVertex.Position.Z);
            pts.Add(PolylinePnt);
          }
        }

        for (var i = pl2Array.Length - 1; i >= 0; i--)
        {
          var tempVertex = trans.GetObject(pl2Array[i], OpenMode.ForRead) as PolylineVertex3d;
          if (tempVertex != null)
          {
            var PolylinePnt = new Point3d(tempVertex.Position.X, tempVertex.Position.Y, tempVertex.Position.Z);
            pts.Add(PolylinePnt);
          }
        }
      }

      // Both touching endpoints are kept, so the joint holds two vertices even when they coincide.
      retVal = new Polyline3d(Poly3dType.SimplePoly, pts, false);
      btr.AppendEntity(retVal);
      trans.AddNewlyCreatedDBObject(retVal, true);
      // The inputs are reopened for write in this transaction so that they can be erased.
      var tempPl1 = trans.GetObject(pl1.ObjectId, OpenMode.ForWrite) as Polyline3d;
      tempPl1.Erase(true);
      var tempPl2 = trans.GetObject(pl2.ObjectId, OpenMode.ForWrite) as Polyline3d;
      tempPl2.Erase(true);
      trans.Commit();
    }

    return retVal;
  }

  /// <summary>
  ///   GetSurface Normal of AutoCAD Part
  /// </summary>
  /// <param name="face"></param>
  /// <returns></returns>
  public static Vector3d GetFaceNormal(Face face)
  {
    // Only the first three vertices are used, so for a four-sided face the normal follows the
    // first triangle.
    if (face == null) throw new ArgumentNullException("face");

    // The vertex order sets the direction: counter-clockwise seen from a viewpoint gives a normal
    // pointing towards it.
    var vertex1 = face.GetVertexAt(0);
    var vertex2 = face.GetVertexAt(1);
    var vertex3 = face.GetVertexAt(2);

    // Compute two vectors representing the edges of the face
    var edge1 = vertex2 - vertex1;
    var edge2 = vertex3 - vertex1;

    // Compute the cross product of the edges to find the normal vector
    var normal = edge1.CrossProduct(edge2);

    // Normalize the normal vector
    normal = normal.GetNormal();
    // The result is a unit vector, as AreSurfaceNormalsSimilar expects.
    return normal;
  }

  /// <summary>
  /// For unit vectors the dot product is the cosine of the angle between them; a threshold of 0.01
  /// accepts cosines above 0.99, about 8.1 degrees, and opposite normals give a difference of 2 and
  /// fail.
  /// </summary>
  public static bool AreSurfaceNormalsSimilar(Vector3d normal1, Vector3d normal2, double normalThreshold)
  {
    // Check if the two normal vectors are approximately in the same direction 
    if (Math.Abs(normal1.DotProduct(normal2) - 1.0) < normalThreshold) return true;
    return false;
  }

  /// <summary>
  ///   Get surface normal
  /// </summary>
  /// <param name="vertex1"></param>
  /// <param name="vertex2"></param>
  /// <param name="vertex3"></param>
  /// <returns></returns>
  public static Vector3d GetPointsNormal(Point3d vertex1, Point3d vertex2, Point3d vertex3)
  {
    // Compute two vectors representing the edges of the face
    var edge1 = vertex2 - vertex1;
    // Example: (0,0,0), (1,0,0), (0,1,0) give edges (1,0,0) and (0,1,0), whose cross product is
    // (0,0,1); swapping the last two points gives (0,0,-1).
    var edge2 = vertex3 - vertex1;

    // Compute the cross product of the edges to find the normal vector
    var normal = edge1.CrossProduct(edge2);

    // Normalize the normal vector
    normal = normal.GetNormal();
    // Like GetFaceNormal, this returns a unit vector, so both kinds of normal can be compared
    // directly.
    return normal;
  }
}
