// Stand-in for the Unity engine: namespaces the code only imports (a namespace needs one public type to be seen).
namespace UnityEngine.Analytics { public static class AnalyticsNamespaceMarker { } }
namespace UnityEngine.Networking { public static class NetworkingNamespaceMarker { } }
namespace UnityEngine.SocialPlatforms { public static class SocialPlatformsNamespaceMarker { } }
namespace UnityEngine.Assertions { public static class AssertionsNamespaceMarker { } }
namespace UnityEngine.Assertions.Must { public static class MustNamespaceMarker { } }
namespace UnityEngine.Scripting { public static class ScriptingNamespaceMarker { } }
