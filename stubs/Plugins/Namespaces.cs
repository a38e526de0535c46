// Stands in for plugin namespaces the scripts only import (Facebook.MiniJSON, IFacebook, MiniJSON, Prime31, RTS): a namespace needs a type to exist in a referenced library, so each holds an internal marker.
namespace Facebook.MiniJSON { internal static class NamespaceMarker { } }
namespace IFacebook { internal static class NamespaceMarker { } }
namespace MiniJSON { internal static class NamespaceMarker { } }
namespace Prime31 { internal static class NamespaceMarker { } }
namespace RTS { internal static class NamespaceMarker { } }
