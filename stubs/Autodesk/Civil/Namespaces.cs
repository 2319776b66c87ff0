// Stand-in for the CAD host's .NET API (Civil 3D namespaces).
namespace Autodesk.Civil.DatabaseServices { internal static class NamespaceMarker { } }
namespace Autodesk.Civil.DatabaseServices.Styles { internal static class NamespaceMarker { } }
namespace Autodesk.Civil.ApplicationServices { internal static class NamespaceMarker { } }
namespace Autodesk.Civil.Settings { internal static class NamespaceMarker { } }
namespace Autodesk.Civil { internal static class NamespaceMarker { } }
namespace Autodesk.Gis.Map { internal static class NamespaceMarker { } }
namespace Autodesk.Gis.Map.ObjectData { internal static class NamespaceMarker { } }
