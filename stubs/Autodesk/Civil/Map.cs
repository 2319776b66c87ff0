// Stand-in for the CAD host's .NET API (Autodesk.Gis.Map): object data tables, kept per entity in the drawing.
namespace Autodesk.Gis.Map
{
}
namespace Autodesk.Gis.Map.ObjectData
{
}
namespace Autodesk.Gis.Map.Constants
{
}
