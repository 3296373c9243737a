// Stand-in for the Unity engine namespaces the game imports with `using` but takes nothing from (not Unity's code):
// each is declared here by one placeholder so the game's usings resolve.
namespace UnityEngine.Assertions { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Audio { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Experimental.Rendering { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Playables { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Pool { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Timeline { internal static class NamespacePlaceholder { } }
namespace UnityEngine.U2D { internal static class NamespacePlaceholder { } }
namespace UnityEngine.UIElements { internal static class NamespacePlaceholder { } }
